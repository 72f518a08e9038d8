/*
 * A pickup that unlocks one inventory entity when the local player enters its trigger. Awake
 * starts the idle particle effect and takes a token that is cancelled when this object is
 * destroyed. Start removes the pickup at once if InventoryManager already reports the entity as
 * unlocked. On the first local-player contact, the pickup broadcasts the unlock through Messenger
 * for the inventory to record, hides the idle effect, plays the pickup effect, and destroys itself
 * once that effect has finished.
 */
using Cysharp.Threading.Tasks;
using FireworksMania.Common;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Interactions;
using FireworksMania.Core.Messaging;
using FireworksMania.Inventory;
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;

namespace FireworksMania.Interactions
{
    [Serializable] public class IntEvent : UnityEvent<int> {}
    [Serializable] public class BoolEvent : UnityEvent<bool> {}
    [Serializable] public class IntFloatEvent : UnityEvent<int, float> {}

    public class ItemUnlocker : MonoBehaviour, IAmGameObject
    {
        [Header("Unlockable Item")]
        [SerializeField] private BaseInventoryEntityDefinition _entityToUnlock;
        
        [Header("Unlockable Settings")]
        [Tooltip("")]
        [SerializeField] private UnlockTypes _unlockType = UnlockTypes.Temporarily;
        
        [Header("Effects")]
        [SerializeField] private ParticleSystem _staticEffect;
        [SerializeField] private ParticleSystem _pickupEffect;

        private CancellationToken _token;

        /// <summary>
        /// Set on the first qualifying contact so that later trigger entries do not broadcast the
        /// unlock a second time, including ones that arrive while the pickup effect is still
        /// playing.
        /// </summary>
        private bool _hasBeenTriggered;

        private void Awake()
        {
            if (_entityToUnlock == null)
            {
                Debug.LogError("Missing an BaseInventoryEntityDefinition to unlock!");
            }
            
            _staticEffect.Play();
            _pickupEffect.Stop();

            // Passed to the wait in OnTriggerEnter so the wait stops if the object is destroyed
            // some other way first.
            _token = this.GetCancellationTokenOnDestroy();
        }

        private void Start()
        {
            if (InventoryManager.Instance.IsUnlockedByPlayer(_entityToUnlock.Id))
            {
                Destroy(gameObject);
            }
        }

        private async UniTask OnTriggerEnter(Collider other)
        {
            if (_hasBeenTriggered == false)
            {
                if (other.GetComponent<Player>() != null && other.GetComponent<Player>().IsLocalPlayer)
                {
                    _hasBeenTriggered = true;

                    Messenger.Broadcast(new MessengerEventUnlockEntity(_entityToUnlock.Id, _unlockType));

                    _staticEffect.Stop(true);
                    _staticEffect.gameObject.SetActive(false);

                    _pickupEffect.Play();

                    // Polls each frame until the pickup effect is neither playing nor emitting, so
                    // destroying the object does not cut the effect short.
                    await UniTask.WaitWhile(() => _pickupEffect.isPlaying || _pickupEffect.isEmitting,
                        cancellationToken: _token);

                    Destroy(gameObject);
                }
            }
        }

        public string Name => _entityToUnlock.ItemName;
        public GameObject GameObject => gameObject;
    }
}
