/*
 * Pools instances of the prefabs that destructibles turn into and registers those prefabs with
 * Netcode, so network spawns and despawns reuse inactive pooled objects. PopulateObjectPoolAsync
 * collects each destructible's DestroyedPrefab through AddToPool, and InitializeAsync then
 * registers each one. Registering creates an ObjectPool, prewarms it and installs a
 * PooledPrefabInstanceHandler. Netcode calls that handler, which routes spawns to GetNetworkObject
 * and despawns to ReturnNetworkObject. OnDestroy removes the handlers and empties the pools.
 */
using Cysharp.Threading.Tasks;
using FireworksMania.Core;
using FireworksMania.Core.Behaviors;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using System.Collections.Generic;
using System.Threading;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using UnityEngine.Pool;

namespace FireworksMania.Common
{
    public class DestructionObjectPool : MonoBehaviour, IDestructionObjectPool
    {
        [System.Serializable]
        private struct PoolConfigObject
        {
            public GameObject Prefab;
            public int PrewarmCount;
        }

        /// <summary>
        /// These prefabs are queued by AddToPool and registered later by InitializeAsync.
        /// </summary>
        private readonly List<PoolConfigObject> _pooledPrefabsList = new List<PoolConfigObject>();
        /// <summary>
        /// This set holds the prefabs that actually received a pool and handler; OnDestroy iterates
        /// it.
        /// </summary>
        private readonly HashSet<GameObject> _prefabs = new HashSet<GameObject>();

        // Each prefab has a pool of objects so when instance is returned, it is defaulted back to a clean state (so at least that's the idea :D) 
        private readonly Dictionary<GameObject, ObjectPool<NetworkObject>> _pooledObjects = new Dictionary<GameObject, ObjectPool<NetworkObject>>();

        public static DestructionObjectPool Instance { get; private set; }

        public void Awake()
        {
            // Recreate the instance when a new session is started
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
        }

