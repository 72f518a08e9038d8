using UnityEngine;

namespace FireworksMania.Common
{
    /// <summary>
    /// Represents a Game Entities the player has just looked at
    /// </summary>
    internal class MessengerEventPlayerLookAtObjects
    {
        /// <summary>
        /// The array is stored by reference, not copied, so later changes by the sender are visible
        /// to subscribers.
        /// </summary>
        public MessengerEventPlayerLookAtObjects(GameObject[] gameObjects, GameObject player)
        {
            GameObjects = gameObjects;
            Player = player;
        }
        public GameObject[] GameObjects { get; private set; }
        public GameObject Player { get; private set; }
    }
}
