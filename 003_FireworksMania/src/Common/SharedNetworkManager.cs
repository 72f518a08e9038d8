/*
 * Shares host-controlled session state with every peer over Netcode: a host config struct, the
 * list of connected players and a list of locked inventory entity ids. The server writes these
 * network containers, and each peer mirrors them into local lookups when it spawns and on every
 * change. Those lookups are a player dictionary keyed by client network id and a hash set of
 * locked ids. Config flags are pushed into CoreSettings and Messenger events are broadcast so UI
 * code can refresh. Chat lines and popup notifications go from the server to clients through
 * ClientRpc methods, either to everyone or to a single client id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using FireworksMania.Inventory;
using FireworksMania.Core;
using Cysharp.Threading.Tasks;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.UserGameData;
using FireworksMania.Core.Utilities.Services;
using FireworksMania.GamePlay;
using FireworksMania.UI;
using QFSW.QC;
using QFSW.QC.Suggestors;

namespace FireworksMania.Common
{
    [Serializable]
    public partial struct SharedGameHostConfig : INetworkSerializable, IEquatable<SharedGameHostConfig>
    {
        public FixedString64Bytes LobbyJoinCode;
        public bool AutoDespawnFireworks;
        public bool EnableExplosionPhysicsForces;
        public bool EnableIgnitionForces;
        public bool EnableDestruction;
        /// <summary>
        /// The two spawn limits travel with the config but are not written to CoreSettings, so
        /// readers take them from the struct or from the config-changed event.
        /// </summary>
        public int MaxAllowedSpawnFireworks;
        public int MaxAllowedSpawnProps;

        #region INetworkSerializable Methods

        /// <summary>
        /// The read and write branches must list the fields in the same order and with the same
        /// types, because the buffer holds no field names; a field added to only one branch shifts
        /// every value after it.
        /// </summary>
        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            if (serializer.IsReader)
            {
                // ReadValueSafe checks the remaining buffer length before each read, so a short
                // buffer fails instead of reading past the end.
                var reader = serializer.GetFastBufferReader();
                reader.ReadValueSafe(out LobbyJoinCode);
                reader.ReadValueSafe(out AutoDespawnFireworks);
                reader.ReadValueSafe(out EnableExplosionPhysicsForces);
                reader.ReadValueSafe(out EnableIgnitionForces);
                reader.ReadValueSafe(out EnableDestruction);
                reader.ReadValueSafe(out MaxAllowedSpawnFireworks);
                reader.ReadValueSafe(out MaxAllowedSpawnProps);
            }
            else
            {
                var writer = serializer.GetFastBufferWriter();
                writer.WriteValueSafe(LobbyJoinCode);
                writer.WriteValueSafe(AutoDespawnFireworks);
                writer.WriteValueSafe(EnableExplosionPhysicsForces);
                writer.WriteValueSafe(EnableIgnitionForces);
                writer.WriteValueSafe(EnableDestruction);
                writer.WriteValueSafe(MaxAllowedSpawnFireworks);
                writer.WriteValueSafe(MaxAllowedSpawnProps);
            }
        }

        #endregion
    }

    /// <summary>
    /// A scene singleton that owns the replicated session state and the server-to-client message
    /// RPCs.
    /// </summary>
    public class SharedNetworkManager : NetworkBehaviour
    {
        #region Serialize Fields

        [SerializeField] private GameObject _playerPrefab;

        #endregion  


        #region Messages

        /// <summary>
        /// Reads the current replicated config, so it gives whatever code the host last set through
        /// SetSharedGameHostConfig.
        /// </summary>
        public string JoinCode
        {
            get
            {
                var config = _sharedGameHostConfig.Value;
                return config.LobbyJoinCode.ToString();
            }
        }

        /// <summary>
        /// Hands out the network list itself; with Netcode's default write permission only the
        /// server can change it, and clients only read it.
        /// </summary>
        public NetworkList<ConnectedPlayerData> ConnectedPlayers => _connectedPlayers;

        #endregion


        #region Internal Properties

        private NetworkVariable<SharedGameHostConfig>  _sharedGameHostConfig;
        private NetworkList<ConnectedPlayerData> _connectedPlayers;
        /// <summary>
        /// Ids are stored as FixedString128Bytes because network lists need unmanaged element
        /// types; they become strings again when they reach the local cache.
        /// </summary>
        private NetworkList<FixedString128Bytes> _lockedInventoryEntityIds;

        #endregion


        #region Static Properties

        private static SharedNetworkManager _instance;
        public static SharedNetworkManager Instance => _instance;

        #endregion


        #region Render Methods

        /// <summary>
        /// Builds the network containers here, before the object is network-spawned, so Netcode can
        /// find and sync them; Initialize binds each list to this behaviour.
        /// </summary>
        private void Awake()
        {
            if (_instance != null)
            {
                // The throw leaves the first instance in place as Instance, and the duplicate gets
                // no containers and no listener.
                throw new UnityException("SharedNetworkManager already exists - only once you ever be created per game");
            }

            _instance = this;

            _sharedGameHostConfig = new NetworkVariable<SharedGameHostConfig>();
            _connectedPlayers = new NetworkList<ConnectedPlayerData>(new List<ConnectedPlayerData>());
            _lockedInventoryEntityIds = new NetworkList<FixedString128Bytes>(new List<FixedString128Bytes>());
            _connectedPlayers.Initialize(this);
            _lockedInventoryEntityIds.Initialize(this);
            
            
            // Registered in Awake and removed in OnDestroy so the static Messenger holds no
            // handler on a destroyed object.
            Messenger.AddListener<MessengerEventExecuteConsoleCommand>(OnMessengerEventExecuteConsoleCommand);
        }

        public override void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventExecuteConsoleCommand>(OnMessengerEventExecuteConsoleCommand);
            base.OnDestroy();
        }

        private void OnMessengerEventExecuteConsoleCommand(MessengerEventExecuteConsoleCommand arg)
        {
            // Passes the message's command text to QuantumConsole to run.
            QuantumConsole.Instance.InvokeCommand(arg.Command);
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            // Add, Clear and Remove rebuild the whole dictionary from the list and tell listeners,
            // while Value, an element replaced in place, only updates the one affected entry;
            // other event types drop out of the switch and do nothing.
            _connectedPlayers.OnListChanged += ChangeEvent =>
            {
                switch (ChangeEvent.Type)
                {
                    case NetworkListEvent<ConnectedPlayerData>.EventType.Add:
                    case NetworkListEvent<ConnectedPlayerData>.EventType.Clear:
                    case NetworkListEvent<ConnectedPlayerData>.EventType.Remove:
                        
                        PopulateConnectedPlayerDictionary(_connectedPlayers);
                        Messenger.Broadcast(new MessengerEventConnectedPlayersRefreshed());
                        break;
                        
                    case NetworkListEvent<ConnectedPlayerData>.EventType.Value:
                        
                        var playerData = ChangeEvent.Value;
                        // TryAdd fails when the client id is already a key, and in that case the
                        // entry is overwritten so the dictionary holds the newest data.
                        if (!_connectedPlayerDictionary.TryAdd(playerData.ClientNetworkId, playerData))
                        {
                            // Update Value
                            _connectedPlayerDictionary[playerData.ClientNetworkId] = playerData;
                        }

                        break;
                }
            };

            // Runs on each peer when the server assigns a new value, so CoreSettings and listeners
            // follow host config changes during the session.
            _sharedGameHostConfig.OnValueChanged += (_, newvalue) =>
            {
                SetCoreSettings(newvalue);
                Messenger.Broadcast(new MessengerEventSharedGameHostConfigChanged(newvalue));
            };

            // Keeps the local hash set in step with the replicated lock list and broadcasts one
            // lock-state event per affected id.
            _lockedInventoryEntityIds.OnListChanged += async changeEvent =>
            {
                // Lock Item
                if (changeEvent.Type == NetworkListEvent<FixedString128Bytes>.EventType.Add)
                {
                    var entityId = changeEvent.Value.ToString();

                    _localLockedInventoryEntitiesAsHashSet.Add(entityId);
                    
                    Messenger.Broadcast(new MessengerEventInventoryEntityStateChanged(entityId, true));
                    
                    return;
                }

                // Unlock Item
                if (changeEvent.Type == NetworkListEvent<FixedString128Bytes>.EventType.Remove)
                {
                    var entityId = changeEvent.Value.ToString();

                    _localLockedInventoryEntitiesAsHashSet.Remove(entityId);
                    
                    Messenger.Broadcast(new MessengerEventInventoryEntityStateChanged(entityId, false));
                    
                    return;
                }
                
                // Clear Locked Items
                if (changeEvent.Type == NetworkListEvent<FixedString128Bytes>.EventType.Clear)
                {
                    // A Clear event carries no ids, so the cache is the only record of what was
                    // locked; each cached id gets an unlock event before the set is emptied, and
                    // emptying after the loop avoids changing the set while it is being walked.
                    foreach (var lockedItem in _localLockedInventoryEntitiesAsHashSet)
                    {
                        Messenger.Broadcast(new MessengerEventInventoryEntityStateChanged(lockedItem, false));
                    }
                    _localLockedInventoryEntitiesAsHashSet.Clear();
                }
            };

            // The server seeds the list from the host's game config, and each AddLockedItem raises
            // the Add handler above, which fills the cache and sends the event. Clients instead
            // copy the contents that came with the spawn into their cache and send a locked event
            // for each id.
            if (IsServer)
            {
                foreach (var entityId in HostNetworkManager.Instance.Config.GameConfig.LockedInventoryEntityIds)
                {
                    AddLockedItem(entityId);
                }
            }
            else
            {
                // Update my cache
                foreach (var registeredInventoryEntityId in _lockedInventoryEntityIds)
                {
                    _localLockedInventoryEntitiesAsHashSet.Add(registeredInventoryEntityId.ToString());
                    
                    Messenger.Broadcast(new MessengerEventInventoryEntityStateChanged(registeredInventoryEntityId.ToString(), true));
                }
            }
            
            // OnValueChanged only reports later changes, so the value present at spawn is applied
            // and broadcast once here; the player dictionary is also built from the current list
            // for the same reason.
            SetCoreSettings(_sharedGameHostConfig.Value);
            
            PopulateConnectedPlayerDictionary(_connectedPlayers);
            
            Messenger.Broadcast(new MessengerEventConnectedPlayersRefreshed());
            Messenger.Broadcast(new MessengerEventSharedGameHostConfigChanged(_sharedGameHostConfig.Value));
        }

        /// <summary>
        /// Rebuilds from scratch; Dictionary.Add throws if two list entries share a
        /// ClientNetworkId, so the list is expected to hold each client once.
        /// </summary>
        private void PopulateConnectedPlayerDictionary(NetworkList<ConnectedPlayerData> connectedPlayers)
        {
            _connectedPlayerDictionary.Clear();

            foreach (var playerData in connectedPlayers)
            {
                _connectedPlayerDictionary.Add(playerData.ClientNetworkId, playerData);
            }
        }

        #endregion


        #region Lock Inventory Entity Ids Methods

        /// <summary>
        /// Each peer's own copy of the locked ids, kept by the list handlers, so lock checks are a
        /// hash lookup on plain strings.
        /// </summary>
        private readonly HashSet<string> _localLockedInventoryEntitiesAsHashSet = new();

        /// <summary>
        /// Server only; other callers get a logged error. The Contains check keeps ids unique, so
        /// locking an id that is already locked changes nothing and raises no event.
        /// </summary>
        public void AddLockedItem([InventoryEntityIdAttribute] string entityId)
        {
            if (!IsServer)
            {
                Debug.LogError("Item Lock is only available on host");
                return;
            }

            if (_lockedInventoryEntityIds.Contains(entityId) == false)
            {
                _lockedInventoryEntityIds.Add(entityId);
            }
        }

        /// <summary>
        /// Server only; removing an id that is not locked is a no-op, and a real removal reaches
        /// every peer as a Remove event that unlocks it locally.
        /// </summary>
        public void RemoveLockedItem([InventoryEntityIdAttribute] string entityId)
        {
            if (!IsServer)
            {
                Debug.LogError("Item Unlock is only available on host");
                return;
            }

            if (_lockedInventoryEntityIds.Contains(entityId))
            {
                _lockedInventoryEntityIds.Remove(entityId);
            }
        }
        

        #endregion


        #region Shared Config Methods

        /// <summary>
        /// Host-side entry point: assigning Value replicates the whole struct to all clients and
        /// runs the OnValueChanged handler, which updates CoreSettings and broadcasts the change.
        /// </summary>
        public void SetSharedGameHostConfig(string lobbyJoinCode, GameHostConfig config)
        {
            _sharedGameHostConfig.Value = new SharedGameHostConfig()
            {
                LobbyJoinCode = lobbyJoinCode,
                AutoDespawnFireworks = config.GameConfig.EnableAutoDespawnUsedFireworks,
                EnableExplosionPhysicsForces = config.GameConfig.EnableExplosionPhysicsForces,
                EnableIgnitionForces = config.GameConfig.EnableIgnitionForces,
                EnableDestruction = config.GameConfig.EnableDestructions,
                MaxAllowedSpawnFireworks = config.GameConfig.MaxAllowedPlayerSpawnedFireworks,
                MaxAllowedSpawnProps = config.GameConfig.MaxAllowedPlayerSpawnedProps,
            };    
        }

        
        /// <summary>
        /// Copies only the four boolean gameplay switches into the static CoreSettings.
        /// </summary>
        private void SetCoreSettings(SharedGameHostConfig config)
        {
            CoreSettings.AutoDespawnFireworks = config.AutoDespawnFireworks;
            CoreSettings.EnableExplosionPhysicsForces = config.EnableExplosionPhysicsForces;
            CoreSettings.EnableIgnitionForces = config.EnableIgnitionForces;
            CoreSettings.EnableDestruction = config.EnableDestruction;
        }
        
        #endregion


        #region Player Methods

        private readonly Dictionary<ulong, ConnectedPlayerData> _connectedPlayerDictionary = new();

        /// <summary>
        /// Gives back a default ConnectedPlayerData for an unknown id, which callers cannot tell
        /// apart from a real entry; the out overload below reports whether the id was found.
        /// </summary>
        public ConnectedPlayerData TryFindPlayerData(ulong clientId)
        {
            if (_connectedPlayerDictionary.TryGetValue(clientId, out var playerData))
            {
                return playerData;
            }

            return default;
        }
        
        public bool TryFindPlayerData(ulong clientId, out ConnectedPlayerData playerData)
        {
            if (_connectedPlayerDictionary.TryGetValue(clientId, out playerData))
            {
                return true;
            }

            playerData = default;
            return false;
        }

        #endregion
        
        
        #region Inventory Entity Id Methods

        /// <summary>
        /// Reads only the local cache, so it reflects the replicated lock list as of the last list
        /// event this peer has processed.
        /// </summary>
        public bool IsInventoryItemLocked(string entityId)
        {
            return _localLockedInventoryEntitiesAsHashSet.Contains(entityId);
        }
        

        #endregion
        
        
        #region Write Messages To Client


        /// <summary>
        /// Each public Write method is a wrapper that sends a ClientRpc, so it is meant to be
        /// called on the server; the chat line color marks the kind: red for a player leaving, gray
        /// for plain text, yellow for a warning and green for a player joining.
        /// </summary>
        public void WritePlayerLeftToAllClients(string message)
        {
            WritePlayerLeftToAllClientsClientRpc(message);
        }
        
        [ClientRpc]
        // ReSharper disable once InconsistentNaming
        private void WritePlayerLeftToAllClientsClientRpc(string message, ClientRpcParams clientRpcParams = default)
        {
            Messenger.Broadcast(new MessengerEventWriteSystemMessageToChatWindow(message, Color.red));
        }
        
        public void WriteToMessageToClient(string message, ulong clientId)
        {
            // TargetClientIds limits delivery to this one client id, while the other callers pass
            // default params and reach all clients.
            var clientRpcParams = new ClientRpcParams
            {
                Send = new ClientRpcSendParams
                {
                    TargetClientIds = new[] { clientId }
                }
            };
            
            WriteMessageToClientClientRpc(message, clientRpcParams);
        }

        public void WriteToMessageToAllClients(string message)
        {
            WriteMessageToClientClientRpc(message);
        }

        [ClientRpc]
        // ReSharper disable once InconsistentNaming
        private void WriteMessageToClientClientRpc(string message, ClientRpcParams clientRpcParams = default)
        {
            Messenger.Broadcast(new MessengerEventWriteSystemMessageToChatWindow(message, Color.gray));
        }
        
        public void WriteWarningToClient(string message, ulong clientId)
        {
            var clientRpcParams = new ClientRpcParams
            {
                Send = new ClientRpcSendParams
                {
                    TargetClientIds = new[] { clientId }
                }
            };
            
            WriteToWarningToClientClientRpc(message, clientRpcParams);
        }

        public void WriteWarningToAllClients(string message)
        {
            WriteToWarningToClientClientRpc(message);
        }
        

        [ClientRpc]
        // ReSharper disable once InconsistentNaming
        private void WriteToWarningToClientClientRpc(string message, ClientRpcParams clientRpcParams = default)
        {
            Messenger.Broadcast(new MessengerEventWriteSystemMessageToChatWindow(message, Color.yellow));
                
            // Warnings also open a popup with the fixed title "Notification", on top of the chat
            // line.
            UINotificationManager.Instance.ShowNotification("Notification", message);
        }

        public void WritePlayerJoinedToAllClients(string message)
        {
            WritePlayerJoinedToAllClientsClientRpc(message);
        }
        
        [ClientRpc]
        // ReSharper disable once InconsistentNaming
        private void WritePlayerJoinedToAllClientsClientRpc(string message, ClientRpcParams clientRpcParams = default)
        {
            Messenger.Broadcast(new MessengerEventWriteSystemMessageToChatWindow(message, Color.green));
        }

        #endregion


        #region Send Notification

        /// <summary>
        /// Unlike the chat messages above, this shows only a popup with a title chosen by the
        /// caller and writes nothing to chat.
        /// </summary>
        public void ShowNotificationMessageToAllClients(string title, string message)
        {
            ShowNotificationMessageToAllClientsClientRpc(title, message);
        }

        // ReSharper disable once InconsistentNaming
        [ClientRpc]
        private void ShowNotificationMessageToAllClientsClientRpc(string title, string message, ClientRpcParams clientRpcParams = default)
        {
            UINotificationManager.Instance.ShowNotification(title, message);
        }

        #endregion
    }

    /// <summary>
    /// Carries no message or data, so the exception type alone tells the catching code what
    /// happened.
    /// </summary>
    internal class TermsNotAcceptedException : Exception
    {
        public TermsNotAcceptedException()
        {
            
        }
    }
}
