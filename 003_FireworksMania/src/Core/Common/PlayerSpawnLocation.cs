using UnityEngine;

namespace FireworksMania.Core.Common
{
    /// <summary>
    /// Marks a place in a map where players spawn, facing the marker's forward.
    /// </summary>
    public class PlayerSpawnLocation : MonoBehaviour
    {
    }
}
