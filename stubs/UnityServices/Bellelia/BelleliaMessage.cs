// Stand-in for Unity.Services.Bellelia.BelleliaMessage: a text message received on a chat channel.
using System;

namespace Unity.Services.Bellelia
{
    public class BelleliaMessage
    {
        internal BelleliaMessage(string channelName, string senderPlayerId, string senderDisplayName, string messageText, DateTime receivedTime)
        {
            ChannelName = channelName;
            SenderPlayerId = senderPlayerId;
            SenderDisplayName = senderDisplayName;
            MessageText = messageText;
            ReceivedTime = receivedTime;
        }

        public string ChannelName { get; }

        public string SenderPlayerId { get; }

        public string SenderDisplayName { get; }

        public string MessageText { get; }

        public DateTime ReceivedTime { get; }
    }
}
