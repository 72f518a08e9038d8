/*
 * Immutable chat system message payload: the text plus an optional Color that stays null unless
 * the caller supplies one.
 */
using UnityEngine;

namespace FireworksMania.Common
{
    internal class MessengerEventWriteSystemMessageToChatWindow
    {
        public MessengerEventWriteSystemMessageToChatWindow(string message, 
            Color? messageColor = null)
        {
            Message = message;
            Color = messageColor;
        }

        public string Message { get; }
        public Color? Color { get;  }
    }
}
