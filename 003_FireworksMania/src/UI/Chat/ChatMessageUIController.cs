/*
 * Fills one chat row's three text fields: a bracketed time stamp, the sender name in the sender's
 * color, and the message body in either the given color or the color the body text had on Awake.
 */
using System;
using TMPro;
using UnityEngine;

namespace FireworksMania.UI.Chat
{
    public class ChatMessageUIController : MonoBehaviour
    {
        [SerializeField] private TMP_Text _timeText;
        [SerializeField] private TMP_Text _senderText;
        [SerializeField] private TMP_Text _messageText;

        private Color _messageTextDefaultColor;

        private void Awake()
        {
            // Read before any Setup call, so a later Setup without messageColor can put this
            // original color back.
            _messageTextDefaultColor = _messageText.color;
        }

        public void Setup(Color senderColor, DateTime time, string senderName, string message, Color? messageColor = null, bool supportRichText = false)
        {
            _timeText.text = "[" + time.ToLongTimeString() + "]";

            _senderText.color = senderColor;
            _senderText.text = senderName;

            _messageText.text = message;
            // Off unless asked for, so markup tags in the text show as typed.
            _messageText.richText = supportRichText;
            if (messageColor.HasValue)
            {
                _messageText.color = messageColor.Value;
            }
            else
            {
                _messageText.color = _messageTextDefaultColor;
            }
        }
    }
}
