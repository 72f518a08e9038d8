// Engine stand-in internals: what a saved prefab gives a new component (empty values, blank placeholders) and what Instantiate copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        private static readonly Assembly s_StubAssembly = typeof(Object).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> s_Cache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The fields Unity serializes on a type: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
        internal static FieldInfo[] SerializedFieldsOf(Type type)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(type, out FieldInfo[] fields)) return fields;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.GetCustomAttribute<NonSerializedAttribute>() != null) continue;
                        if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                        if (!IsSerializableType(f.FieldType)) continue;
                        list.Add(f);
                    }
                }
                return s_Cache[type] = list.ToArray();
            }
        }

        private static bool IsSerializableType(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsPointer) return false;
            // An array whose element is itself an array or a List passes this check, as does a
            // List of arrays or Lists, while Unity does not serialize nested collections such as
            // int[][] or List<List<int>>.
            if (type.IsArray) return type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(type.GetGenericArguments()[0]);
            // Any struct counts here, even one without [Serializable], while Unity serializes a
            // custom struct only when it carries that attribute.
            if (type.IsValueType) return true;
            return IsSerializableClass(type);
        }

        private static bool IsSerializableClass(Type type) =>
            !type.IsAbstract && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            && (type.GetCustomAttribute<SerializableAttribute>() != null || (type.Namespace ?? "").StartsWith("UnityEngine", StringComparison.Ordinal))
            && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>));

        /// <summary>Fills null serialized fields declared outside the stand-ins: "" for strings, empty arrays and lists, new [Serializable]
        /// instances, and (with placeholders) blank engine objects named after the field.</summary>
        internal static void Fill(object target, bool placeholders, int depth = 0)
        {
            // Filling stops below five nested levels (depth 0 to 4), while Unity's serializer goes
            // ten levels deep.
            if (depth > 4) return;
            foreach (FieldInfo f in SerializedFieldsOf(target.GetType()))
            {
                if (f.DeclaringType.Assembly == s_StubAssembly) continue;
                object value = f.GetValue(target);
                if (value != null)
                {
                    if (!f.FieldType.IsValueType && !(value is Object) && IsSerializableClass(value.GetType()) && !(value is IEnumerable)) Fill(value, placeholders, depth + 1);
                    continue;
                }
                object filled = EmptyValue(f.FieldType, f.Name, placeholders, depth);
                if (filled != null) f.SetValue(target, filled);
            }
        }

        private static object EmptyValue(Type type, string name, bool placeholders, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            // With placeholders on, an unset engine-object field gets a fresh blank object, where
            // Unity leaves an unassigned reference null.
            if (typeof(Object).IsAssignableFrom(type)) return placeholders ? Placeholder(type, name) : null;
            if (!IsSerializableClass(type)) return null;
            object instance = Activator.CreateInstance(type, true);
            Fill(instance, placeholders, depth + 1);
            return instance;
        }

        /// <summary>A blank asset standing in for a reference that a saved scene or prefab would have set.</summary>
        internal static Object Placeholder(Type type, string name)
        {
            if (type.IsAbstract || type == typeof(Object) || type == typeof(Component)) return null;
            if (type == typeof(GameObject)) return EngineLoop.CreatePrefab(name);
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = EngineLoop.CreatePrefab(name);
                return typeof(Transform).IsAssignableFrom(type) ? prefab.AddComponent(type, false) : prefab.AddComponent(type, false);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                ScriptableObject so = ScriptableObject.Create(type, false);
                so.name = name;
                return so;
            }
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        /// <summary>Copies the serialized fields of one object onto another, mapping references to objects inside a clone.</summary>
        internal static void Copy(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFieldsOf(source.GetType()))
            {
                object value = f.GetValue(source);
                object existing = f.GetValue(target);
                if (value != null && existing != null && existing.GetType() == value.GetType() && !(value is Object) && !(value is IEnumerable)
                    && !value.GetType().IsValueType && IsSerializableClass(value.GetType()))
                {
                    Copy(value, existing, map);
                    continue;
                }
                f.SetValue(target, CloneValue(value, map));
            }
        }

        /// <summary>Copies every value an engine component holds (its properties' own fields too), as Unity's clone carries a built-in
        /// component's saved state; its events and readonly holders stay the clone's own.</summary>
        internal static void CopyHeld(Component source, Component target, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(target, CloneValue(f.GetValue(source), map));
                }
            }
        }

        private static object CloneValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map != null && map.TryGetValue(obj, out Object mapped) ? mapped : obj;
                case string _:
                    return value;
                case Array array:
                    Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map), i);
                    return copy;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) newList.Add(CloneValue(item, map));
                    return newList;
            }
            Type type = value.GetType();
            if (type.IsValueType || !IsSerializableClass(type)) return value;
            object clone = Activator.CreateInstance(type, true);
            Copy(value, clone, map);
            return clone;
        }
    }
}
