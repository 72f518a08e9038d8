using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Core
{
    /// <summary>
    /// Hands out pooled, unspawned debris objects of a destroyed prefab at a pose.
    /// </summary>
    public interface IDestructionObjectPool
    {
        NetworkObject GetNetworkObject(GameObject prefab, Vector3 position, Quaternion rotation);
    }
}
