/*
 * Fills and tints one pooled HUD tag for a firing-system receiver. Setup writes the module and cue
 * numbers and looks up the cue's scheduled time from FiringSystemManager. It then colours the
 * border, pointer and module text with the module's colour from the config asset. ResetBackToPool
 * blanks the texts and hides the tag through the CanvasGroup alpha, and SetAlpha and RectTransform
 * let the owner fade and position it.
 */
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Utilities;
using FireworksMania.FiringSystem;
using FireworksMania.ScriptableObjects;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FireworksMania.UI.FiringSystem
{
    public class FiringSystemHUDReceiverInfoUIController : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField]
        private RectTransform _rectTransform;

        [SerializeField]
        private CanvasGroup _canvasGroup;

        [SerializeField]
        private TextMeshProUGUI _moduleText;

        [SerializeField]
        private TextMeshProUGUI _cueText;

        [SerializeField]
        private TextMeshProUGUI _timeText;

        [SerializeField]
        private Image _borderImage;

        [SerializeField]
        private Image _pointerLineImage;

        [SerializeField]
        private Image _pointerEndImage;

        [Header("Config")]
        [SerializeField]
        private FiringSystemModuleConfig _firingSystemModuleConfig;

        /// <summary>
        /// All serialized references are checked once at startup, so the other methods use them
        /// without null checks.
        /// </summary>
        private void Awake()
        {
            Preconditions.CheckNotNull(_cueText, this);
            Preconditions.CheckNotNull(_moduleText, this);
            Preconditions.CheckNotNull(_timeText, this);
            Preconditions.CheckNotNull(_borderImage, this);
            Preconditions.CheckNotNull(_pointerLineImage, this);
            Preconditions.CheckNotNull(_pointerEndImage, this);
            Preconditions.CheckNotNull(_rectTransform, this);
            Preconditions.CheckNotNull(_canvasGroup, this);
            Preconditions.CheckNotNull(_firingSystemModuleConfig, this);
        }

        /// <summary>
        /// Indices print with two digits, so module 3 shows as "M: 03". When the receiver data has
        /// no value, the time text is not touched and keeps what it held, which is empty after
        /// ResetBackToPool.
        /// </summary>
        public void Setup(IFiringSystemReceiver firingSystemReceiver)
        {
            _moduleText.text = "M: " + firingSystemReceiver.FiringSystemReceiverData.ModuleIndex.ToString("00");
            _cueText.text = "C: " + firingSystemReceiver.FiringSystemReceiverData.CueIndex.ToString("00");

            if (firingSystemReceiver.FiringSystemReceiverData.HasValue)
            {
                FiringSystemSequenceItem sequenceItem = FiringSystemManager.Instance.GetSequenceItem(firingSystemReceiver.FiringSystemReceiverData.ModuleIndex, firingSystemReceiver.FiringSystemReceiverData.CueIndex);
                if (sequenceItem != null)
                {
                    // The mm:ss.ff format drops hours, so 75.5 seconds shows as 01:15.50 and 3700
                    // seconds shows as 01:40.00.
                    _timeText.text = TimeSpan.FromSeconds(sequenceItem.Time).ToString(@"mm\:ss\.ff");
                }
                else
                {
                    _timeText.text = "--:--.--";
                }
            }

            // The colour is fetched once for the border and copied to the pointer parts and the
            // module text, so all four match.
            _borderImage.color = _firingSystemModuleConfig.GetModuleBackgroundColor(firingSystemReceiver.FiringSystemReceiverData.ModuleIndex);
            _pointerLineImage.color = _borderImage.color;
            _pointerEndImage.color = _borderImage.color;
            _moduleText.color = _borderImage.color;
        }

        public void ResetBackToPool()
        {
            _moduleText.text = string.Empty;
            _cueText.text = string.Empty;
            _timeText.text = string.Empty;
            // Alpha 0 hides the tag but leaves its GameObject active.
            SetAlpha(0f);
        }

        public void SetAlpha(float alpha)
        {
            _canvasGroup.alpha = alpha;
        }

        public RectTransform RectTransform => _rectTransform;
    }
}
