using UnityEngine;

namespace FireworksMania.Core.Common
{
    /// <summary>
    /// Marks where the player's camera sits in a character model.
    /// </summary>
    public class CharacterCameraPosition : MonoBehaviour
    {
    }
}
