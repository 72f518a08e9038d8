namespace FireworksMania.Core.Messaging
{
    /// <summary>
    /// Sent when the UI takes over (true, e.g. a modal popup opened) or hands back to play.
    /// </summary>
    public class MessengerEventChangeUIMode
    {
        public MessengerEventChangeUIMode(bool isUIModeEnabled)
        {
            IsUIModeEnabled = isUIModeEnabled;
        }

        public bool IsUIModeEnabled { get; }
    }
}