        void OnDestroy()
        {
            foreach (var prefab in _prefabs)
            {
                NetworkManager.Singleton.OrNull()?.PrefabHandler.RemoveHandler(prefab);

                // Every prefab in _prefabs was given a pool in the same call, so this lookup finds
                // an entry. Clear runs the destroy callback on each inactive pooled object.
                if(_pooledObjects[prefab] != null)
                {
                    _pooledObjects[prefab].Clear();
                }
            }

            _pooledObjects?.Clear();
            _prefabs?.Clear();
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public async UniTask PopulateObjectPoolAsync(CancellationToken token)
        {
            var destructibles = FindObjectsOfType<DestructibleBehavior>();
            // When the scene has no destructibles, no progress messages are sent and no pools are
            // created.
            if (destructibles.Length > 0)
            {
                Messenger.Broadcast(new MessengerEventLoadSceneProgress($"Preparing {destructibles.Length} destruction prefabs...", 0.20f));
                // Each yield lets a frame pass so the progress message can be shown. A cancelled
                // token stops the work at these points.
                await UniTask.Yield(token);

                foreach (var destructible in destructibles)
                {
                    // Destructibles without a destroyed prefab are skipped, and several
                    // destructibles sharing one prefab produce a single entry.
                    if(destructible.DestroyedPrefab.OrNull() != null)
                    {
                        AddToPool(destructible.DestroyedPrefab);
                    }
                }

                Messenger.Broadcast(new MessengerEventLoadSceneProgress($"Initializing destruction prefabs...", 0.70f));
                await UniTask.Yield(token);

                await InitializeAsync(token);
            }
        }

        private void AddToPool(GameObject gameObjectPrefab)
        {
            // Prefabs that are already registered or queued are skipped with a warning.
            if (_prefabs.Contains(gameObjectPrefab) || _pooledPrefabsList.Exists(x => x.Prefab == gameObjectPrefab))
            {
                Debug.LogWarning(gameObjectPrefab.name + " already added to DestructionObjectPool so skipped adding it again", gameObjectPrefab);
                return;
            }

            _pooledPrefabsList.Add(new PoolConfigObject()
            {
                Prefab = gameObjectPrefab,
                PrewarmCount = 1,
            });
        }

        // Usually you would only do this at the start of the game (ie. while populating an object pool at startup). But it is possible at later point in time.
        private async UniTask InitializeAsync(CancellationToken token)
        {
            int counter = 0;

            foreach (var data in _pooledPrefabsList)
            {
                counter++;
                RegisterPrefabInternal(data.Prefab, data.PrewarmCount);

                // The method yields once every 10 registrations to spread prewarming over frames.
                // With 25 prefabs it yields after the 10th and the 20th.
                if(counter % 10 == 0)
                {
                    await UniTask.Yield(token);
                }
            }
        }

        private void OnValidate()
        {
            for (int i = 0; i < _pooledPrefabsList.Count; i++)
            {
                if (_pooledPrefabsList[i].Prefab != null)
                {
                }
            }
        }

        // Doesn't work if Rigidbodies aren't child?
        public NetworkObject GetNetworkObject(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            // The prefab must have been registered, or it has no entry in _pooledObjects. An empty
            // pool creates a new instance through the factory.
            var networkObject = _pooledObjects[prefab].Get();

            var networkObjectTransform = networkObject.transform;

            var originalPos = networkObjectTransform.position;
            var originalRot = networkObjectTransform.rotation;
            var posDelta = position - originalPos;

            // This rotation turns the pooled root's current orientation into the requested one.
            var rotDelta = rotation * Quaternion.Inverse(originalRot);

            var rigidbodies = networkObject.GetComponentsInChildren<Rigidbody>(true);
            if (rigidbodies.Length > 0)
            {
                // For each rigidbody in children
                foreach (var rigidbody in rigidbodies)
                {
                    var rigidbodyPos = rigidbody.position;
                    var rigidbodyRot = rigidbody.rotation;

                    // Each body's offset from the old root position is rotated and then added to
                    // the target. For example, a body 1 unit along x from an unrotated root, sent
                    // to (5,0,0) with a 90° turn about y, ends at (5,0,-1).
                    Vector3 finalPos = ((rotDelta * (rigidbodyPos - originalPos)) + position);

                    var finalRot = rotDelta * rigidbodyRot;

                    rigidbody.position = finalPos;
                    rigidbody.rotation = finalRot;
                }

                // Move the transform
                networkObjectTransform.SetPositionAndRotation(position, rotation);
            }
            else
            {
                networkObjectTransform.SetPositionAndRotation(position, rotation);
            }

            // Instantly teleport (it is good for objects attached to structures and is moving and also good for when Networked object is disabled/returned to pool)
            networkObject.GetComponent<NetworkTransform>()?.Teleport(position, rotation, networkObjectTransform.localScale);

            // The object is activated only after it has been placed, because the pool's get
            // callback does nothing.
            networkObject.gameObject.SetActive(true);

            return networkObject;
        }

        public void ReturnNetworkObject(NetworkObject networkObject, GameObject prefab)
        {
            var poolableBehaviour = networkObject.GetComponent<IPoolable>();
            if (poolableBehaviour != null)
            {
                // Poolable components restore their own state before the object goes back into the
                // pool.
                poolableBehaviour.ResetInstance();
            }
            // The release callback deactivates the object. If the pool already holds 1000 inactive
            // instances, the object is destroyed instead.
            _pooledObjects[prefab].Release(networkObject);
        }

        private void RegisterPrefabInternal(GameObject prefab, int prewarmCount)
        {
            // Make sure it has NetworkObject attached
            if (prefab.GetComponent<NetworkObject>().OrNull() == null)
            {
                Debug.LogError("'" + prefab.name + "' is missing NetworkObject component and therefore is not added to the DestructionObjectPool", prefab);
                return;
            }

            _prefabs.Add(prefab);

            // Create pool for this prefab
            _pooledObjects[prefab] = new ObjectPool<NetworkObject>(() =>
            {
                // New instances are parented under the pool's transform.
                return Instantiate(prefab, transform).GetComponent<NetworkObject>();
            }, (networkObject) =>
            {

            }, (networkObject) =>
            {
                networkObject.gameObject.SetActive(false);
            }, (networkObject) =>
            {
                if (networkObject.OrNull() != null && networkObject.gameObject.OrNull() != null)
                    Destroy(networkObject.gameObject);
            }, defaultCapacity: prewarmCount, maxSize: 1000);

            var networkObjects = new List<NetworkObject>();

            for (var i = 0; i < prewarmCount; i++)
            {
                // All instances are taken before any is released. Getting and releasing one at a
                // time would keep reusing the same instance, so this way prewarmCount distinct
                // instances are created.
                networkObjects.Add(_pooledObjects[prefab].Get());
            }

            foreach (var networkObject in networkObjects)
            {
                _pooledObjects[prefab].Release(networkObject);
            }

            // From here on, Netcode spawns and despawns of this prefab go through the handler and
            // this pool.
            NetworkManager.Singleton.PrefabHandler.AddHandler(prefab, new PooledPrefabInstanceHandler(prefab, this));
        }

        class PooledPrefabInstanceHandler : INetworkPrefabInstanceHandler
        {
            GameObject _prefab;
            DestructionObjectPool _pool;

            public PooledPrefabInstanceHandler(GameObject prefab, DestructionObjectPool pool)
            {
                _prefab = prefab;
                _pool = pool;
            }

            /// <summary>
            /// ownerClientId is ignored; only the position and rotation are passed to the pool.
            /// </summary>
            NetworkObject INetworkPrefabInstanceHandler.Instantiate(ulong ownerClientId, Vector3 position, Quaternion rotation)
            {
                return _pool.GetNetworkObject(_prefab, position, rotation);
            }

            void INetworkPrefabInstanceHandler.Destroy(NetworkObject networkObject)
            {
                _pool.ReturnNetworkObject(networkObject, _prefab);
            }
        }
    }
}
