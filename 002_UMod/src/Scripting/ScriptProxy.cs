using System;
using System.Reflection;

namespace UMod.Scripting
{
    /// <summary>
    /// An instance of a mod script, with access to its fields and methods by name.
    /// </summary>
    public sealed class ScriptProxy
    {
        public static event Action<ScriptProxy> OnWillDispose;

        private readonly object instance;

        public ScriptType ScriptType { get; }

        /// <summary>
        /// The script instance, or null once it is a destroyed engine object.
        /// </summary>
        public object Instance
        {
            get { return instance is UnityEngine.Object engineObject && engineObject == null ? null : instance; }
        }

        public ScriptFieldProxy Fields { get; }

        internal ScriptProxy(ScriptType scriptType, object instance)
        {
            ScriptType = scriptType;
            this.instance = instance;
            Fields = new ScriptFieldProxy(false, scriptType, this);
        }

        public T GetInstanceAs<T>() where T : class
        {
            return Instance as T;
        }

        /// <summary>
        /// Calls the named method if the script has one that takes the arguments. An exception
        /// thrown by the method is logged.
        /// </summary>
        public object SafeCall(string methodName, params object[] args)
        {
            object target = Instance;

            if (target == null)
                return null;

            try
            {
                MethodInfo method = ScriptType.RawType.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Array.ConvertAll(args ?? new object[0], arg => arg?.GetType() ?? typeof(object)), null);
                return method != null ? method.Invoke(target, args) : null;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }
    }
}
