/*
 * Menu actions: ExitGame leaves the session as a client, awaits host shutdown if a host manager
 * exists, and then loads the main menu; RespawnPlayer sends a respawn console command through the
 * messenger.
 */
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using UnityEngine;

namespace FireworksMania.UI.Play
{
    public class GameMenuUIController : MonoBehaviour
    {
        public async void ExitGame()
        {
            // Exclude Dedicated servers
            if (ClientNetworkManager.Instance.OrNull() != null)
            {
                ClientNetworkManager.Instance.LeaveHost();
            }

            if (HostNetworkManager.Instance.OrNull() != null)
            {
                await HostNetworkManager.Instance.ShutdownHost();
            }

            SceneLoadingManager.Instance.LoadMainMenu(true);
        }

        public void RespawnPlayer()
        {
            Messenger.Broadcast(new MessengerEventExecuteConsoleCommand("fm-player-respawn"));
        }
    }
}
