using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Common
{
    /// <summary>
    /// Server side: FireworksManager hands it every network object it is about to spawn for the
    /// players. It keeps the live ones; each object is added once. Every client sees every object.
    /// </summary>
    public class ObjectVisibilityManager : MonoBehaviour
    {
        private readonly HashSet<NetworkObject> _networkObjects = new HashSet<NetworkObject>();

        public bool TryAddNetworkObject(NetworkObject networkObject)
        {
            _networkObjects.RemoveWhere(x => x == null);
            return networkObject != null && _networkObjects.Add(networkObject);
        }
    }
}
