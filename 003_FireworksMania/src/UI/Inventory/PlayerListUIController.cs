/*
 * Keeps a list of player rows in step with the connected players, keyed by client network id. A
 * refreshed message rebuilds the whole list from SharedNetworkManager.Instance.ConnectedPlayers,
 * while an updated message adds or removes a single row. Both handlers finish by rewriting the
 * count label from the manager's list rather than counting rows. The two messenger listeners are
 * added in Start and removed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using FireworksMania.Common;
using TMPro;
using UnityEngine;

namespace FireworksMania.UI.Inventory
{
    public class PlayerListUIController : MonoBehaviour
    {
        [SerializeField] private GameObject _playerListItemPrefab;
        [SerializeField] private GameObject _playerListContainer;
        [SerializeField] private TextMeshProUGUI _playerCounts;

        /// <summary>
        /// One row per client id; Add throws on a repeated id, so an Added message for a player
        /// already listed throws.
        /// </summary>
        readonly Dictionary<ulong, PlayerListItemUIController> _playerListItemDictionary = new ();
        
        private void Start()
        {
            _playerListItemPrefab.CheckNotNull(this);
            _playerListContainer.CheckNotNull(this);
            _playerCounts.CheckNotNull(this);
            
            Messenger.AddListener<MessengerEventConnectedPlayersRefreshed>(OnMessengerEventConnectedPlayersRefreshed);
            Messenger.AddListener<MessengerEventConnectedPlayerUpdated>(OnMessengerEventConnectedPlayerUpdated);
        }
        
        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventConnectedPlayersRefreshed>(OnMessengerEventConnectedPlayersRefreshed);
            Messenger.RemoveListener<MessengerEventConnectedPlayerUpdated>(OnMessengerEventConnectedPlayerUpdated);
        }

        private void OnMessengerEventConnectedPlayerUpdated(MessengerEventConnectedPlayerUpdated arg)
        {
            switch (arg.UpdateType)
            {
                case MessengerEventConnectedPlayerUpdated.UpdateTypes.Added:
                    AddPlayerItem(arg.PlayerData);
                    break;
                case MessengerEventConnectedPlayerUpdated.UpdateTypes.Removed:
                    RemovePlayerItem(arg.PlayerData);
                    break;
                default:
                    // Any other update type throws here, so the count refresh below is skipped for
                    // it.
                    throw new ArgumentOutOfRangeException();
            }
            
            RefreshPlayerCount();
        }


        private void OnMessengerEventConnectedPlayersRefreshed(MessengerEventConnectedPlayersRefreshed arg)
        {
            // Before adding new entries, we will destroy any existing ones
            foreach (Transform child in _playerListContainer.transform)
            {
                // Destroy is deferred to the end of the frame, so the old rows stay in the
                // hierarchy alongside the new ones until then, while the dictionary is cleared
                // immediately.
                Destroy(child.gameObject);
            }
            _playerListItemDictionary.Clear();
            
            foreach (ConnectedPlayerData playerData in SharedNetworkManager.Instance.ConnectedPlayers)
            {
                AddPlayerItem(playerData);
            }
            
            RefreshPlayerCount();
        }

        private void RefreshPlayerCount()
        {
            // For example, four connected players produce "(4)".
            _playerCounts.text = $"({SharedNetworkManager.Instance.ConnectedPlayers.Count})";
        }

        private void AddPlayerItem(ConnectedPlayerData playerData)
        {
            var item = CreatePlayerItemUIControllerItem();
            item.Setup(playerData);
            
            _playerListItemDictionary.Add(playerData.ClientNetworkId, item);
        }
        
        private void RemovePlayerItem(ConnectedPlayerData playerData)
        {
            // Removing an id that was never added logs an error instead of throwing, and the
            // dictionary is left unchanged.
            if(_playerListItemDictionary.TryGetValue(playerData.ClientNetworkId, out var item))
            {
                Destroy(item.gameObject);
                _playerListItemDictionary.Remove(playerData.ClientNetworkId);
            }
            else
            {
                Debug.LogError("Unable to destroy PlayerListItem from PlayerListUIController as its not found in dictionary");
            }
        }

        PlayerListItemUIController CreatePlayerItemUIControllerItem()
        {
            GameObject goInstance = Instantiate(_playerListItemPrefab, _playerListContainer.transform);
            // The prefab must carry PlayerListItemUIController on its root object; otherwise this
            // returns null and AddPlayerItem fails when it calls Setup.
            return goInstance.GetComponent<PlayerListItemUIController>();
        }
    }
}
