/*
 * Empty NetworkBehaviour that adds no behaviour of its own.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Pool;

namespace FireworksMania.Common
{
    public class DestructionNetworkManager : NetworkBehaviour
    {
    }
}
