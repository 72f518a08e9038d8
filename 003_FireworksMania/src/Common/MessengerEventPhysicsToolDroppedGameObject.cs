/*
 * Immutable payload wrapping a single GameObject reference, set once in the constructor and
 * read-only afterwards.
 */
using UnityEngine;

namespace FireworksMania.Common
{
    internal class MessengerEventPhysicsToolDroppedGameObject
    {
        public MessengerEventPhysicsToolDroppedGameObject(GameObject gameObject)
        {
            GameObject = gameObject;
        }

        public GameObject GameObject { get; }
    }
}
