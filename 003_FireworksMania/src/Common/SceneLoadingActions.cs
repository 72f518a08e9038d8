/*
 * Broadcasts a MessengerEventLoadScene for each map and menu. Every method except the last builds
 * the scene name from the name of a SceneIndexes member, so those member names must match the
 * scene names. RestartCurrentMap sends the current scene's name with the reload flag set.
 */
using FireworksMania.Core;
using FireworksMania.Core.Messaging;
using UnityEngine;
using UnityEngine.Playables;

namespace FireworksMania.Common
{
    /// <summary>
    /// Only the member names are used here: SceneIndexes.Town.ToString() gives "Town".
    /// </summary>
    public enum SceneIndexes { Splash, UnableToConnect, Loading, MainMenu, Town, Ranch, Flat, City };

    [System.Obsolete("I guess this should be obsolete soon as we now load maps via definitions and messages")]
    public class SceneLoadingActions : MonoBehaviour
    {
        public void RestartCurrentMap() {
            Messenger.Broadcast(new MessengerEventLoadScene(SceneLoadingManager.Instance.GetCurrentSceneName(), true));
        }
        public void LoadTownMap() {
            Messenger.Broadcast(new MessengerEventLoadScene(SceneIndexes.Town.ToString()));
        }
        public void LoadRanchMap() {
            Messenger.Broadcast(new MessengerEventLoadScene(SceneIndexes.Ranch.ToString()));
        }

        public void LoadFlatMap() {
            Messenger.Broadcast(new MessengerEventLoadScene(SceneIndexes.Flat.ToString()));
        }

        public void LoadCityMap()
        {
            Messenger.Broadcast(new MessengerEventLoadScene(SceneIndexes.City.ToString()));
        }

        public void LoadLabMap() {
            // "Lab" has no SceneIndexes member, so it is passed as a literal.
            Messenger.Broadcast(new MessengerEventLoadScene("Lab"));
        }
        public void LoadMainMenu() {
            Messenger.Broadcast(new MessengerEventLoadScene(SceneIndexes.MainMenu.ToString()));
        }

        /// <summary>
        /// Calls SceneLoadingManager directly and sends no message, so any listener for
        /// MessengerEventLoadScene never sees this load.
        /// </summary>
        public void LoadUnableToConnectScene() {
            SceneLoadingManager.Instance.LoadSingleScene(SceneIndexes.UnableToConnect.ToString(), false);
        }
    }
}
