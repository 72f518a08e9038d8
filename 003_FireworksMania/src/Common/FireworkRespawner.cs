/*
 * Keeps one firework from a definition standing at a spawn point and replaces it two seconds after
 * it is destroyed. Start spawns the first one, and each spawn subscribes to the firework's
 * OnDestroyed, which shows the spawn effect, waits, hides it and spawns again, so the cycle
 * repeats indefinitely. The Obsolete attribute with true makes any code reference to this class a
 * compile error.
 */
using System;
using System.Collections;
using DarkTonic.MasterAudio;
using DG.Tweening;
using FireworksMania.Core.Behaviors.Fireworks;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Messaging;
using UnityEngine;
using UnityEngine.Serialization;

namespace FireworksMania.Common
{
    [Obsolete("We have no need for this anymore - remove it", true)]
    public class FireworkRespawner : MonoBehaviour
    {
        [Header("General")] [SerializeField] private FireworkEntityDefinition _fireworkToRespawn;
        [SerializeField] private GameObject _spawnEffect;
        [SerializeField] private Transform _spawnLocation;

        [Header("Sound")] [SerializeField, SoundGroup]
        private string _spawnSound;

        private BaseFireworkBehavior _currentlySpawned;

        private void Start()
        {
            // A missing definition is only logged; Start still goes on to spawn.
            if (_fireworkToRespawn == null)
            {
                Debug.LogError("Missing FireworkToRespawn", this);
            }

            if (_spawnLocation == null)
            {
                // Falls back to this object's own transform when no spawn point is set.
                _spawnLocation = transform;
            }

            HideSpawnEffect();
            RespawnFirework();
        }

        private void RespawnFirework()
        {
            // New fireworks are parented under the FireworksManager instance.
            var firework = Instantiate(_fireworkToRespawn.PrefabGameObject, _spawnLocation.position, _spawnLocation.rotation, FireworksManager.Instance.transform);
            // The component is looked up only on the prefab's root object.
            _currentlySpawned = firework.GetComponent<BaseFireworkBehavior>();

            if (_currentlySpawned == null)
            {
                Debug.LogError("Respawner tried to respawn something that wasn't a BaseFireworkBehavior - that doesn't work", this);
                return;
            }

            // This subscription is what drives the next respawn cycle.
            _currentlySpawned.OnDestroyed += OnFireworkDestroyed;
            StartCoroutine(SpawnFireworkAnimated(_currentlySpawned.transform));
        }

        private IEnumerator SpawnFireworkAnimated(Transform fireworksTransform)
        {
            Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(_spawnSound, _spawnLocation.position, false));

            // Shakes scale for 0.3 s (strength 0.5, vibrato 5, randomness 50), then tweens back to
            // unit scale over 0.1 to 0.2 s, each step waiting for its tween to finish.
            yield return fireworksTransform.DOShakeScale(0.3f, 0.5f, 5, 50f).WaitForCompletion();
            yield return fireworksTransform.DOScale(Vector3.one, UnityEngine.Random.Range(0.1f, 0.2f)).WaitForCompletion();
        }

        private void OnFireworkDestroyed(BaseFireworkBehavior fireworkObject)
        {
            if (_currentlySpawned != null)
            {
                // Unsubscribes from the destroyed instance before the next one replaces it.
                _currentlySpawned.OnDestroyed -= OnFireworkDestroyed;
                _currentlySpawned = null;
            }

            StartCoroutine(RespawnFireworkCoroutine());
        }

        private IEnumerator RespawnFireworkCoroutine()
        {
            ShowSpawnEffect();
            // The effect stays visible for this two-second gap before the new firework appears.
            yield return new WaitForSeconds(2);
            HideSpawnEffect();
            RespawnFirework();
        }

        private void HideSpawnEffect()
        {
            if (_spawnEffect != null)
            {
                _spawnEffect.SetActive(false);
            }
        }

        private void ShowSpawnEffect()
        {
            if (_spawnEffect != null)
            {
                _spawnEffect.SetActive(true);
            }
        }

        private void OnDestroy()
        {
            if (_currentlySpawned != null)
            {
                _currentlySpawned.OnDestroyed -= OnFireworkDestroyed;
            }

            // Stops a pending respawn so no firework is created after this object is gone.
            StopAllCoroutines();
        }
    }
}
