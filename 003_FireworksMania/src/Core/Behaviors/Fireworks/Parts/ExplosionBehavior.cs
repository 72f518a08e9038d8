/*
 * Plays an explosion once per duration. A coroutine plays the effect and, through the Messenger,
 * requests the sound and, when enabled, a camera shake. It then finds every collider in range with
 * one overlap query. Force and ignition are not applied here but broadcast as messages for other
 * code to handle. Damage is applied directly through IDestructible. Each rigidbody gets one push,
 * and each GameObject gets one ignition request and one damage call.
 */
using System.Collections;
using System.Collections.Generic;
using FireworksMania.Core.Attributes;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using UnityEngine;

namespace FireworksMania.Core.Behaviors.Fireworks.Parts
{
    /// <summary>
    /// Explodes where it is: plays its effect and sound, shakes nearby cameras, and asks for the
    /// explosion force on every rigidbody in range and ignition force on every ignitable in range.
    /// Damages destructibles in range. IsExploding stays true for the explosion's duration.
    /// </summary>
    public class ExplosionBehavior : MonoBehaviour
    {
        [SerializeField] private float _explosionForce = 500f;
        [SerializeField] private float _range = 10f;
        [SerializeField] private float _upwardsModifier = 1f;
        [SerializeField] private float _ignitionForce = 200f;
        [SerializeField] private float _damage = 100f;
        [SerializeField] private float _shakeRange = 50f;
        [SerializeField] private float _explosionDuration = 2f;
        [SerializeField] private ParticleSystem _explosionEffect;
        [SerializeField, GameSound] private string _explosionSound;

        /// <summary>
        /// One buffer shared by all instances and reused on each explosion. It is fully read within
        /// one call on the main thread, so no explosion sees another's results. Colliders beyond
        /// the first 256 in range are not reached.
        /// </summary>
        private static readonly Collider[] _nonAllocColliderArray = new Collider[256];

        public bool IsExploding { get; private set; }

        public void Explode()
        {
            // Calls are ignored while exploding, so each call after _explosionDuration starts a
            // new explosion.
            if (IsExploding)
            {
                return;
            }

            StartCoroutine(ExplodeCoroutine());
        }

        private IEnumerator ExplodeCoroutine()
        {
            IsExploding = true;
            // The position is taken once, so sound, shake and forces all use the same centre even
            // if the object moves.
            var position = transform.position;

            if (_explosionEffect.OrNull() != null)
            {
                _explosionEffect.Play();
            }

            Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(_explosionSound, position));

            if (CoreSettings.EnableCameraShake)
            {
                Messenger.Broadcast(new MessengerEventApplyShakeEffect(position, _shakeRange));
            }

            ApplyExplosionToObjectsInRange(position);

            yield return new WaitForSeconds(_explosionDuration);
            IsExploding = false;
        }

        private void ApplyExplosionToObjectsInRange(Vector3 position)
        {
            var pushedRigidbodies = new HashSet<Rigidbody>();
            var reachedGameObjects = new HashSet<GameObject>();
            // The layer mask ~0 has every bit set, so colliders on all layers are found.
            var numberOfObjectsNear = Physics.OverlapSphereNonAlloc(position, _range, _nonAllocColliderArray, ~0);
            for (var i = 0; i < numberOfObjectsNear; i++)
            {
                var currentCollider = _nonAllocColliderArray[i];

                var rigidBody = currentCollider.attachedRigidbody;
                // A body with several colliders gets one push, not one per collider.
                if (rigidBody != null && pushedRigidbodies.Add(rigidBody))
                {
                    Messenger.Broadcast(new MessengerEventApplyExplosionForce(rigidBody, _explosionForce, position, _range, _upwardsModifier, ForceMode.Impulse));
                }

                // Several colliders of one object reach it only once.
                if (!reachedGameObjects.Add(currentCollider.gameObject))
                {
                    continue;
                }

                // Only components on the collider's own GameObject are found, not on its parents.
                var ignitable = currentCollider.GetComponent<IIgnitable>();
                if (ignitable != null)
                {
                    Messenger.Broadcast(new MessengerEventApplyIgnitableForce(ignitable, _ignitionForce));
                }

                // DestructibleBehavior acts on this only on the server, while destruction is
                // enabled.
                currentCollider.GetComponent<IDestructible>()?.ApplyDamage(_damage);
            }
        }
    }
}
