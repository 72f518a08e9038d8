/*
 * One row of the firing sequence list: it shows an item's module and cue numbers, its time and a
 * module color, and forwards button presses to the item or to the firing-system manager. The row
 * redraws only when the bound item raises OnUpdated, so edits made through these buttons appear
 * once the item reports them.
 */
using System;
using FireworksMania.FiringSystem;
using FireworksMania.Core.Utilities;
using FireworksMania.ScriptableObjects;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace FireworksMania.UI.FiringSystem
{
    public class FiringSystemSequenceItemUIController : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField] private Image _moduleColorImage;

        [SerializeField] private FiringSystemModuleConfig _firingSystemModuleConfig;

        [Header("UI Data")]
        [SerializeField] private TMP_Text _moduleIndexText;
        [SerializeField] private TMP_Text _cueIndexText;
        [SerializeField] private TMP_Text _sequenceTimeText;

        private FiringSystemSequenceItem _firingSystemSequenceItem;

        public FiringSystemSequenceItem SequenceItem => _firingSystemSequenceItem;

        private void Start()
        {
            // Runs in Start, after a Setup called right after instantiation has already drawn the
            // row once.
            Preconditions.CheckNotNull(_moduleIndexText, this);
            Preconditions.CheckNotNull(_cueIndexText, this);
            Preconditions.CheckNotNull(_sequenceTimeText, this);
            Preconditions.CheckNotNull(_moduleColorImage, this);
            Preconditions.CheckNotNull(_firingSystemModuleConfig, this);
        }

        /// <summary>
        /// Can be called again on the same row: the old item's handler is removed before the new
        /// one is added, so a row never listens to two items or twice to one. The argument must not
        /// be null, since subscribing dereferences it.
        /// </summary>
        public void Setup(FiringSystemSequenceItem firingSystemSequenceItem)
        {
            if (_firingSystemSequenceItem != null)
            {
                _firingSystemSequenceItem.OnUpdated -= RefreshUI;
            }
            _firingSystemSequenceItem = firingSystemSequenceItem;
            _firingSystemSequenceItem.OnUpdated += RefreshUI;
            RefreshUI();
        }

        public void IncreaseCueIndex()
        {
            _firingSystemSequenceItem.IncreaseCueIndex();
        }

        public void DecreaseCueIndex()
        {
            _firingSystemSequenceItem.DecreaseCueIndex();
        }

        public void IncreaseModuleIndex()
        {
            _firingSystemSequenceItem.IncreaseModuleIndex();
        }

        public void DecreaseModuleIndex()
        {
            _firingSystemSequenceItem.DecreaseModuleIndex();
        }

        public void IncreaseSequenceTime(float time)
        {
            _firingSystemSequenceItem.IncreaseSequenceTime(time);
        }

        public void DecreaseSequenceTime(float time)
        {
            _firingSystemSequenceItem.DecreaseSequenceTime(time);
        }

        public void DeleteSequenceItem()
        {
            // Removal is left to the manager; this method does not destroy the row itself.
            FiringSystemManager.Instance.RemoveSequenceItem(_firingSystemSequenceItem);
        }

        private void RefreshUI()
        {
            // "00" pads to two digits, so module 3 shows as "MODULE 03"; 100 or more prints every
            // digit.
            _moduleIndexText.text = "MODULE " + _firingSystemSequenceItem.ModuleIndex.ToString("00");
            _cueIndexText.text = "CUE " + _firingSystemSequenceItem.CueIndex.ToString("00");

            TimeSpan time = TimeSpan.FromSeconds(_firingSystemSequenceItem.Time);
            // Example: 75.5 seconds shows as "01:15.50"; hours are not shown, so 3661 seconds
            // shows as "01:01.00".
            _sequenceTimeText.text = time.ToString(@"mm\:ss\.ff");

            _moduleColorImage.color = _firingSystemModuleConfig.GetModuleBackgroundColor(_firingSystemSequenceItem.ModuleIndex);
        }
    }
}
