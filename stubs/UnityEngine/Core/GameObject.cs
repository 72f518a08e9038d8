// Stand-in for Unity's UnityEngine.GameObject: holds components and the active state; drives the life cycle of its behaviours.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_Live = new List<GameObject>();

        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;
        internal int m_SceneHandle;
        private Transform m_Transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool asset)
        {
            EngineLoop.EnsureContext();
            this.name = name;
            m_IsAsset = asset;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (!asset)
            {
                m_SceneHandle = SceneManager.GetActiveScene().handle;
                s_Live.Add(this);
            }
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is accepted, unlike Unity, which only allows layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted and CompareTag just compares strings, unlike Unity, where setting
        /// or comparing a tag that is not defined in the project raises an error.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => !m_IsAsset && !m_Destroyed && m_ActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy);
        public Scene scene => m_IsAsset ? default : SceneManager.GetSceneByHandle(transform.root.gameObject.m_SceneHandle);

        public bool CompareTag(string tag) => this.tag == tag;

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                // Cylinder, Plane and Quad get a BoxCollider in this stub, unlike Unity, which
                // gives Cylinder a CapsuleCollider and Plane and Quad a MeshCollider.
                default: go.AddComponent<BoxCollider>(); break;
            }
            return go;
        }

        internal void SetScene(Scene scene) => m_SceneHandle = scene.handle;

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType) => AddComponent(componentType, true);

        internal Component AddComponent(Type componentType, bool fillFields)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t, fillFields);
                }
            }
            if (typeof(Transform).IsAssignableFrom(componentType)) return ReplaceTransform(componentType);
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.m_GameObject = this;
            m_Components.Add(component);
            if (fillFields) SerializedFields.Fill(component, true);
            if (!m_IsAsset)
            {
                if (component is MonoBehaviour mb) EngineLoop.Register(mb);
                if (activeInHierarchy) EngineLoop.Activate(component);
            }
            return component;
        }

        private Transform ReplaceTransform(Type transformType)
        {
            if (transformType.IsInstanceOfType(m_Transform)) return m_Transform;
            var replacement = (Transform)Activator.CreateInstance(transformType, true);
            replacement.m_GameObject = this;
            replacement.m_Children = m_Transform.m_Children;
            foreach (Transform child in replacement.m_Children) child.m_Parent = replacement;
            replacement.m_LocalPosition = m_Transform.m_LocalPosition;
            replacement.m_LocalRotation = m_Transform.m_LocalRotation;
            replacement.m_LocalScale = m_Transform.m_LocalScale;
            Transform parent = m_Transform.m_Parent;
            if (parent != null) parent.m_Children[parent.m_Children.IndexOf(m_Transform)] = replacement;
            replacement.m_Parent = parent;
            m_Components[0] = replacement;
            m_Transform = replacement;
            return replacement;
        }

        internal void RemoveComponent(Component component) => m_Components.Remove(component);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => c && type.IsInstanceOfType(c));

        public Component GetComponent(string type) => m_Components.FirstOrDefault(c => c && c.GetType().Name == type);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => m_Components.Where(c => c && c is T).Cast<T>().ToArray();

        public Component[] GetComponents(Type type) => m_Components.Where(c => c && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.m_IsAsset && !go.activeInHierarchy) return;
            if (!includeInactive && go.m_IsAsset && !go.m_ActiveSelf) return;
            result.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.m_Children.ToList()) CollectInChildren(child.gameObject, includeInactive, result);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => GetComponentsInChildren<Component>(includeInactive).Where(type.IsInstanceOfType).ToArray();

        public Component GetComponentInParent(Type type, bool includeInactive = false) => GetComponentsInParent(type, includeInactive).FirstOrDefault();

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) => GetComponentsInParent<Component>(includeInactive).Where(type.IsInstanceOfType).ToArray();

        public T GetComponentInParent<T>() => GetComponentsInParent<T>(false).FirstOrDefault();

        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var result = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.m_IsAsset || t.gameObject.activeInHierarchy) result.AddRange(t.gameObject.GetComponents<T>());
            }
            return result.ToArray();
        }

        // ---- activation ----

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool before = activeInHierarchy;
            m_ActiveSelf = value;
            bool after = activeInHierarchy;
            if (before != after) EngineLoop.HierarchyActiveChanged(this, after);
        }

        /// <summary>
        /// Only the whole name is compared, unlike Unity, which also accepts a slash-separated path
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => s_Live.FirstOrDefault(go => go && go.activeInHierarchy && go.name == name);

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            foreach (Transform child in transform.m_Children.ToList()) child.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (Component c in m_Components.ToList()) EngineLoop.DestroyComponent(c, wasActive);
            transform.SetParentInternal(null);
            m_Destroyed = true;
            s_Live.Remove(this);
        }
    }
}
