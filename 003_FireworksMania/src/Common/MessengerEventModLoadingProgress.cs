/*
 * Immutable mod-loading progress report; ModLoadingProgressUIController shows Message as text and
 * passes Progress to its progressor.
 */
namespace FireworksMania.Common
{
    internal class MessengerEventModLoadingProgress
    {
        public MessengerEventModLoadingProgress(string message, float progress)
        {
            Message = message;
            Progress = progress;
        }

        public string Message { get; }
        public float Progress { get; }
    }
}
