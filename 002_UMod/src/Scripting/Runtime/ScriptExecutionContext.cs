using System.Collections;
using System.Collections.Generic;
using UMod.Interface;
using UMod.Interface.Assets;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UMod.Scripting.Runtime
{
    /// <summary>
    /// Serves as the loader and script execution manager. Do not use!
    /// </summary>
    public sealed class ScriptExecutionContext
    {
        /// <summary>
        /// The current execution. If none is running a new execution environment is created.
        /// </summary>
        internal ScriptExecution CurrentExecution
        {
            get
            {
                if (!execution)
                    execution = ScriptExecution.CreateEnvironment(context);
                return execution;
            }
        }

        /// <summary>
        /// Returns true if any script is executing for this context.
        /// </summary>
        public bool IsExecutingScripts
        {
            get { return CurrentExecution.IsExecutingScripts; }
        }

        /// <summary>
        /// An enumerable of all executing scripts for this context.
        /// </summary>
        public IEnumerable<ScriptProxy> ExecutingScripts
        {
            get { return CurrentExecution.ExecutingScripts; }
        }

        private ModContext context = null;
        private ScriptExecution execution = null;

        internal ScriptExecutionContext(ModContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Instantiates all mod classes that inheret IMod from the given execution assembly.
        /// </summary>
        /// <param name="assembly">The execution enabled assembly.</param>
        public ScriptProxy[] ActivateAssembly(ScriptAssembly assembly)
        {
            var types = assembly.FindAllSubTypesOf<IMod>(true);
            var proxies = new System.Collections.Generic.List<ScriptProxy>();

            foreach (var type in types)
            {
                if(type.IsMonoBehaviour || !type.IsSubTypeOf<IMod>())
                    continue;

                var instance = ActivateType(type);

                if (instance == null)
                    continue;

                proxies.Add(instance);
            }

            return proxies.ToArray();
        }

        /// <summary>
        /// Instantiates the class instance of type. If the type is a MonoBehaviour a gameobject is created and added to the script execution context.
        /// If the type is a not a MonoBehaviour the default constructor is invoked. Do not activate types that are already part of `ExecutingScripts` or BroadcastMessage will call Init for those twice.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="parent">The parent gameobject when instantiating a mono behaviour.</param>
        /// <returns>Script proxy for the class instance.</returns>
        public ScriptProxy ActivateType(ScriptType type, GameObject parent = null)
        {
            var proxy = type.CreateInstance(parent, null);

            if (proxy == null)
                return null;
         
            if(parent == null || parent.scene.name != null)
            {
                CurrentExecution.AddScript(proxy); // Only add if no parameter or parent is scene object
            }

            return proxy;
        }

        /// <summary>
        /// Calls the method name with no parameters for each executing script. Make sure all executing scripts are assignable to the specified method.
        /// This is functionally equal to SendMessage.
        /// </summary>
        /// <param name="methodName">The method name</param>
        public void BroadcastMessage(string methodName)
        {
            BroadcastMessage(methodName, new object[] { });
        }

        /// <summary>
        /// Calls the method name for each executing script. Make sure all executing scripts are assignable to the specified method.
        /// This is functionally equal to SendMessage.
        /// </summary>
        /// <param name="methodName">The method name</param>
        public void BroadcastMessage(string methodName, params object[] args)
        {
            foreach (ScriptProxy proxy in ExecutingScripts)
            {
                proxy.SafeCall(methodName, args);
            }
        }

        /// <summary>
        /// Destroy all the executing scripts and remove them from this context.
        /// </summary>
        public void Kill()
        {
            if (!execution)
                return;

            CurrentExecution.RemoveScripts();
        }
    }
}
