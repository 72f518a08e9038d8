using System;
using System.Collections.Generic;
using System.Reflection;
using UMod.Settings;
using UnityEngine;

namespace UMod.Scripting
{
    /// <summary>
    /// A type of a script assembly.
    /// </summary>
    public sealed class ScriptType
    {
        private readonly Dictionary<string, FieldInfo> fieldCache = new Dictionary<string, FieldInfo>();

        public ScriptAssembly Assembly { get; }

        public Type RawType { get; }

        public string FullName { get { return RawType.FullName; } }

        public bool IsMonoBehaviour { get { return typeof(MonoBehaviour).IsAssignableFrom(RawType); } }

        internal ScriptType(ScriptAssembly assembly, Type rawType)
        {
            Assembly = assembly;
            RawType = rawType;
        }

        public bool IsSubTypeOf<T>()
        {
            return RawType != typeof(T) && typeof(T).IsAssignableFrom(RawType);
        }

        /// <summary>
        /// Creates an instance: a MonoBehaviour is added to the parent (or to a new game object), any
        /// other class is constructed with the arguments. Abstract types give null.
        /// </summary>
        public ScriptProxy CreateInstance(GameObject parent, object[] args)
        {
            if (RawType.IsAbstract || RawType.IsInterface)
                return null;

            if (IsMonoBehaviour)
            {
                GameObject target = parent != null ? parent : new GameObject(RawType.Name);
                return new ScriptProxy(this, target.AddComponent(RawType));
            }

            return new ScriptProxy(this, Activator.CreateInstance(RawType, args));
        }

        /// <summary>
        /// Finds a field of the type or its base types by name, following the settings on
        /// non-public members and name case.
        /// </summary>
        public FieldInfo FindCachedField(string name, bool isStatic)
        {
            string key = (isStatic ? "static:" : "instance:") + name;

            if (!fieldCache.TryGetValue(key, out FieldInfo field))
            {
                UModSettings settings = ModScriptableAsset<UModSettings>.Active;
                BindingFlags flags = settings.GetScriptMemberBindings() & ~(isStatic ? BindingFlags.Instance : BindingFlags.Static);

                if (!settings.CaseSensitiveScriptNames)
                    flags |= BindingFlags.IgnoreCase;

                for (Type type = RawType; type != null && field == null; type = type.BaseType)
                    field = type.GetField(name, flags);

                fieldCache[key] = field;
            }

            return field;
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}
