using UnityEngine;

namespace FireworksMania.Initialization
{
    public class DedicatedServerManager : MonoBehaviour
    {

    }
}
