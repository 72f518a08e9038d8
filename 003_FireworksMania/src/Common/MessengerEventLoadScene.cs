/*
 * Immutable load request holding a scene name and whether the load reloads the current scene.
 */
namespace FireworksMania.Common
{
    class MessengerEventLoadScene
    {
        /// <summary>
        /// isSceneReload defaults to false, so a call that passes only a name asks for a fresh
        /// load.
        /// </summary>
        public MessengerEventLoadScene(string sceneName, bool isSceneReload = false) {
            SceneName = sceneName;
            IsSceneReload = isSceneReload;
        }

        public string SceneName { get; }
        public bool IsSceneReload { get; }
    }
}
