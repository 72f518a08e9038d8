/*
 * Builds the friends list in two containers, one for online friends and one for offline friends.
 * When the owner player spawns, Populate wipes both containers and the SteamId lookup. It then
 * creates one row per Steam friend, sorted by name, sets each row up and parents it by state.
 * After that, Steam persona changes for friends already in the lookup re-run Setup on the existing
 * row and move it if its state changed. Friends missing from the lookup are ignored. The spawn
 * listener is added in Awake and the Steam handler in Start, and OnDestroy removes both.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using FireworksMania.Core.Utilities;
using FireworksMania.Core.Messaging;
using Steamworks;
using FireworksMania.Common;
using FireworksMania.Core;

namespace FireworksMania.UI.Inventory
{
    public class FriendsListUIController : MonoBehaviour
    {
        [SerializeField] private GameObject _friendListItemPrefab;
        [SerializeField] private GameObject _onlineContainer;
        [SerializeField] private GameObject _offlineContainer;

        /// <summary>
        /// Maps each shown friend's SteamId to its row, so persona updates reuse the row instead of
        /// creating one. It is rebuilt on every Populate.
        /// </summary>
        private Dictionary<SteamId, FriendListItemUIController> _friendsItemDictionary = 
            new Dictionary<SteamId, FriendListItemUIController>();

        private void Awake()
        {
            Messenger.AddListener<MessengerEventOwnerPlayerSpawned>(OnOwnerPlayerSpawned);
        }

        private void Start()
        {
            _friendListItemPrefab.CheckNotNull(this);
            _onlineContainer.CheckNotNull(this);
            _offlineContainer.CheckNotNull(this);

            SteamFriends.OnPersonaStateChange += SteamFriends_OnPersonaStateChange;
        }

        private void OnDestroy()
        {
            SteamFriends.OnPersonaStateChange -= SteamFriends_OnPersonaStateChange;
            Messenger.RemoveListener<MessengerEventOwnerPlayerSpawned>(OnOwnerPlayerSpawned);
        }

        private void SteamFriends_OnPersonaStateChange(Friend friend)
        {
            // Persona changes that arrive before the first Populate, or for unknown ids, find
            // nothing here and change nothing.
            if (_friendsItemDictionary.TryGetValue(friend.Id, out var item))
            {
                item.Setup(friend);
                PutFriendListItemInRightContainer(item);
            }
        }

        private void OnOwnerPlayerSpawned(MessengerEventOwnerPlayerSpawned arg)
        {
            Populate();
        }

        private void Populate()
        {
            // The list is built only when Steam is running, a SharedNetworkManager exists and the
            // game is multiplayer. Otherwise the existing rows are left as they are.
            if (SteamClient.IsValid && SharedNetworkManager.Instance.OrNull() != null && CoreSettings.IsMultiplayer)
            {
                IEnumerable<Friend> friends = SteamFriends.GetFriends();
                foreach (Transform child in _onlineContainer.transform)
                {
                    // Unity's Destroy is deferred to the end of the frame, so old rows are still
                    // children while new ones are added. Clearing the dictionary below makes sure
                    // it refers only to the new rows.
                    GameObject.Destroy(child.gameObject);
                }

                foreach (Transform child in _offlineContainer.transform)
                {
                    GameObject.Destroy(child.gameObject);
                }

                _friendsItemDictionary.Clear();

                foreach (Friend friend in friends.OrderBy(x => x.Name))
                {
                    // Each row is created under the offline container first.
                    // PutFriendListItemInRightContainer then reparents it by the friend's state.
                    var item = Instantiate(_friendListItemPrefab, _offlineContainer.transform)
                        .GetComponent<FriendListItemUIController>();
                    item.Setup(friend);
                    PutFriendListItemInRightContainer(item);
                    // Add throws if the same SteamId appears twice in the friends sequence.
                    _friendsItemDictionary.Add(friend.Id, item);
                }
            }
        }

        private void PutFriendListItemInRightContainer(FriendListItemUIController friendItem)
        {
            // Only Offline goes to the offline container. Every other state, such as Away or
            // Snooze, counts as online here.
            if (friendItem.Friend.State == FriendState.Offline)
            {
                friendItem.transform.SetParent(_offlineContainer.transform);
            }
            else
            {
                friendItem.transform.SetParent(_onlineContainer.transform);
            }
        }
    }
}
