/*
 * Shows the frame-rate-limit slider value as text on this object's TMP label, and shows a
 * localized "Off" word when the value is 0. The label refreshes when the slider moves and when the
 * localized word changes.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace FireworksMania.UI.Settings
{
    public class FrameRateLimitValueLabel : MonoBehaviour
    {
        [SerializeField]
        Slider _slider;

        [SerializeField]
        private LocalizedString _frameRateLimitOffLocalizedString;

        private TMPro.TMP_Text _textLabel;
        /// <summary>
        /// Fallback text used until the localized string reports its value.
        /// </summary>
        private string _frameRateLimitOffString = "Off";
        private void Awake()
        {
            _textLabel = this.GetComponent<TMPro.TMP_Text>();
            _slider.onValueChanged.AddListener(OnSliderValueUpdated);
            _frameRateLimitOffLocalizedString.StringChanged += FrameRateLimitOffLocalizedString_StringChanged;
            // Fills the label at once so it isn't blank before the first slider move.
            OnSliderValueUpdated(_slider.value);
        }

        private void FrameRateLimitOffLocalizedString_StringChanged(string value)
        {
            _frameRateLimitOffString = value;
            OnSliderValueUpdated(_slider.value);
        }

        void OnSliderValueUpdated(float value)
        {
            // Convert.ToInt32 rounds to nearest, with halves going to the even number. So 0.4 and
            // 0.5 both give 0 and show the Off text, and 1.5 gives 2.
            int valueInt = Convert.ToInt32(value);

            if (valueInt == 0) // "Off" position
            {
                _textLabel.text = _frameRateLimitOffString;
            }
            else
            {
                _textLabel.text = valueInt.ToString();
            }
        }
    }
}
