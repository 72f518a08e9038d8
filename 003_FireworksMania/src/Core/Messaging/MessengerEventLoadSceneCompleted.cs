namespace FireworksMania.Core.Messaging
{
    /// <summary>
    /// Sent once a map scene has been loaded and its network session has started.
    /// </summary>
    public class MessengerEventLoadSceneCompleted
    {
        public MessengerEventLoadSceneCompleted(string sceneName)
        {
            SceneName = sceneName;
        }

        public string SceneName { get; }
    }
}
