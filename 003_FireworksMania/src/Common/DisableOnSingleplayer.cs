/*
 * Keeps its GameObject active only in multiplayer, as CoreSettings.IsMultiplayer reports it. It
 * rechecks whenever the owner player spawns or a scene finishes loading. The listeners stay
 * registered while the object is inactive and are removed only in OnDestroy, so later events can
 * turn it back on.
 */
using FireworksMania.Core;
using FireworksMania.Core.Messaging;
using UnityEngine;

namespace FireworksMania.Common
{
    public class DisableOnSingleplayer : MonoBehaviour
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
            gameObject.SetActive(CoreSettings.IsMultiplayer);
        }
    }
}
