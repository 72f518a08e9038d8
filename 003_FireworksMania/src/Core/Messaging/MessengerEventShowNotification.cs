namespace FireworksMania.Core.Messaging
{
    /// <summary>
    /// Shows a notification with a title and a message.
    /// </summary>
    public class MessengerEventShowNotification
    {
        public MessengerEventShowNotification(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; }
        public string Message { get; }
    }
}
