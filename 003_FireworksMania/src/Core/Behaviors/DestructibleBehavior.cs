using FireworksMania.Core.Utilities;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Core.Behaviors
{
    /// <summary>
    /// An object that breaks when it has taken its health in damage (while destruction is
    /// enabled): the server replaces it with its destroyed prefab, taken from the destruction
    /// pool when there is one, and removes it.
    /// </summary>
    public class DestructibleBehavior : NetworkBehaviour, IDestructible
    {
        [SerializeField] private GameObject _destroyedPrefab;
        [SerializeField] private float _health = 100f;

        private bool _isDestroyed;

        public GameObject DestroyedPrefab => _destroyedPrefab;

        public void ApplyDamage(float damage)
        {
            if (!CoreSettings.EnableDestruction || _isDestroyed || !IsServer)
            {
                return;
            }

            _health -= damage;
            if (_health > 0f)
            {
                return;
            }

            _isDestroyed = true;

            if (_destroyedPrefab.OrNull() != null)
            {
                var objectPool = DependencyResolver.Instance.Get<IDestructionObjectPool>();
                var debris = objectPool != null
                    ? objectPool.GetNetworkObject(_destroyedPrefab, transform.position, transform.rotation)
                    : Instantiate(_destroyedPrefab, transform.position, transform.rotation).GetComponent<NetworkObject>();
                if (debris != null)
                {
                    debris.Spawn(true);
                }
            }

            gameObject.DestroyOrDespawn();
        }
    }
}
