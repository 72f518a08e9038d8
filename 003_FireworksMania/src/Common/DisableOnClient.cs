/*
 * Keeps its GameObject active only on the server or host and deactivates it on clients. The check
 * runs when the owner player spawns and when a scene finishes loading. The listeners are removed
 * only on destroy, so a deactivated object is still re-evaluated at later events.
 */
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Common
{
    public class DisableOnClient : MonoBehaviour
    {
        private void Awake()
        {
            Messenger.AddListener<MessengerEventOwnerPlayerSpawned>(OnOwnerPlayerSpawned);
            Messenger.AddListener<MessengerEventLoadSceneCompleted>(OnLoadSceneCompleted);
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventOwnerPlayerSpawned>(OnOwnerPlayerSpawned);
            Messenger.RemoveListener<MessengerEventLoadSceneCompleted>(OnLoadSceneCompleted);
        }

        private void OnOwnerPlayerSpawned(MessengerEventOwnerPlayerSpawned arg)
        {
            RunLogic();
        }

        private void OnLoadSceneCompleted(MessengerEventLoadSceneCompleted arg)
        {
            RunLogic();
        }

        void RunLogic()
        {
            // With no NetworkManager present, the object's active state is left as it is.
            if (NetworkManager.Singleton.OrNull() != null)
            {
                gameObject.SetActive(NetworkManager.Singleton.IsServer);
            }
        }
    }
}
