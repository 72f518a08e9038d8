/*
 * Edits display settings in a staged way. The resolution and fullscreen dropdowns, the vsync
 * toggle and the fps limit slider only change local control state and enable the apply button.
 * ApplyDisplayChanges then writes all four values to SettingsManager together, asks it to apply
 * them, and disables the button again. Start builds the dropdown options and attaches the
 * listeners; OnEnable reloads every control from current settings each time the panel is enabled,
 * which discards edits that were not applied.
 */
using Doozy.Runtime.UIManager.Components;
using TMPro;
using FireworksMania.Core.Utilities;
using FireworksMania.Common;
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FireworksMania.UI.Settings
{
    /// <summary>
    /// UI Controller responsible for Display (Fullscreen, Resolution) and Performance ( vsync, fps)
    /// </summary>
    public class SettingsDisplayUIController : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown _resolutionDropDown;
        [SerializeField] private TMP_Dropdown _fullscreenModeDropDown;
        [SerializeField] private UIButton _applyButton;
        [SerializeField] private UISlider _fpsLimitSlider;
        [SerializeField] private UIToggle _vsyncToggle;

        /// <summary>
        /// Fetched once in Start. The dropdown options are built in this order, so a dropdown index
        /// is also an index into this array.
        /// </summary>
        private Resolution[] _supportedResolutions;

        void Start()
        {
            Preconditions.CheckNotNull(_resolutionDropDown, this);
            Preconditions.CheckNotNull(_fullscreenModeDropDown, this);
            Preconditions.CheckNotNull(_vsyncToggle, this);
            Preconditions.CheckNotNull(_fpsLimitSlider, this);
            Preconditions.CheckNotNull(_applyButton, this);

            _supportedResolutions = SettingsManager.Instance.GetSupportedResolutions();

            SetupResolutionDropDown();
            SetupFullscreenModeDropdown();
            SetupVSyncToggle();
            SetupFpsLimitSlider();
        }

        private void OnEnable()
        {
            RefreshResolutionDropdown();
            RefreshFullscreenModeDropdown();
            RefreshVSyncToggle();
            RefreshFrameLimitSlider();

            // This runs after the refreshes because assigning control values can raise their
            // change events, which would otherwise leave the apply button enabled.
            MarkAsClean();
        }

        private void SetupFpsLimitSlider()
        {
            _fpsLimitSlider.OnValueChanged.AddListener((limit) =>
            {
                MarkAsDirty();
            });

            RefreshFrameLimitSlider();
        }

        private void SetupFullscreenModeDropdown()
        {
            _fullscreenModeDropDown.ClearOptions();

            var options = new List<TMP_Dropdown.OptionData>();
            // Option order must match GetSelectedFullscreenMode and GetCurrentFullscreenModeIndex:
            // 0 is exclusive fullscreen, 1 is borderless window and 2 is windowed.
            options.Add(new("Fullscreen"));
            options.Add(new("Borderless"));
            options.Add(new("Windowed"));
            _fullscreenModeDropDown.options = options.ToList();

            _fullscreenModeDropDown.onValueChanged.AddListener((index) =>
            {
                MarkAsDirty();
            });

            RefreshFullscreenModeDropdown();
        }

        private void SetupResolutionDropDown()
        {
            _resolutionDropDown.ClearOptions();

            var options = new List<TMP_Dropdown.OptionData>();
            foreach (var resolution in _supportedResolutions)
            {
                options.Add(new($"{resolution.width}x{resolution.height}"));
            }
            _resolutionDropDown.options = options.ToList();

            _resolutionDropDown.onValueChanged.AddListener((index) =>
            {
                MarkAsDirty();
            });

            RefreshResolutionDropdown();
        }

        private void SetupVSyncToggle()
        {
            _vsyncToggle.OnValueChangedCallback.AddListener((isOn) =>
            {
                // Deactivate fps limiter if vsync is on
                _fpsLimitSlider.interactable = !isOn;

                MarkAsDirty();
            });
            RefreshVSyncToggle();
        }

        private void RefreshResolutionDropdown()
        {
            // The index comes from SettingsManager and matches the option order built from
            // GetSupportedResolutions.
            _resolutionDropDown.value = SettingsManager.Instance.GetCurrentResolutionIndex();
        }

        private void RefreshFullscreenModeDropdown()
        {
            _fullscreenModeDropDown.value = GetCurrentFullscreenModeIndex();
        }

        private void RefreshVSyncToggle()
        {
            _vsyncToggle.isOn = SettingsManager.Instance.EnableVSync;
        }

        private void RefreshFrameLimitSlider()
        {
            _fpsLimitSlider.value = SettingsManager.Instance.FrameRateLimit;
        }

        private void MarkAsDirty()
        {
            _applyButton.interactable = true;
        }

        private void MarkAsClean()
        {
            _applyButton.interactable = false;
        }

        public void ApplyDisplayChanges()
        {
            SettingsManager.Instance.EnableVSync = _vsyncToggle.isOn;
            // Convert.ToInt32 rounds half to even: 59.5 becomes 60, and 60.5 also becomes 60.
            SettingsManager.Instance.FrameRateLimit = Convert.ToInt32(_fpsLimitSlider.value);
            SettingsManager.Instance.FullScreenMode = GetSelectedFullscreenMode();
            // The dropdown index is stored directly as the resolution index.
            SettingsManager.Instance.ResolutionIndex = _resolutionDropDown.value;
            SettingsManager.Instance.ApplyDisplaySettings();

            MarkAsClean();
        }

        private FullScreenMode GetSelectedFullscreenMode()
        {
            switch (_fullscreenModeDropDown.value)
            {
                case 0:
                    return FullScreenMode.ExclusiveFullScreen;
                case 1:
                    return FullScreenMode.FullScreenWindow;
                case 2:
                    return FullScreenMode.Windowed;
                default:
                    // Reached only if the dropdown holds more than the three options built in
                    // SetupFullscreenModeDropdown.
                    throw new UnityException($"Unknown FullscreenMode index '{_fullscreenModeDropDown.value}'");
            }
        }

        private int GetCurrentFullscreenModeIndex()
        {
            // Reads the live screen mode rather than a stored setting.
            switch (Screen.fullScreenMode)
            {
                case FullScreenMode.ExclusiveFullScreen:
                    return 0;
                case FullScreenMode.Windowed:
                    return 2;
                default:
                    // Every other mode, including FullScreenWindow and MaximizedWindow, is shown
                    // as Borderless.
                    return 1;
            }
        }
    }
}
