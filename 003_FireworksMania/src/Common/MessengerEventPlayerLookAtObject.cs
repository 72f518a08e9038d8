using UnityEngine;

namespace FireworksMania.Common
{
    /// <summary>
    /// Represents a Game Entity the player has just looked at
    /// </summary>
    internal class MessengerEventPlayerLookAtObject
    {
        /// <summary>
        /// Both references are stored as given. The setters are private, so subscribers see the
        /// constructor's values.
        /// </summary>
        public MessengerEventPlayerLookAtObject(GameObject gameObject, GameObject player)
        {
            GameObject = gameObject;
            Player = player;
        }
        public GameObject GameObject { get; private set; }
        public GameObject Player { get; private set; }
    }
}
