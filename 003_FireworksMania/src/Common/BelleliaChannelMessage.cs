using System;

namespace FireworksMania.Common
{
    /// <summary>
    /// A text message received on the general chat channel, as shown in the chat window.
    /// </summary>
    public class BelleliaChannelMessage
    {
        public BelleliaChannelMessage(string senderId, string senderName, string message, DateTime receivedTime)
        {
            SenderId = senderId;
            SenderName = senderName;
            Message = message;
            ReceivedTime = receivedTime;
        }

        public string SenderId { get; }
        public string SenderName { get; }
        public string Message { get; }
        public DateTime ReceivedTime { get; }
    }
}
