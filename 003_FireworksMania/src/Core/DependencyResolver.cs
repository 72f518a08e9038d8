using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FireworksMania.Core
{
    /// <summary>
    /// Finds the live component of a type or interface in the loaded scenes (DontDestroyOnLoad
    /// included) and remembers it until it is destroyed.
    /// </summary>
    public class DependencyResolver
    {
        private static DependencyResolver _instance;

        private readonly Dictionary<Type, object> _resolved = new Dictionary<Type, object>();

        public static DependencyResolver Instance => _instance ??= new DependencyResolver();

        /// <summary>
        /// Returns null when no live object of type T exists.
        /// </summary>
        public T Get<T>() where T : class
        {
            if (_resolved.TryGetValue(typeof(T), out var resolved) && !(resolved is UnityEngine.Object unityObject && unityObject == null))
            {
                return (T)resolved;
            }

            var found = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>(true).OfType<T>().FirstOrDefault();
            if (found == null)
            {
                _resolved.Remove(typeof(T));
                return null;
            }

            _resolved[typeof(T)] = found;
            return found;
        }
    }
}
