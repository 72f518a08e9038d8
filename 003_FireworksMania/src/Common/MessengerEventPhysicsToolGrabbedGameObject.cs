using UnityEngine;

namespace FireworksMania.Common
{
    /// <summary>
    /// Represents a gameobject that's been grabbed by the Physics Tool
    /// </summary>
    internal class MessengerEventPhysicsToolGrabbedGameObject
    {
        /// <summary>
        /// Holds a reference to the grabbed object, not a copy, and is fixed at construction.
        /// </summary>
        public MessengerEventPhysicsToolGrabbedGameObject(GameObject gameObject)
        {
            GameObject = gameObject;
        }

        public GameObject GameObject { get; }
    }
}
