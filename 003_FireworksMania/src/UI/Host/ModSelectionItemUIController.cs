/*
 * Represents one selectable mod row. Setup stores the ModProfile, shows its name on the label and
 * fills the tooltip's text slots. GetModLogo fetches the thumbnail into the tooltip once per
 * setup. Value changes on the Doozy toggle are re-raised as OnIsCheckedChanged for the owning
 * list.
 */
using System;
using UnityEngine;
using Doozy.Runtime.UIManager.Components;
using TMPro;
using FireworksMania.Core.Utilities;
using ModIO;
using Doozy.Runtime.UIManager.Triggers;

namespace FireworksMania.UI.Host
{
    public class ModSelectionItemUIController : MonoBehaviour
    {
        [SerializeField]
        private UIToggle _toggle;

        [SerializeField]
        private TextMeshProUGUI _label;

        [SerializeField]
        private UITooltipTrigger _tooltipTrigger;

        /// <summary>
        /// Set only when a logo download succeeds and cleared by Setup. A row reused for another
        /// mod therefore fetches again, and a failed download is retried on the next call.
        /// </summary>
        private bool _hasGottenModLogo;

        public event Action<bool> OnIsCheckedChanged;

        private void Awake()
        {
            Preconditions.CheckNotNull(_toggle, this);
            Preconditions.CheckNotNull(_label, this);
            Preconditions.CheckNotNull(_tooltipTrigger, this);

            // Subscribed here and removed in OnDestroy, so the forwarding lasts as long as the
            // component.
            _toggle.onToggleValueChangedCallback += OnToggleValueChangedCallback;
        }

        private void OnDestroy()
        {
            _toggle.onToggleValueChangedCallback -= OnToggleValueChangedCallback;
        }

        private void OnToggleValueChangedCallback(Doozy.Runtime.UIManager.Events.ToggleValueChangedEvent args)
        {
            OnIsCheckedChanged?.Invoke(args.newValue);
        }

        public void SetIsCheckedNoTriggerEvents(bool isChecked)
        {
            _toggle.SetIsOn(isChecked, false, false);
        }

        public void Setup(ModProfile modProfile)
        {
            ModProfile = modProfile;
            ModId = modProfile.id;
            Label = modProfile.name;

            _hasGottenModLogo = false;

            // Tooltip slots are addressed by ModSelectionTooltipTriggerIndex values, so the Texts
            // and Sprites lists must be long enough for every index used.
            _tooltipTrigger.Texts[(int) ModSelectionTooltipTriggerIndex.ModName] = modProfile.name;
            _tooltipTrigger.Texts[(int) ModSelectionTooltipTriggerIndex.ModOwner] = modProfile.submittedBy.username;
            // dateAdded is read as Unix seconds; the UTC date is formatted with the current
            // culture's short date pattern.
            _tooltipTrigger.Texts[(int) ModSelectionTooltipTriggerIndex.DateCreated] =
                DateTimeOffset.FromUnixTimeSeconds(modProfile.currentBuild.dateAdded).DateTime.ToShortDateString();
            // Bytes are divided by 1000, so 2,500,000 bytes shows as 2500 kB.
            _tooltipTrigger.Texts[(int) ModSelectionTooltipTriggerIndex.FileSize] = $"{modProfile.currentBuild.fileSize / 1000} kB";
        }

        public void GetModLogo()
        {
            if (_hasGottenModLogo)
            {
                return;
            }

            ModManager.GetModLogo(ModProfile, LogoSize.Thumbnail_640x360,
                texture =>
                {
                    // The sprite covers the whole texture with a centred pivot.
                    _tooltipTrigger.Sprites[(int) ModSelectionTooltipTriggerIndex.Thumbnail] = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    _hasGottenModLogo = true;
                },
                error =>
                {
                    Debug.LogError($"Unable to get Mod Logo for mod '{ModProfile.name}' for Tooltip: {error.errorMessage}");
                });
        }

        public ModProfile ModProfile { get; private set; }
        public int ModId { get; private set; }

        public bool IsChecked
        {
            get => _toggle.isOn;
            set => _toggle.isOn = value;
        }

        public string Label
        {
            get => _label.text;
            private set => _label.text = value;
        }
    }
}
