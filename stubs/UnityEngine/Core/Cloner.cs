// Engine stand-in internals: Object.Instantiate, which clones a GameObject with its children and components (the engine's own with every value they hold); references inside the clone point at the clone.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            EngineLoop.EnsureContext();
            switch (original)
            {
                case GameObject go:
                    return CloneHierarchy(go, parent, position, rotation);
                case Component component:
                    GameObject root = CloneHierarchy(component.gameObject, parent, position, rotation, component, out Object mapped);
                    return mapped;
                case ScriptableObject so:
                    ScriptableObject copy = ScriptableObject.Create(so.GetType(), false);
                    SerializedFields.Copy(so, copy, null);
                    copy.name = so.name + "(Clone)";
                    return copy;
                default:
                    Object clone = (Object)Activator.CreateInstance(original.GetType(), true);
                    foreach (var f in original.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).Where(f => f.DeclaringType != typeof(Object)))
                    {
                        f.SetValue(clone, f.GetValue(original));
                    }
                    clone.name = original.name + "(Clone)";
                    return clone;
            }
        }

        private static GameObject CloneHierarchy(GameObject original, Transform parent, Vector3? position, Quaternion? rotation) =>
            CloneHierarchy(original, parent, position, rotation, null, out _);

        private static GameObject CloneHierarchy(GameObject original, Transform parent, Vector3? position, Quaternion? rotation, Object wanted, out Object mapped)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component source, Component target)>();
            GameObject clone = CreateCopies(original, map, pairs);
            clone.name = original.name + "(Clone)";
            foreach (var (source, target) in pairs)
            {
                SerializedFields.Copy(source, target, map);
                if (!(source is MonoBehaviour) && !(source is Transform)) SerializedFields.CopyHeld(source, target, map);
                SerializedFields.Fill(target, true);
            }
            if (parent != null) clone.transform.SetParentInternal(parent);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            if (parent == null && !position.HasValue && !rotation.HasValue)
            {
                clone.transform.m_LocalPosition = original.transform.m_LocalPosition;
                clone.transform.m_LocalRotation = original.transform.m_LocalRotation;
            }
            mapped = wanted != null && map.TryGetValue(wanted, out Object m) ? m : clone;
            if (clone.activeInHierarchy) EngineLoop.ActivateHierarchy(clone);
            return clone;
        }

        private static GameObject CreateCopies(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(source.name, false) { layer = source.layer, tag = source.tag, isStatic = source.isStatic };
            copy.m_ActiveSelf = source.m_ActiveSelf;
            map[source] = copy;
            foreach (Component c in source.m_Components)
            {
                if (!c) continue;
                Component target;
                if (c is Transform t)
                {
                    target = copy.AddComponent(t.GetType(), false);
                    var tt = (Transform)target;
                    tt.m_LocalPosition = t.m_LocalPosition;
                    tt.m_LocalRotation = t.m_LocalRotation;
                    tt.m_LocalScale = t.m_LocalScale;
                }
                else
                {
                    target = (Component)Activator.CreateInstance(c.GetType(), true);
                    target.m_GameObject = copy;
                    copy.m_Components.Add(target);
                    if (target is MonoBehaviour mb) EngineLoop.Register(mb);
                }
                map[c] = target;
                pairs.Add((c, target));
            }
            foreach (Transform child in source.transform.m_Children.ToList())
            {
                GameObject childCopy = CreateCopies(child.gameObject, map, pairs);
                childCopy.transform.SetParentInternal(copy.transform);
                childCopy.m_SceneHandle = 0;
            }
            return copy;
        }
    }
}
