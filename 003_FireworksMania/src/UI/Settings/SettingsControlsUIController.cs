/*
 * Binds the mouse sensitivity slider and the invert-Y toggle to SettingsManager. Start loads the
 * stored values into the controls, then attaches listeners that write every change back.
 * ResetControlBindings clears input binding overrides through InputManager.
 */
using Doozy.Runtime.UIManager.Components;
using FireworksMania.Core.Utilities;
using FireworksMania.Input;
using FireworksMania.Common;
using UnityEngine;

namespace FireworksMania.UI.Settings
{
    /// <summary>
    /// UI Controller responsible for Controls settings
    /// </summary>
    public class SettingsControlsUIController : MonoBehaviour
    {
        [SerializeField] private UISlider _mouseSensitivitySlider;
        [SerializeField] private UIToggle _mouseInvertYToggle;

        void Start()
        {
            Preconditions.CheckNotNull(_mouseSensitivitySlider, this);
            Preconditions.CheckNotNull(_mouseInvertYToggle, this);

            SetupMouseSensitivitySlider();
            SetupMouseInvertYToggle();
        }

        private void SetupMouseInvertYToggle()
        {
            // The stored value is assigned before the listener is attached, so this assignment
            // does not write anything back.
            _mouseInvertYToggle.isOn = SettingsManager.Instance.MouseInvertY;

            _mouseInvertYToggle.OnValueChangedCallback.AddListener((isOn) =>
            {
                SettingsManager.Instance.MouseInvertY = isOn;
            });
        }

        private void SetupMouseSensitivitySlider()
        {
            _mouseSensitivitySlider.value = SettingsManager.Instance.MouseSensitivity;
            _mouseSensitivitySlider.OnValueChanged.AddListener((sensitivity) =>
            {
                // Slider returns a float with a lot of digits, so lets round it a bit first
                float sensitivityWithLimitedDigits = float.Parse(sensitivity.ToString("0.0"));

                _mouseSensitivitySlider.SetValue(sensitivityWithLimitedDigits, false);

                SettingsManager.Instance.MouseSensitivity = sensitivityWithLimitedDigits;
            });
        }

        public void ResetControlBindings()
        {
            InputManager.Instance.ResetBindingOverrides();
        }
    }
}
