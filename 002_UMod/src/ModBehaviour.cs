/*
 * Base MonoBehaviour for game scripts that need to see mod hosts and receive load and unload
 * callbacks. Its host properties read ModHost.AllModHosts directly, and its message methods
 * forward to the static Mod class. The internal InvokeModLoadEvent and InvokeModUnloadEvent pass a
 * host to every enabled ModBehaviour in the scene.
 */
using System;
using UnityEngine;
using UMod.Shared;

namespace UMod
{
    public abstract class ModBehaviour : MonoBehaviour
    {
        public bool IsModLoaded
        {
            get
            {
                foreach (ModHost host in Hosts)
                {
                    if (host.IsModLoaded)
                        return true;
                }
                return false;
            }
        }
        public ModHost[] Hosts
        {
            get
            {
                return ModHost.AllModHosts;
            }
        }
        /// <summary>
        /// The first host in AllModHosts, whether or not it has a mod loaded; null when there are
        /// none.
        /// </summary>
        public ModHost ActiveHost
        {
            get
            {
                return ModHost.AllModHosts.Length > 0 ? ModHost.AllModHosts[0] : null;
            }
        }

        internal static event Action<ModBehaviour> OnInheritBehaviourCreated;
        internal static event Action<ModBehaviour> OnInheritBehaviourDestroyed;

        private void OnEnable()
        {
        }
        private void OnDisable()
        {
        }

        /// <summary>
        /// Called by InvokeModLoadEvent on enabled instances; the base does nothing, so overrides
        /// need not call it.
        /// </summary>
        protected virtual void OnModLoaded(ModHost host)
        {
            
        }
        protected virtual void OnModUnloaded(ModHost host)
        {
            
        }

        public void VirtualMessage(string methodName)
        {
            Mod.VirtualMessage(null, methodName);
        }
        public void VirtualMessage(string methodName, object arg)
        {
            Mod.VirtualMessage(null, methodName, arg);
        }
        public void VirtualMessage(string methodName, params object[] args)
        {
            Mod.VirtualMessage(null, methodName, args);
        }

        /// <summary>
        /// Forwards to Mod.BroadcastMessage, which reaches every host's script domain rather than
        /// just this object.
        /// </summary>
        public void BroadcastModMessage(string methodName)
        {
            Mod.BroadcastMessage(methodName);
        }
        public void BroadcastModMessage(string methodName, object arg)
        {
            Mod.BroadcastMessage(methodName, arg);
        }
        public void BroadcastModMessage(string methodName, params object[] args)
        {
            Mod.BroadcastMessage(methodName, args);
        }

        /// <summary>
        /// FindObjectsOfType returns only active objects, and the enabled check also skips disabled
        /// components, so both must hold for the callback to run.
        /// </summary>
        internal static void InvokeModLoadEvent(ModHost host)
        {
            foreach(ModBehaviour behaviour in FindObjectsOfType<ModBehaviour>())
            {
                if(behaviour.enabled)
                    behaviour.OnModLoaded(host);
            }
        }
        internal static void InvokeModUnloadEvent(ModHost host)
        {
            foreach (ModBehaviour behaviour in FindObjectsOfType<ModBehaviour>())
            {
                if (behaviour.enabled)
                    behaviour.OnModUnloaded(host);
            }
        }
    }
}
