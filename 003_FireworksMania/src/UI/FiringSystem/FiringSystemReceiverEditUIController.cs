/*
 * Drives the edit panel for one firing-system receiver, where the player steps its module and cue
 * numbers, clears them, or gives its cue a random time. Setup binds the panel to a receiver and
 * subscribes RefreshUI to the receiver's data-updated event, so edits written back to the receiver
 * redraw through that event. SetRandomTime changes the sequence in FiringSystemManager instead and
 * redraws directly. The canvas starts inactive and is registered, shown and unregistered through
 * the ICustomUIManager resolved in Awake. Setup must run before any edit method, since each of
 * them reads _currentFiringSystemReceiver.
 */
using Doozy.Runtime.UIManager.Input;
using FireworksMania.Common;
using FireworksMania.Core;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Common;
using FireworksMania.Core.Utilities;
using FireworksMania.FiringSystem;
using FireworksMania.ScriptableObjects;
using System;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FireworksMania.UI.FiringSystem
{
    public class FiringSystemReceiverEditUIController : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField]
        private Canvas _firingSystemReceiverEditCanvas;

        [SerializeField]
        private TextMeshProUGUI _cueIndexText;

        [SerializeField]
        private TextMeshProUGUI _moduleIndexText;

        [SerializeField]
        private TextMeshProUGUI _timeText;

        [SerializeField]
        private Image _backgroundBorder;

        [Header("Config")]
        [SerializeField]
        private FiringSystemModuleConfig _moduleConfig;

        /// <summary>
        /// The receiver being edited; it is null until the first Setup call.
        /// </summary>
        private IFiringSystemReceiver _currentFiringSystemReceiver;

        private ICustomUIManager _playerUiManager;

        private void Awake()
        {
            _playerUiManager = DependencyResolver.Instance.Get<ICustomUIManager>();
            Preconditions.CheckNotNull(_playerUiManager, "Unable to find ICustomUIManager", this);
            Preconditions.CheckNotNull(_firingSystemReceiverEditCanvas, "Firing System Receiver Edit Canvas cannot be null", this);
            Preconditions.CheckNotNull(_cueIndexText, "Cue Index Text cannot be null", this);
            Preconditions.CheckNotNull(_moduleIndexText, "Module Index Text cannot be null", this);
            Preconditions.CheckNotNull(_timeText, "Time Text cannot be null", this);
            Preconditions.CheckNotNull(_moduleConfig, "Firing System Module Config cannot be null", this);
            Preconditions.CheckNotNull(_backgroundBorder, "Background Border Image cannot be null", this);
            _firingSystemReceiverEditCanvas.gameObject.SetActive(false);
        }

        public void RegisterCustomCanvas()
        {
            _playerUiManager.RegisterCanvas(_firingSystemReceiverEditCanvas, _firingSystemReceiverEditCanvas.transform.parent);
        }

        public void UnregisterCanvas()
        {
            _playerUiManager.UnregisterCanvas(_firingSystemReceiverEditCanvas);
        }

        public void Setup(IFiringSystemReceiver receiver)
        {
            // Only a different previous receiver is unsubscribed, so a panel reused for another
            // receiver stops reacting to the old one's updates.
            if(_currentFiringSystemReceiver != null
                && _currentFiringSystemReceiver != receiver)
            {
                _currentFiringSystemReceiver.OnFiringSystemReceiverDataUpdated -= RefreshUI;
            }

            _currentFiringSystemReceiver = receiver;
            _currentFiringSystemReceiver.OnFiringSystemReceiverDataUpdated += RefreshUI;

            // Redraws at once instead of waiting for the receiver's next update.
            RefreshUI();
        }

        public void Show()
        {
            _playerUiManager.ShowCanvas(_firingSystemReceiverEditCanvas);
        }

        public void Hide()
        {
            // Goes through the Doozy back-button event instead of the UI manager, so hiding takes
            // the same path as a back press.
            BackButton.Fire();
        }

        public void ResetValues()
        {
            // The panel redraws only if the receiver's setter raises its data-updated event.
            _currentFiringSystemReceiver.FiringSystemReceiverData = default(FiringSystemReceiverData);
        }

        public void IncreaseCueIndex()
        {
            var data = _currentFiringSystemReceiver.FiringSystemReceiverData;
            // The data copy is changed and then assigned back whole. ClampByte keeps the cue in
            // 1..MAX_CUE_INDEX, so stepping up from an unset 0 gives 1, and stepping up at the
            // maximum stays there.
            data.CueIndex = ClampByte(data.CueIndex + 1, 1, SettingsManager.MAX_CUE_INDEX);

            // Setting a cue also forces an unset module to 1, so the pair does not stay half
            // unset.
            if (data.ModuleIndex <= 0)
            {
                data.ModuleIndex = 1;
            }

            _currentFiringSystemReceiver.FiringSystemReceiverData = data;
        }

        public void DecreaseCueIndex()
        {
            var data = _currentFiringSystemReceiver.FiringSystemReceiverData;
            // Stepping down from 1, or from an unset 0, clamps to 1. Unlike the increase, this
            // leaves an unset module at 0.
            data.CueIndex = ClampByte(data.CueIndex - 1, 1, SettingsManager.MAX_CUE_INDEX);
            _currentFiringSystemReceiver.FiringSystemReceiverData = data;
        }

        public void IncreaseModuleIndex()
        {
            var data = _currentFiringSystemReceiver.FiringSystemReceiverData;
            data.ModuleIndex = ClampByte(data.ModuleIndex + 1, 1, SettingsManager.MAX_MODULE_INDEX);

            if (data.CueIndex <= 0)
            {
                data.CueIndex = 1;
            }

            _currentFiringSystemReceiver.FiringSystemReceiverData = data;
        }

        public void DecreaseModuleIndex()
        {
            var data = _currentFiringSystemReceiver.FiringSystemReceiverData;
            data.ModuleIndex = ClampByte(data.ModuleIndex - 1, 1, SettingsManager.MAX_MODULE_INDEX);
            _currentFiringSystemReceiver.FiringSystemReceiverData = data;
        }

        public void SetRandomTime()
        {
            // Picks a time between 1 and 30 seconds for the current module and cue. The receiver
            // data does not change, so no update event follows, and RefreshUI is called directly.
            FiringSystemManager.Instance.SetSequenceItem(
                _currentFiringSystemReceiver.FiringSystemReceiverData.ModuleIndex,
                _currentFiringSystemReceiver.FiringSystemReceiverData.CueIndex,
                UnityEngine.Random.Range(1.0f, 30.0f));

            RefreshUI();
        }

        private void RefreshUI()
        {
            FiringSystemReceiverData data = _currentFiringSystemReceiver.FiringSystemReceiverData;

            // Without a value, only the three texts show dashes; the border keeps its previous
            // colour.
            if (!data.HasValue)
            {
                _cueIndexText.text = "CUE: --";
                _moduleIndexText.text = "MODULE: --";
                _timeText.text = "--:--.--";
                return;
            }

            _cueIndexText.text = "CUE: " + data.CueIndex.ToString("00");
            _moduleIndexText.text = "MODULE: " + data.ModuleIndex.ToString("00");

            _backgroundBorder.color = _moduleConfig.GetModuleBackgroundColor(data.ModuleIndex);

            if (data.HasValue)
            {
                FiringSystemSequenceItem sequenceItem = FiringSystemManager.Instance.GetSequenceItem(data.ModuleIndex, data.CueIndex);
                if (sequenceItem != null)
                {
                    _timeText.text = TimeSpan.FromSeconds(sequenceItem.Time).ToString(@"mm\:ss\.ff");
                }
                else
                {
                    _timeText.text = "--:--.--";
                }
            }
        }

        /// <summary>
        /// Clamps as an int before the cast, so results never wrap, and the upper bound is capped
        /// at 255. For example, ClampByte(300, 1, 999) returns 255 and ClampByte(-1, 1, 32) returns
        /// 1.
        /// </summary>
        private static byte ClampByte(int value, int min, int max)
        {
            return (byte)Mathf.Clamp(value, min, Math.Min(max, 255));
        }
    }
}
