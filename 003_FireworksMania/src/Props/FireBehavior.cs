/*
 * Runs a fire effect that spreads to nearby objects while its particles are alive. Start schedules
 * CheckAndIgnite once per second. Each check finds colliders on the Default and Interactable
 * layers within _range and ignites, damages and heats each one through IIgnitable, IDestructible
 * and IFlammable. IgniteFire turns on the effect and ambient sound. ExtinguishFire stops emission,
 * then a coroutine waits for the last particles to die before muting the sound and, if asked,
 * destroying or despawning the object.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using FireworksMania.Core.Behaviors;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Utilities;
using UnityEngine;

namespace FireworksMania.Props
{
    public class FireBehavior : MonoBehaviour
    {
        [SerializeField]
        private float _range = 1f;

        [SerializeField]
        private ParticleSystem _effect;

        /// <summary>
        /// Interval in milliseconds, divided by 1000 for InvokeRepeating: 1000 gives a first check
        /// after one second and one per second after that.
        /// </summary>
        private float _timeBetweenIgniteChecks = 1000f;

        /// <summary>
        /// Static buffer shared by every fire and overwritten by each check; at most 100 colliders
        /// are seen per check.
        /// </summary>
        private static Collider[] _nonAllocColliderArray = new Collider[100];
        private LayerMask _affectedLayers = 0;
        private AmbientSound _sound;

        private void Awake()
        {
            Preconditions.CheckNotNull(_effect, "Missing effect", this);
            _sound = GetComponent<AmbientSound>();
            _affectedLayers = LayerMask.GetMask("Default") | LayerMask.GetMask("Interactable");
        }

        private void Start()
        {
            InvokeRepeating("CheckAndIgnite", _timeBetweenIgniteChecks / 1000f, _timeBetweenIgniteChecks / 1000f);
        }

        public void IgniteFire()
        {
            StartAmbientSound();
            _effect.gameObject.SetActive(true);
            _effect.Play();
        }

        /// <summary>
        /// Returns the coroutine so a caller can yield on it until the particles are gone and, if
        /// asked, the object has been removed.
        /// </summary>
        public Coroutine ExtinguishFire(bool destroyObjectAfter)
        {
            _effect.Stop();
            return StartCoroutine(ExtinguishFireInternal(destroyObjectAfter));
        }

        private void CheckAndIgnite()
        {
            // IsAlive stays true while particles remain, so a stopping fire keeps spreading until
            // its last particle vanishes, and a fire that was never ignited does nothing.
            if (!_effect.IsAlive())
            {
                return;
            }

            var numberOfObjectsNear = Physics.OverlapSphereNonAlloc(transform.position, _range, _nonAllocColliderArray, _affectedLayers);
            for (var i = 0; i < numberOfObjectsNear; i++)
            {
                var currentCollider = _nonAllocColliderArray[i];
                if (currentCollider == null)
                {
                    break;
                }

                var ignitable = currentCollider.GetComponent<IIgnitable>();
                ignitable?.Ignite(50f);

                var destructible = currentCollider.GetComponent<IDestructible>();
                destructible?.ApplyDamage(100);

                var flammable = currentCollider.GetComponent<IFlammable>();
                flammable?.ApplyFireForce(100);
            }
        }

        private IEnumerator ExtinguishFireInternal(bool destroyObjectAfter)
        {
            yield return new WaitWhile(() => _effect.IsAlive());
            StopAmbientSound();

            if (destroyObjectAfter)
            {
                gameObject.DestroyOrDespawn();
            }
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _range);
        }

        private void StartAmbientSound()
        {
            if (_sound != null)
            {
                _sound.enabled = true;
            }
        }

        private void StopAmbientSound()
        {
            if (_sound != null)
            {
                _sound.enabled = false;
            }
        }
    }
}
