/*
 * Shows the current session's join code, masked by default, and lets the player reveal or copy it.
 * On enable it reads the code from SharedNetworkManager and shows the content only in multiplayer.
 * Copying places the code on the system clipboard and shows a notification at most once every two
 * seconds.
 */
using TMPro;
using UnityEngine;
using FireworksMania.Common;
using FireworksMania.Core;
using FireworksMania.Core.Utilities;

namespace FireworksMania.UI.Join
{
    public class JoinCodeUIController : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _joinCodeText = default;
        [SerializeField]
        private GameObject _content = default;

        /// <summary>
        /// Captured on enable. ViewJoinCode shows this copy, while CopyJoinCodeToClipboard reads
        /// the manager's current code directly.
        /// </summary>
        private string _joinCode = default;
        private float _lastCopyNotificationTimeInSec = default;
        private const float _minCopyNotificationTimeInSec = 2;

        private void Awake()
        {
            Preconditions.CheckNotNull(_joinCodeText, this);
            Preconditions.CheckNotNull(_content, this);
        }

        private void OnEnable()
        {
            // Present join code only if playing multiplayer
            if(SharedNetworkManager.Instance.OrNull() != null && CoreSettings.IsMultiplayer)
            {
                _joinCode = SharedNetworkManager.Instance.JoinCode;
                _content.SetActive(true);
                // Each enable starts masked, so a code revealed earlier is hidden again when the
                // panel reopens.
                HideJoinCode();
                return;
            }

            _content.SetActive(false);
        }

        public void CopyJoinCodeToClipboard()
        {
            GUIUtility.systemCopyBuffer = SharedNetworkManager.Instance.JoinCode;
            // The clipboard is updated on every call, but notifications are throttled. With copies
            // at 10.0 s, 11.0 s and 12.5 s, a notification appears only at 10.0 and 12.5, since
            // 11.0 − 10.0 is under 2.
            if (Time.time - _lastCopyNotificationTimeInSec >= _minCopyNotificationTimeInSec)
            {
                UINotificationManager.Instance.ShowNotification("Joincode Copied", "You now have the joincode in your clipboard!");
                _lastCopyNotificationTimeInSec = Time.time;
            }
        }

        public void ViewJoinCode()
        {
            _joinCodeText.text = "Joincode: " + _joinCode;
        }

        public void HideJoinCode()
        {
            _joinCodeText.text = "Joincode: ••••••";
        }
    }
}
