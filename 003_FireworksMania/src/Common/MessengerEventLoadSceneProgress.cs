/*
 * Immutable scene-loading progress report: a status message plus a float progress value, both set
 * at construction.
 */
namespace FireworksMania.Common
{
    internal class MessengerEventLoadSceneProgress
    {
        public MessengerEventLoadSceneProgress(string message, float progress)
        {
            Message = message;
            Progress = progress;
        }

        public string Message { get; }
        public float Progress { get; }
    }
}
