using UnityEngine;

namespace FireworksMania.Core.Interactions
{
    /// <summary>
    /// Present on an object while a player holds it, so nobody else can pick it up.
    /// </summary>
    public class IsPickedUp : MonoBehaviour
    {
    }
}
