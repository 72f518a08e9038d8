/*
 * Spawns fireworks, props and fuse connections into the networked scene on the server, and applies
 * queued explosion and ignition forces to them. Clients route spawn requests through server RPCs,
 * and every spawn lands in RequestEntitySpawnServerOnly. That method checks inventory locks and
 * the per-player rate and count limits kept in _playerSpawnedObjects, then instantiates the prefab
 * as a child of this object. Force requests arrive through Messenger events and are merged per
 * target in two dictionaries. The server drains them in FixedUpdate for rigidbodies and in Update
 * for ignitables. A static Instance points at the latest manager to run Awake or OnNetworkSpawn,
 * and several host-only properties double as console commands over the shared game config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FireworksMania.Core;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Netcode;
using FireworksMania.Core.Utilities;
using FireworksMania.Fireworks.Parts;
using FireworksMania.Inventory;
using FireworksMania.Persistance;
using QFSW.QC;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Common
{
    /// <summary>
    /// Spawned entities and fuse connections are parented under this component's transform, which
    /// is what ClearFireworks walks to remove everything; the BlueprintManager on the same object
    /// is exposed through the BlueprintManager property.
    /// </summary>
    [RequireComponent(typeof(BlueprintManager))]
    public class FireworksManager : NetworkBehaviour
    {
        /// <summary>
        /// Every spawned NetworkObject is handed to this manager before it is network-spawned;
        /// Awake checks that it is assigned.
        /// </summary>
        [SerializeField] private ObjectVisibilityManager _objectVisibilityManager;
        [SerializeField] private FuseConnection _fuseConnectionPrefab;

        /// <summary>
        /// Pending explosion forces, one entry per rigidbody, so several explosions in one physics
        /// step add up into a single push instead of separate calls.
        /// </summary>
        private readonly Dictionary<Rigidbody, RigidBodyExplosionForceQueueItem> _explosionForceDictionary = new();
        /// <summary>
        /// Pending ignitions, one entry per ignitable, with their ignition forces summed until
        /// Update fires them.
        /// </summary>
        private readonly Dictionary<IIgnitable, IgnitableQueueItem> _ignitableDictionary = new();

        /// <summary>
        /// Punch size and length for the spawn pop tween: each axis of the scale briefly swings by
        /// up to 0.1 over 0.2 seconds.
        /// </summary>
        private readonly Vector3 _spawnScaleEffectStrength = new(0.1f, 0.1f, 0.1f);
        private readonly float _spawnScaleEffectDuration = 0.2f;
        /// <summary>
        /// One timestamp per player gates all three spawn-refusal warnings, so a player gets at
        /// most one such message every 5 seconds, whatever the reason.
        /// </summary>
        private readonly float _clientMessageCoolDownInSeconds = 5f;
        private BlueprintManager _blueprintmanager;
        private EntityDefinitionRepository _entityDefinitionRepository;

        /// <summary>
        /// Off by default; toggled through LogPlayerSpawn on the host.
        /// </summary>
        private bool _logPlayerSpawn;
        private static FireworksManager _instance;

        /// <summary>
        /// Spawn history keyed by sender client id. An entry is created on a client's first
        /// unlocked spawn request, even when that request is then refused by the limits.
        /// </summary>
        private IDictionary<ulong, PlayerSpawnData> _playerSpawnedObjects = new Dictionary<ulong, PlayerSpawnData>();

        /// <summary>
        /// Console-exposed view of the host config value. Non-hosts read -1 and get a warning, and
        /// their writes are ignored. IsPlayerAllowedToSpawn reads the config live, so a new value
        /// applies to the next spawn request.
        /// </summary>
        [CommandDescription("Minimum time in seconds allowed between player spawns")]
        [Command]
        public float MinTimeBetweenSpawn
        {
            get
            {
                if (!IsServer)
                {
                    Debug.LogWarning("Only available for Host");
                    return -1;
                }

                return HostNetworkManager.Instance.Config.GameConfig.MinTimeBetweenPlayerSpawnInSeconds;
            }

            set
            {
                if (!IsServer)
                {
                    Debug.LogWarning("Only available for Host");
                    return;
                }

                HostNetworkManager.Instance.Config.GameConfig.MinTimeBetweenPlayerSpawnInSeconds = value;
            }
        }

        /// <summary>
        /// Same host-only pattern. The limit counts only fireworks still present, since destroyed
        /// ones are pruned before each check.
        /// </summary>
        [CommandDescription("Maximum allowed amount of fireworks each player can have in game")]
        [Command]
        public int MaxAllowedFireworksSpawnedPerPlayer
        {
            get
            {
                if (!IsServer)
                {
                    Debug.LogWarning("Only available for Host");
                    return -1;
                }

                return HostNetworkManager.Instance.Config.GameConfig.MaxAllowedPlayerSpawnedFireworks;
            }

            set
            {
                if (!IsServer)
                {
                    Debug.LogWarning("Only available for Host");
                    return;
                }

                HostNetworkManager.Instance.Config.GameConfig.MaxAllowedPlayerSpawnedFireworks = value;
            }
        }

        /// <summary>
        /// Prop counterpart of the firework limit, checked when the requested definition is a
        /// PropEntityDefinition.
        /// </summary>
        [CommandDescription("Maximum allowed amount of objects each player can have in game")]
        [Command]
        public int MaxAllowedPropsSpawnedPerPlayer
        {
            get
            {
                if (!IsServer)
                {
                    Debug.LogWarning("Only available for Host");
                    return -1;
                }

                return HostNetworkManager.Instance.Config.GameConfig.MaxAllowedPlayerSpawnedProps;
            }

            set
            {
                if (!IsServer)
                {
                    Debug.LogWarning("Only available for Host");
                    return;
                }

                HostNetworkManager.Instance.Config.GameConfig.MaxAllowedPlayerSpawnedProps = value;
            }
        }

        private void Awake()
        {
            // A second manager replaces the first: the older one's whole GameObject is destroyed
            // and the static reference moves to this one.
            if (_instance != null && _instance != this)
            {
                Destroy(_instance.gameObject);
                _instance = null;
            }

            _instance = this;

            _blueprintmanager = GetComponent<BlueprintManager>();
            // Resolved from the global resolver; the CheckNotNull calls below validate this and
            // the serialized references up front.
            _entityDefinitionRepository = DependencyResolver.Instance.Get<EntityDefinitionRepository>();

            _entityDefinitionRepository.CheckNotNull(this);
            _blueprintmanager.CheckNotNull(this);
            _objectVisibilityManager.CheckNotNull(this);
        }

        public override void OnNetworkSpawn()
        {
            // Repeats the takeover from Awake, so whichever manager spawns on the network last
            // becomes Instance.
            if (_instance != null && _instance != this)
            {
                Destroy(_instance.gameObject);
                _instance = null;
            }

            _instance = this;

            base.OnNetworkSpawn();

            // Only the server listens for force events, because only the server drains the queues
            // in FixedUpdate and Update.
            if (IsServer)
            {
                Messenger.AddListener<MessengerEventApplyExplosionForce>(FireworksManager_ApplyExplosionForce);
                Messenger.AddListener<MessengerEventApplyIgnitableForce>(
                    FireworksManager_ApplyIgnitableForce);
            }
        }

        /// <summary>
        /// Forwards a messenger ignition event into the queue; IsServer is checked again when the
        /// event is delivered.
        /// </summary>
        private void FireworksManager_ApplyIgnitableForce(MessengerEventApplyIgnitableForce arg)
        {
            if (IsServer)
            {
                ApplyIgnitableForce(arg.Ignitable, arg.IgnitionForce);
            }
        }

        /// <summary>
        /// Forwards a messenger explosion event into the rigidbody queue on the server.
        /// </summary>
        private void FireworksManager_ApplyExplosionForce(MessengerEventApplyExplosionForce arg)
        {
            if (IsServer)
            {
                ApplyExplosionForce(arg.RigidBody, arg.ActualExplosionForce, arg.Position, arg.Range,
                    arg.UpwardsModifier, arg.ForceMode);
            }
        }

        public override void OnDestroy()
        {
            // Mirrors the server-only subscription in OnNetworkSpawn.
            if (IsServer)
            {
                Messenger.RemoveListener<MessengerEventApplyExplosionForce>(FireworksManager_ApplyExplosionForce);
                Messenger.RemoveListener<MessengerEventApplyIgnitableForce>(FireworksManager_ApplyIgnitableForce);
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Blueprint path, called directly on the server with no velocity and not kinematic. It
        /// passes triggerSpawn false, so the object is instantiated and tracked but not
        /// network-spawned here. Default RPC params give sender id 0, so spawn limits do not apply.
        /// Returns the instance or null.
        /// </summary>
        internal GameObject SpawnForBlueprint(BaseEntityDefinition entityDefinitionToSpawn, Vector3 position,
            Quaternion rotation, bool animate = true)
        {
            return RequestEntitySpawnServerOnly(entityDefinitionToSpawn.Id, position, rotation, Vector3.zero, false,
                animate, false);
        }

        /// <summary>
        /// Entry point for any peer: the host spawns directly and clients send the request to the
        /// server. Only the definition id travels, and the server resolves it again. On the host
        /// the default RPC params make the sender id 0, which exempts the host from limits.
        /// </summary>
        public void Spawn(BaseEntityDefinition entityDefinitionToSpawn, Vector3 position, Quaternion rotation,
            Vector3 velocity, bool spawnAsIsKinematic = false, bool animate = true)
        {
            if (IsServer)
            {
                RequestEntitySpawnServerOnly(entityDefinitionToSpawn.Id, position, rotation, velocity,
                    spawnAsIsKinematic, animate);
            }
            else
            {
                RequestEntitySpawnServerRpc(entityDefinitionToSpawn.Id, position, rotation, velocity,
                    spawnAsIsKinematic, animate);
            }
        }

        /// <summary>
        /// Same host-or-RPC routing as Spawn, for a fuse link between two fuses identified across
        /// the network.
        /// </summary>
        public void SpawnFuseConnection(FuseNetworkIdentifier fuseANetworkId, FuseNetworkIdentifier fuseBNetworkId,
            string fuseTypeId)
        {
            if (IsServer)
            {
                RequestFuseConnectionSpawnServerOnly(fuseANetworkId, fuseBNetworkId, fuseTypeId);
            }
            else
            {
                RequestFuseConnectionSpawnServerRpc(fuseANetworkId, fuseBNetworkId, fuseTypeId);
            }
        }

        /// <summary>
        /// RequireOwnership is false so any client may ask, not only the owner of this object.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void RequestFuseConnectionSpawnServerRpc(FuseNetworkIdentifier fuseANetworkId,
            FuseNetworkIdentifier fuseBNetworkId, string fuseTypeId)
        {
            RequestFuseConnectionSpawnServerOnly(fuseANetworkId, fuseBNetworkId, fuseTypeId);
        }

        /// <summary>
        /// Instantiates the fuse connection prefab and registers it with the visibility manager
        /// before Spawn. It then parents the connection under this manager, so ClearFireworks
        /// removes it too, and only after that passes it the two fuse ids and the type.
        /// </summary>
        public void RequestFuseConnectionSpawnServerOnly(FuseNetworkIdentifier fuseANetworkId,
            FuseNetworkIdentifier fuseBNetworkId,
            string fuseTypeId)
        {
            if (!IsServer)
            {
                Debug.LogError("Unable to call RequestFuseConnectionSpawnServerOnly if not IsServer");
                return;
            }

            var instantiatedFuseConnection = Instantiate(_fuseConnectionPrefab);
            var networkObject = instantiatedFuseConnection.NetworkObject;

            _objectVisibilityManager.TryAddNetworkObject(networkObject);

            networkObject.Spawn();
            networkObject.TrySetParent(transform);
            instantiatedFuseConnection.SetupMultiplayerConnection(fuseANetworkId, fuseBNetworkId,
                fuseTypeId);
        }

        /// <summary>
        /// Netcode fills serverRpcParams with the calling client's id, which drives the per-player
        /// limits and logging.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void RequestEntitySpawnServerRpc(string entityId, Vector3 position, Quaternion rotation,
            Vector3 velocity, bool spawnAsIsKinematic, bool animate, bool triggerSpawn = true,
            ServerRpcParams serverRpcParams = default)
        {
            RequestEntitySpawnServerOnly(entityId, position, rotation, velocity, spawnAsIsKinematic, animate,
                triggerSpawn, serverRpcParams);
        }

        /// <summary>
        /// Central spawn routine. It refuses locked items, fetches or creates the caller's spawn
        /// record, prunes destroyed objects from it and checks limits. Then it instantiates,
        /// network-spawns, records and optionally animates. Returns the new GameObject, or null
        /// when not on the server, when the item is locked or limits refuse, or when the id is
        /// unknown.
        /// </summary>
        private GameObject RequestEntitySpawnServerOnly(string entityId, Vector3 position, Quaternion rotation,
            Vector3 velocity, bool spawnAsIsKinematic, bool animate, bool triggerSpawn = true,
            ServerRpcParams serverRpcParams = default)
        {
            if (!IsServer)
            {
                Debug.LogError("Unable to call RequestEntitySpawnServerOnly if not IsServer");
                return null;
            }

            // When called directly on the server, the default params give 0 here, the id
            // IsPlayerAllowedToSpawn treats as the host.
            var clientId = serverRpcParams.Receive.SenderClientId;

            if (SharedNetworkManager.Instance.IsInventoryItemLocked(entityId))
            {
                Debug.LogWarning(
                    $"Client '{clientId}' attempted spawning entity '{entityId}'. It is locked by host and therefore cannot be spawned");
                return null;
            }

            // PlayerSpawnData is a class, so the instance fetched or added here is the one kept in
            // the dictionary and all later edits persist.
            var playerSpawnData = new PlayerSpawnData();

            if (_playerSpawnedObjects.TryGetValue(clientId, out var existingPlayerSpawnData))
            {
                playerSpawnData = existingPlayerSpawnData;
            }
            else
            {
                _playerSpawnedObjects.Add(clientId, playerSpawnData);
                // Set only on creation; an existing record already carries its id.
                playerSpawnData.ClientId = clientId;
            }

            var entityDefinitionToSpawn = _entityDefinitionRepository.GetEntityDefinition(entityId);
            // Drops entries whose objects have been destroyed, so the limit check below counts
            // only live objects.
            playerSpawnData.UpdateSpawnedObjects();

            // Runs before the null check on the definition; a refused request returns null without
            // instantiating anything.
            if (!IsPlayerAllowedToSpawn(playerSpawnData, entityDefinitionToSpawn)) return null;

            if (entityDefinitionToSpawn != null)
            {
                // Parented under this manager, which ClearFireworks relies on.
                var instantiated = Instantiate(entityDefinitionToSpawn.PrefabGameObject, position, rotation,
                    transform);

                var rigidBody = instantiated.GetComponent<Rigidbody>();

                if (rigidBody != null)
                {
                    // Kinematic bodies are left without the requested velocity; it is only applied
                    // to dynamic ones.
                    rigidBody.isKinematic = spawnAsIsKinematic;

                    if (!rigidBody.isKinematic)
                    {
                        rigidBody.linearVelocity = velocity;
                    }
                }

                // Only objects with a NetworkObject are registered for visibility, time-stamped
                // and counted against the player's limits.
                var networkObject = instantiated.GetComponent<NetworkObject>();

                if (networkObject != null)
                {
                    _objectVisibilityManager.TryAddNetworkObject(networkObject);
                    // With triggerSpawn false (blueprints), the object is registered but not
                    // network-spawned or reparented here.
                    if (triggerSpawn)
                    {
                        networkObject.Spawn();
                        networkObject.TrySetParent(transform);
                    }

                    // Updated only for tracked network objects; the next request measures
                    // MinTimeBetweenSpawn from this moment.
                    playerSpawnData.LastSpawnDateTimeUtc = DateTimeOffset.UtcNow;

                    // Anything that is not a prop counts as a firework here, matching the else
                    // branch in IsPlayerAllowedToSpawn.
                    if (entityDefinitionToSpawn is PropEntityDefinition)
                    {
                        playerSpawnData.SpawnedProps.Add(
                            new PlayerObjectSpawnData()
                                { SpawnedGameObject = instantiated, SpawnedDateTimeUtc = DateTime.UtcNow });
                    }
                    else
                    {
                        playerSpawnData.SpawnedFireworks.Add(
                            new PlayerObjectSpawnData()
                                { SpawnedGameObject = instantiated, SpawnedDateTimeUtc = DateTime.UtcNow });
                    }
                }

                if (rigidBody != null)
                {
                    // The kinematic flag is applied again after the network spawn and reparenting,
                    // so the requested value is the one left in place.
                    rigidBody.isKinematic = spawnAsIsKinematic;
                }

                if (animate)
                {
                    DoSpawnScaleEffect(instantiated.transform);
                }

                // Logging and spam checks need a connected-player payload; a default payload,
                // meaning no match for the id, skips both.
                if (CoreSettings.IsMultiplayer)
                {
                    var clientData = HostNetworkManager.Instance.TryFindClientPayload(clientId);

                    if (!clientData.Equals(default(ConnectedPlayerData)))
                    {
                        if (_logPlayerSpawn)
                        {
                            NetworkLog.LogInfo($"[ID:{clientId}] '{clientData.Username}' spawned '{entityDefinitionToSpawn.Id}'");
                        }
                        
                        if (entityDefinitionToSpawn is FireworkEntityDefinition)
                        {
                            CheckForFireworksSpam(playerSpawnData, clientData);
                        }
                    }
                }

                return instantiated;
            }

            Debug.LogError("Unable to spawn entity definition with id '" + entityId +
                           "' as it's not known in the EntityDatabase");
            return null;
        }

        /// <summary>
        /// Broadcasts to everyone when a player spawns many fireworks. The burst warning counts
        /// tracked fireworks younger than 10 seconds and fires at 10 or more, at most once per 5
        /// seconds per player. The first check passes because an unset timestamp is the minimum
        /// date, giving a huge elapsed time. A milestone message fires whenever the tracked count
        /// is an exact multiple of 50.
        /// </summary>
        private void CheckForFireworksSpam(PlayerSpawnData playerSpawnData, ConnectedPlayerData clientData)
        {
            var totalSpawnedFireworksRecently =
                playerSpawnData.SpawnedFireworks.Count(x => x.TimeSinceSpawnInSeconds() < 10);

            if (totalSpawnedFireworksRecently >= 10 &&
                playerSpawnData.TimeSinceLastSpawnSpamWarningMessageInSeconds() > 5)
            {
                playerSpawnData.LastSpawnSpamWarningMessageDateTimeUtc = DateTimeOffset.UtcNow;
                SharedNetworkManager.Instance.WriteToMessageToAllClients(
                    $"'{clientData.Username}' spawned '{totalSpawnedFireworksRecently}' items within the last {10} seconds");
            }

            // The count already includes the firework just added, so it is at least 1 here and the
            // message goes out at 50, 100, 150 and so on. Example: 49 live fireworks before the
            // spawn, 50 after, message sent.
            if (playerSpawnData.SpawnedFireworks.Count % 50 == 0)
            {
                SharedNetworkManager.Instance.WriteToMessageToAllClients(
                    $"'{clientData.Username}' currently have '{playerSpawnData.SpawnedFireworks.Count}' spawned fireworks in the game");
            }
        }

        /// <summary>
        /// Decides whether a spawn proceeds. Single-player and client id 0 always pass. Otherwise
        /// the player must have waited MinTimeBetweenPlayerSpawnInSeconds since their last recorded
        /// spawn and must stay under the prop or firework cap for the requested kind. Each refusal
        /// returns false and may send a private warning, throttled by the shared message cooldown.
        /// </summary>
        private bool IsPlayerAllowedToSpawn(PlayerSpawnData playerData,
            BaseEntityDefinition entityDefinition)
        {
            if (!CoreSettings.IsMultiplayer)
            {
                return true;
            }

            if (playerData.ClientId == 0)
            {
                // server always allowed to spawn
                return true;
            }

            // A player with no previous spawn has the minimum date as last spawn, so the elapsed
            // time is huge and this check passes.
            if (playerData.TimeSinceLastSpawnInSeconds() <
                HostNetworkManager.Instance.Config.GameConfig.MinTimeBetweenPlayerSpawnInSeconds)
            {
                if (playerData.TimeSinceLastClientMessageInSeconds() >= _clientMessageCoolDownInSeconds)
                {
                    playerData.LastClientMessageDateTimeUtc = DateTimeOffset.UtcNow;
                    // Example: with a 3 s minimum and a last spawn 1.2 s ago, 3 - 1.2 = 1.8 rounds
                    // to 2, so the text says 2 seconds.
                    SharedNetworkManager.Instance.WriteWarningToClient(
                        $"Slow down, {Mathf.RoundToInt(HostNetworkManager.Instance.Config.GameConfig.MinTimeBetweenPlayerSpawnInSeconds - playerData.TimeSinceLastSpawnInSeconds())} seconds until you can spawn again",
                        playerData.ClientId);
                }

                return false;
            }

            if (entityDefinition is PropEntityDefinition)
            {
                // Reaching the cap refuses: with a limit of 20, 20 live props block the request
                // and 19 let it through.
                if (playerData.SpawnedProps.Count() >=
                    HostNetworkManager.Instance.Config.GameConfig.MaxAllowedPlayerSpawnedProps)
                {
                    if (playerData.TimeSinceLastClientMessageInSeconds() >= _clientMessageCoolDownInSeconds)
                    {
                        playerData.LastClientMessageDateTimeUtc = DateTimeOffset.UtcNow;
                        SharedNetworkManager.Instance.WriteWarningToClient(
                            $"You reached the limit ({HostNetworkManager.Instance.Config.GameConfig.MaxAllowedPlayerSpawnedProps}) of how many <color=red>props</color> you can spawn in the game. Please remove some to spawn again.",
                            playerData.ClientId);
                    }

                    return false;
                }
            }
            else
            {
                // Reached for every definition that is not a PropEntityDefinition.
                if (playerData.SpawnedFireworks.Count() >=
                    HostNetworkManager.Instance.Config.GameConfig.MaxAllowedPlayerSpawnedFireworks)
                {
                    if (playerData.TimeSinceLastClientMessageInSeconds() >= _clientMessageCoolDownInSeconds)
                    {
                        playerData.LastClientMessageDateTimeUtc = DateTimeOffset.UtcNow;
                        SharedNetworkManager.Instance.WriteWarningToClient(
                            $"You reached the limit ({HostNetworkManager.Instance.Config.GameConfig.MaxAllowedPlayerSpawnedFireworks}) of how many <color=red>fireworks</color> you can spawn in the game. Please remove or ignite to spawn again.",
                            playerData.ClientId);
                    }

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// DOKill(true) completes any running tween on the transform first, so back-to-back punches
        /// do not stack; the punch uses vibrato 10 and elasticity 0.5.
        /// </summary>
        private void DoSpawnScaleEffect(Transform transform)
        {
            transform.DOKill(true);
            transform.DOPunchScale(_spawnScaleEffectStrength, _spawnScaleEffectDuration, 10, 0.5f);
        }

        /// <summary>
        /// Host-only console command that removes every child of this manager, which covers spawned
        /// entities and fuse connections alike.
        /// </summary>
        [CommandDescription("Removes all spawned fireworks and objects")]
        [Command]
        public void ClearFireworks()
        {
            if (!IsServer)
            {
                Debug.LogWarning("Only the host can clear all spawned objects");
                return;
            }

            foreach (Transform child in transform)
            {
                child.gameObject.DestroyOrDespawn();
            }
        }

        /// <summary>
        /// Drains every queued explosion once per physics step on the server. Player-tagged bodies
        /// with a PlayerCharacterController get a velocity sent to their owning client; other
        /// bodies get Rigidbody.AddExplosionForce. Each entry is removed once visited, whether or
        /// not a force was applied, so pending forces are discarded while explosion forces are
        /// disabled.
        /// </summary>
        private void FixedUpdate()
        {
            if (!IsServer)
            {
                return;
            }

            if (_explosionForceDictionary.Keys.Count == 0)
            {
                return;
            }

            // Keys are copied because entries are removed inside the loop.
            var keysList = _explosionForceDictionary.Keys.ToList(); //slow
            RigidBodyExplosionForceQueueItem rigidBodyExplosionForceQueueItem;
            foreach (var rigidBody in keysList)
            {
                // Unity's == reports destroyed rigidbodies as null, and their entries are dropped
                // without effect.
                if (rigidBody == null)
                {
                    _explosionForceDictionary.Remove(rigidBody);
                    continue;
                }

                rigidBodyExplosionForceQueueItem = _explosionForceDictionary[rigidBody];

                if (rigidBodyExplosionForceQueueItem.RigidBody != null && CoreSettings.EnableExplosionPhysicsForces)
                {
                    if (rigidBodyExplosionForceQueueItem.RigidBody.gameObject.CompareTag("Player"))
                    {
                        var playerCharacterController =
                            rigidBodyExplosionForceQueueItem.RigidBody.GetComponent<PlayerCharacterController>();

                        if (playerCharacterController != null)
                        {
                            // Players get a fifth of the summed force, applied as a velocity.
                            var reducedExplosionForceForPlayers =
                                rigidBodyExplosionForceQueueItem.ExplosionForce * 0.2f;

                            var directionToBody =
                                (rigidBodyExplosionForceQueueItem.RigidBody.transform.position -
                                 rigidBodyExplosionForceQueueItem.Position).normalized;

                            // When the upward part of the unit direction is at most 0.5, one unit
                            // of lift is added without renormalising. Example: direction (1, 0, 0)
                            // and force 100 give (1, 1, 0) * 20 = (20, 20, 0).
                            if (directionToBody.y <= 0.5f)
                            {
                                directionToBody += new Vector3(0, 1f, 0);
                            }

                            var velocity =
                                directionToBody * reducedExplosionForceForPlayers;

                            // Sent only to the client that owns the player object.
                            var clientRpcParams = new ClientRpcParams
                            {
                                Send = new ClientRpcSendParams
                                {
                                    TargetClientIds = new[] { playerCharacterController.OwnerClientId }
                                }
                            };

                            playerCharacterController.ApplyExplosionVelocityClientRpc(velocity, clientRpcParams);
                        }
                    }
                    else
                    {
                        rigidBodyExplosionForceQueueItem.RigidBody.AddExplosionForce(
                            rigidBodyExplosionForceQueueItem.ExplosionForce,
                            rigidBodyExplosionForceQueueItem.Position,
                            rigidBodyExplosionForceQueueItem.Range,
                            rigidBodyExplosionForceQueueItem.UpwardsModifier,
                            rigidBodyExplosionForceQueueItem.ForceMode);
                    }
                }

                _explosionForceDictionary.Remove(rigidBody);
            }
        }

        /// <summary>
        /// Queues an ignition; repeated calls for the same ignitable before Update handles it add
        /// their forces. Example: 2 then 3 gives one Ignite with 5.
        /// </summary>
        public void ApplyIgnitableForce(IIgnitable ignitable, float ignitionForce)
        {
            if (!_ignitableDictionary.ContainsKey(ignitable))
            {
                _ignitableDictionary.Add(ignitable, new IgnitableQueueItem(ignitable, ignitionForce));
                return;
            }

            var existingItem = _ignitableDictionary[ignitable];

            var increasedIgnitionForce = existingItem.IgnititionForce + ignitionForce;

            // The struct has no setters, so a new item replaces the old one.
            _ignitableDictionary[ignitable] = new IgnitableQueueItem(ignitable, increasedIgnitionForce);
        }

        /// <summary>
        /// Fires queued ignitions on the server, at most five per frame. It skips any frame whose
        /// deltaTime is 0.1 s or more, so a backlog waits for lighter frames. Entries are removed
        /// once visited, even when ignition forces are disabled.
        /// </summary>
        private void Update()
        {
            if (!IsServer)
            {
                return;
            }

            if (_ignitableDictionary.Keys.Count == 0)
            {
                return;
            }

            if (Time.deltaTime >= 0.1f)
            {
                return;
            }

            // process per update (to avoid infinite stalls when huge number of ignitables is spawned)
            var keysList = _ignitableDictionary.Keys.Take(5).ToList(); //slow
            IgnitableQueueItem ignitableQueueItem;

            foreach (var ignitable in keysList)
            {
                // Equals(null) is used because == on an interface type compares references only;
                // if the ignitable is a destroyed Unity object, its Equals override reports it as
                // null and the entry is dropped.
                if (ignitable.Equals(null))
                {
                    _ignitableDictionary.Remove(ignitable);
                    continue;
                }

                ignitableQueueItem = _ignitableDictionary[ignitable];

                if (!ignitableQueueItem.Equals(null) &&
                    !ignitableQueueItem.Ignitable.Equals(null) &&
                    CoreSettings.EnableIgnitionForces)
                {
                    ignitableQueueItem.Ignitable.Ignite(ignitableQueueItem.IgnititionForce);
                }

                _ignitableDictionary.Remove(ignitable);
            }
        }

        /// <summary>
        /// Queues an explosion on a rigidbody. Repeated calls before FixedUpdate add their forces,
        /// while position, range, upwards modifier and force mode come from the latest call.
        /// Example: 30 at A then 50 at B gives one push of 80 from B.
        /// </summary>
        public void ApplyExplosionForce(Rigidbody rigidBody, float actualExplosionForce,
            Vector3 position, float range, float upwardsmodifier, ForceMode forceMode)
        {
            if (!_explosionForceDictionary.ContainsKey(rigidBody))
            {
                _explosionForceDictionary.Add(rigidBody,
                    new RigidBodyExplosionForceQueueItem(rigidBody, actualExplosionForce, position, range,
                        upwardsmodifier, forceMode));

                return;
            }

            //increase existing item values in case of multiple explosions
            var existingItem = _explosionForceDictionary[rigidBody];

            var increasedExplosionForce = existingItem.ExplosionForce + actualExplosionForce;

            _explosionForceDictionary[rigidBody] = new RigidBodyExplosionForceQueueItem(rigidBody,
                increasedExplosionForce,
                position, range,
                upwardsmodifier, forceMode);
        }

        /// <summary>
        /// Always goes through the server RPC, even on the host, so the sender id picks whose
        /// fireworks are removed.
        /// </summary>
        public void ClearPlayerSpawnedItems()
        {
            ClearPlayerSpawnedItemsServerRpc();
        }

        /// <summary>
        /// Removes only the caller's tracked fireworks; props stay. The list is not edited here,
        /// and destroyed entries are pruned on that player's next spawn request. A player with no
        /// spawn record gets an error in the server log.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void ClearPlayerSpawnedItemsServerRpc(ServerRpcParams serverRpcParams = default)
        {
            var clientId = serverRpcParams.Receive.SenderClientId;

            if (_playerSpawnedObjects.TryGetValue(clientId, out var playerSpawnData))
            {
                foreach (var fireworkEntry in playerSpawnData.SpawnedFireworks)
                {
                    var firework = fireworkEntry.SpawnedGameObject;

                    if (firework is null)
                    {
                        continue;
                    }

                    firework.DestroyOrDespawn();
                }
            }
            else
            {
                NetworkLog.LogErrorServer($"Unable to find player with clientid '{clientId}' to clear spawned fireworks");
            }
        }

        /// <summary>
        /// Host-only switch for the per-spawn info log in multiplayer; non-hosts read false and
        /// their writes are ignored.
        /// </summary>
        public bool LogPlayerSpawn
        {
            get
            {
                if (!IsServer)
                {
                    Debug.LogWarning("Only the host can clear all fireworks");
                    return false;
                }

                return _logPlayerSpawn;
            }

            set
            {
                if (!IsServer)
                {
                    Debug.LogWarning("Only the host can clear all fireworks");
                    return;
                }

                _logPlayerSpawn = value;
            }
        }

        public BlueprintManager BlueprintManager => _blueprintmanager;

        /// <summary>
        /// Set by Awake or OnNetworkSpawn; null until a manager has run one of them.
        /// </summary>
        public static FireworksManager Instance => _instance;

        /// <summary>
        /// Pending ignition with no setters; the force is summed by building a new item.
        /// </summary>
        private struct IgnitableQueueItem
        {
            public IgnitableQueueItem(IIgnitable ignitable, float ignititionForce)
            {
                Ignitable = ignitable;
                IgnititionForce = ignititionForce;
            }

            public IIgnitable Ignitable { get; }
            public float IgnititionForce { get; }
        }

        /// <summary>
        /// Pending explosion holding the arguments for AddExplosionForce; replaced, not edited,
        /// when forces are summed.
        /// </summary>
        private struct RigidBodyExplosionForceQueueItem
        {
            public RigidBodyExplosionForceQueueItem(Rigidbody rigidBody, float explotionForce, Vector3 position,
                float range, float upwardsModifier, ForceMode forceMode)
            {
                RigidBody = rigidBody;
                ExplosionForce = explotionForce;
                Position = position;
                Range = range;
                UpwardsModifier = upwardsModifier;
                ForceMode = forceMode;
            }

            public Rigidbody RigidBody { get; }
            public float ExplosionForce { get; }
            public Vector3 Position { get; }
            public float Range { get; }
            public float UpwardsModifier { get; }
            public ForceMode ForceMode { get; }
        }

        /// <summary>
        /// One tracked spawned object and its UTC spawn time, used for the 10-second burst count.
        /// </summary>
        private struct PlayerObjectSpawnData
        {
            public GameObject SpawnedGameObject { get; set; }

            public DateTimeOffset SpawnedDateTimeUtc { get; set; }

            public float TimeSinceSpawnInSeconds()
            {
                return (float)(DateTimeOffset.UtcNow - SpawnedDateTimeUtc).TotalSeconds;
            }
        }

        /// <summary>
        /// Per-client spawn history and timestamps. The three timestamps start at the minimum date,
        /// so each elapsed-time check passes on first use.
        /// </summary>
        private class PlayerSpawnData
        {
            public ulong ClientId { get; set; }

            public DateTimeOffset LastSpawnDateTimeUtc { get; set; }

            public DateTimeOffset LastSpawnSpamWarningMessageDateTimeUtc { get; set; }

            public DateTimeOffset LastClientMessageDateTimeUtc { get; set; }

            public List<PlayerObjectSpawnData> SpawnedFireworks { get; private set; } = new();
            public List<PlayerObjectSpawnData> SpawnedProps { get; private set; } = new();

            public float TimeSinceLastSpawnInSeconds()
            {
                return (float)(DateTimeOffset.UtcNow - LastSpawnDateTimeUtc).TotalSeconds;
            }

            public float TimeSinceLastSpawnSpamWarningMessageInSeconds()
            {
                return (float)(DateTimeOffset.UtcNow - LastSpawnSpamWarningMessageDateTimeUtc).TotalSeconds;
            }

            public float TimeSinceLastClientMessageInSeconds()
            {
                return (float)(DateTimeOffset.UtcNow - LastClientMessageDateTimeUtc).TotalSeconds;
            }

            /// <summary>
            /// Rebuilds both lists, keeping only entries whose GameObject OrNull does not report as
            /// null. The lists are replaced rather than edited, so a reference to an old list does
            /// not see the pruning.
            /// </summary>
            public void UpdateSpawnedObjects()
            {
                SpawnedFireworks =
                    SpawnedFireworks.Where(x => x.SpawnedGameObject.OrNull() != null).ToList();

                SpawnedProps =
                    SpawnedProps.Where(x => x.SpawnedGameObject.OrNull() != null).ToList();
            }
        }
    }
}
