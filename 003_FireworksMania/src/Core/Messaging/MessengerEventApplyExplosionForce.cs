/*
 * Immutable message holding the arguments for pushing one rigidbody away from an explosion: the
 * body, the force, the centre, the range, the upward lift and the force mode. The constructor sets
 * them all, and they are read-only afterwards.
 */
using UnityEngine;

namespace FireworksMania.Core.Messaging
{
    /// <summary>
    /// Asks the server to push a rigidbody away from an explosion.
    /// </summary>
    public class MessengerEventApplyExplosionForce
    {
        public MessengerEventApplyExplosionForce(Rigidbody rigidBody, float actualExplosionForce, Vector3 position, float range, float upwardsModifier, ForceMode forceMode)
        {
            RigidBody = rigidBody;
            ActualExplosionForce = actualExplosionForce;
            Position = position;
            Range = range;
            UpwardsModifier = upwardsModifier;
            ForceMode = forceMode;
        }

        public Rigidbody RigidBody { get; }
        /// <summary>
        /// The force is stored exactly as passed in; nothing here scales or clamps it.
        /// </summary>
        public float ActualExplosionForce { get; }
        public Vector3 Position { get; }
        public float Range { get; }
        public float UpwardsModifier { get; }
        public ForceMode ForceMode { get; }
    }
}
