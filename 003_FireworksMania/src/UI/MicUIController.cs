/*
 * Shows the microphone icon only while the voice manager reports the mic as unmuted, and updates
 * it on each mute change.
 */
using FireworksMania.Common;
using FireworksMania.Core.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace FireworksMania.UI
{
    public class MicUIController : MonoBehaviour
    {
        [SerializeField]
        private Image _micImage;

        private void Start()
        {
            Preconditions.CheckNotNull(_micImage, this);

            BelleliaVoiceManager.Instance.OnIsMicMutedChanged += OnIsMicMutedChanged;
            // Called once directly so the icon matches the mute state before any change event
            // arrives.
            OnIsMicMutedChanged();
        }

        private void OnIsMicMutedChanged()
        {
            // Skips the update when the image or the voice manager is missing.
            if (_micImage.OrNull() != null && BelleliaVoiceManager.Instance.OrNull() != null)
                _micImage.gameObject.SetActive(!BelleliaVoiceManager.Instance.IsMicMuted);
        }

        private void OnDestroy()
        {
            if (BelleliaVoiceManager.Instance.OrNull() != null)
            {
                BelleliaVoiceManager.Instance.OnIsMicMutedChanged -= OnIsMicMutedChanged;
            }
        }
    }
}
