/*
 * Runs mod scripts inside a MonoBehaviour: AddScript queues proxies, the next Update moves them
 * into the active list and calls OnModLoaded, and every Update after that calls OnModUpdate.
 * CreateEnvironment builds one HostContext, which each queued script receives through its bridge
 * field. Scripts backed by a MonoBehaviour are tracked in a per-behaviour map so each behaviour
 * registers once. Proxies with a null instance and destroyed behaviours are pruned at the start of
 * each Update, and MonoBehaviour instances leave the active list when the active scene changes.
 * Only scripts whose type derives from IMod receive the load, update and unload calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UMod.AssetSharing;
using UMod.Interface;
using UMod.Interface.Runtime;
using UMod.Scripting;
using UMod.Shared;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UMod.Scripting.Runtime
{
    sealed class ScriptExecution : MonoBehaviour
    {
        /// <summary>
        /// Returns true if the current execution context contains executing scripts.
        /// </summary>
        public bool IsExecutingScripts
        {
            // Counts only scripts that Update has already moved in; queued scripts are not
            // included until then.
            get { return proxies.Count > 0; }
        }

        /// <summary>
        /// Returns an enumerable of all the execution scripts currently executing.
        /// </summary>
        public IEnumerable<ScriptProxy> ExecutingScripts
        {
            get { return proxies; }
        }

        public HostContext HostContext { get { return hostContext; } }

        /// <summary>
        /// Registers a mono behaviour script and returns its symbol.
        /// </summary>
        /// <param name="behaviour">The mono behaviour.</param>
        /// <param name="type">The script type.</param>
        /// <returns></returns>
        public ScriptProxy RegisterComponentScript(MonoBehaviour behaviour, ScriptType type)
        {
            // A behaviour that is already registered returns its existing proxy, and the type
            // argument is ignored.
            if(!behaviourProxies.TryGetValue(behaviour, out var proxy))
            {
                proxy = new ScriptProxy(type, behaviour);
                behaviourProxies.Add(behaviour, proxy);
                AddScript(proxy);
            }

            return proxy;
        }

        /// <summary>
        /// Adds a new script to the script execution context.
        /// </summary>
        /// <param name="proxy"></param>
        public void AddScript(ScriptProxy proxy)
        {
            // Skips a proxy that is already active or queued, so adding it twice does not give it
            // OnModLoaded twice.
            if (proxies.Contains(proxy) || waitingScripts.Contains(proxy))
                return;

            waitingScripts.Enqueue(proxy);

            // set host context
            try
            {
                // Any exception from writing the bridge field is swallowed, so a script without
                // that field is still queued, just without the host context.
                proxy.Fields[HostContext.bridgeFieldName] = hostContext;
            }
            catch { }
        }

        /// <summary>
        /// Removes a script from the script execution context.
        /// </summary>
        /// <param name="proxy"></param>
        public void RemoveScript(ScriptProxy proxy)
        {
            if (proxies.Contains(proxy))
            {
                proxies.Remove(proxy);
                SafeCallOnUnloaded(proxy);
            }
        }

        /// <summary>
        /// Removes all scripts from the script execution context.
        /// </summary>
        public void RemoveScripts()
        {
            // Iterates a copy because RemoveScript removes from proxies, which would break
            // enumeration of the list itself.
            var copy = new List<ScriptProxy>();

            foreach (var proxy in proxies)
                copy.Add(proxy);

            foreach (var proxy in copy)
                RemoveScript(proxy);

            proxies.Clear();
        }

        public void Awake()
        {
            // Subscribes to a static event so that disposing any proxy removes it from this
            // execution; OnDestroy unsubscribes both handlers.
            ScriptProxy.OnWillDispose += RemoveScript;
            SceneManager.activeSceneChanged += OnSceneWillChange;
        }

        public void Start()
        {
            for (int i = 0; i < proxies.Count; i++)
                SafeCallOnLoaded(proxies[i]);
        }

        public void Update()
        {
            // Pruning runs before the queue is drained, so a script added this frame gets
            // OnModLoaded before it is ever checked.
            RemoveDeadScripts();
            RemoveDeadBehaviourScripts();

            // Add any queued scripts
            while(waitingScripts.Count > 0)
            {
                // Queued scripts are activated in the order they were added, and each gets
                // OnModLoaded before any script gets OnModUpdate this frame.
                var nscript = waitingScripts.Dequeue();

                proxies.Add(nscript);
                SafeCallOnLoaded(nscript);
            }

            // Update all
            foreach (var proxy in proxies)
                SafeCallOnUpdate(proxy);
        }

        public void OnDestroy()
        {
            ScriptProxy.OnWillDispose -= RemoveScript;
            SceneManager.activeSceneChanged -= OnSceneWillChange;
            // Gives each active IMod script OnModUnload; scripts still waiting in the queue are
            // not called.
            RemoveScripts();
        }

        void SafeCallOnLoaded(ScriptProxy proxy)
        {
            if (proxy == null)
                return;

            // Scripts that do not derive from IMod stay in the list but receive none of these
            // calls.
            if (proxy.ScriptType.IsSubTypeOf<IMod>())
            {
                var mod = proxy.GetInstanceAs<IMod>();

                if (mod == null)
                    return;

                try
                {
                    mod.OnModLoaded();
                }
                catch (Exception e)
                {
                    // Exceptions from mod code are logged and swallowed so one failing mod does
                    // not stop the calls to the other scripts.
                    Debug.LogException(e);
                }
            }
        }

        void SafeCallOnUpdate(ScriptProxy proxy)
        {
            if (proxy == null)
                return;

            if (proxy.ScriptType.IsSubTypeOf<IMod>())
            {
                var mod = proxy.GetInstanceAs<IMod>();

                if (mod == null)
                    return;

                try
                {
                    mod.OnModUpdate();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        void SafeCallOnUnloaded(ScriptProxy proxy)
        {
            if (proxy == null)
                return;

            if (proxy.ScriptType.IsSubTypeOf<IMod>())
            {
                var mod = proxy.GetInstanceAs<IMod>();

                if (mod == null)
                    return;

                try
                {
                    mod.OnModUnload();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        void RemoveDeadScripts()
        {
            for (int i = 0; i < proxies.Count; i++)
            {
                // Scripts whose Instance is null are dropped without OnModUnload; decrementing i
                // re-checks the element that shifted into this slot.
                if (proxies[i].Instance == null)
                    proxies.RemoveAt(i--);
            }
        }

        void RemoveDeadBehaviourScripts()
        {
            // A destroyed MonoBehaviour key compares equal to null through Unity's overloaded ==;
            // keys are collected first because a dictionary cannot be changed while it is
            // enumerated.
            foreach(var behaviourProxy in behaviourProxies)
            if(behaviourProxy.Key == null)
                    deadBehaviourProxies.Push(behaviourProxy.Key);

            while (deadBehaviourProxies.Count > 0)
                behaviourProxies.Remove(deadBehaviourProxies.Pop());
        }

        void RemoveBehaviourScripts()
        {
            for (int i = 0; i < proxies.Count; i++)
            {
                // Only the active list is pruned and no OnModUnload is sent; behaviourProxies
                // keeps these entries until the behaviours are destroyed.
                if (proxies[i].Instance is MonoBehaviour)
                    proxies.RemoveAt(i--);
            }
        }

        void OnSceneWillChange(UnityEngine.SceneManagement.Scene currentScene, UnityEngine.SceneManagement.Scene newScene)
        {
            RemoveBehaviourScripts();
        }

        public static ScriptExecution CreateEnvironment(ModContext context)
        {
            // Parented under the context owner, so destroying the owner also destroys this object,
            // whose OnDestroy then unloads the active scripts.
            var container = new GameObject("ScriptRuntine");
            container.transform.SetParent(context.Owner.transform);

            var execution = container.AddComponent<ScriptExecution>();
            execution.context = context;
            // Built once per environment; the active game assets are read at this point and shared
            // by every script queued through AddScript.
            execution.hostContext = new HostContext(context.Host, context.SharedAssets, ModScriptableAsset<ModGameAssets>.Active, context.SharedScenes, context.Security, context.PersistentData, context.Debug);
            return execution;
        }

        /// <summary>
        /// Active scripts; filled only by Update from waitingScripts.
        /// </summary>
        List<ScriptProxy> proxies = new List<ScriptProxy>();
        Dictionary<MonoBehaviour, ScriptProxy> behaviourProxies = new Dictionary<MonoBehaviour, ScriptProxy>();
        /// <summary>
        /// Kept as a field so RemoveDeadBehaviourScripts reuses it every frame.
        /// </summary>
        Stack<MonoBehaviour> deadBehaviourProxies = new Stack<MonoBehaviour>();
        Queue<ScriptProxy> waitingScripts = new Queue<ScriptProxy>();
        ModContext context = null;
        HostContext hostContext = null;
    }
}
