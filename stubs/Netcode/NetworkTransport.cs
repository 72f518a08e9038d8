// Stand-in for Netcode's NetworkTransport base component: in-process the managers connect directly, so a transport only holds its settings.
using UnityEngine;

namespace Unity.Netcode
{
    public abstract class NetworkTransport : MonoBehaviour
    {
    }
}
