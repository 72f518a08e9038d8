/*
 * Binds the motion blur, depth of field and camera shake toggles and the quality level dropdown to
 * SettingsManager, writing each change immediately. Each setup attaches its listener first and
 * then loads the current value into the control.
 */
using Doozy.Runtime.UIManager.Components;
using TMPro;
using FireworksMania.Core.Utilities;
using System.Collections.Generic;
using UnityEngine;
using FireworksMania.Common;

namespace FireworksMania.UI.Settings
{
    /// <summary>
    /// UI Controller responsible for Graphics Settings
    /// </summary>
    public class SettingsGraphicsUIController : MonoBehaviour
    {
        [SerializeField] private UIToggle _motionBlurToggle;
        [SerializeField] private UIToggle _depthOfFieldToggle;
        [SerializeField] private UIToggle _cameraShakeToggle;
        [SerializeField] private TMP_Dropdown _qualityDropDown;

        void Start()
        {
            Preconditions.CheckNotNull(_motionBlurToggle, this);
            Preconditions.CheckNotNull(_depthOfFieldToggle, this);
            Preconditions.CheckNotNull(_cameraShakeToggle, this);
            Preconditions.CheckNotNull(_qualityDropDown, this);

            SetupMotionBlurToggle();
            SetupDpethOfFieldToggle();
            SetupCameraShakeToggle();
            SetupQualityDropdown();
        }

        private void SetupQualityDropdown()
        {
            _qualityDropDown.ClearOptions();

            var options = new List<TMP_Dropdown.OptionData>();
            // Options follow the order of QualitySettings.names, so a dropdown index is the
            // quality level index passed to SettingsManager.
            foreach (var option in QualitySettings.names)
            {
                options.Add(new(option));
            }
            _qualityDropDown.options = options;

            _qualityDropDown.onValueChanged.AddListener((index) =>
            {
                // Each selection is written at once; graphics quality has no apply step.
                SettingsManager.Instance.QualityLevel = index;
            });

            // Explicitley refresh to get consitency with Quality Settings 
            _qualityDropDown.value = QualitySettings.GetQualityLevel();
        }

        private void SetupCameraShakeToggle()
        {
            _cameraShakeToggle.OnValueChangedCallback.AddListener(isOn =>
            {
                SettingsManager.Instance.EnableCameraShake = isOn;
            });
            // Assigned after the listener is attached; any callback this raises only stores back
            // the value just read.
            _cameraShakeToggle.isOn = SettingsManager.Instance.EnableCameraShake;
        }

        private void SetupMotionBlurToggle()
        {
            _motionBlurToggle.OnValueChangedCallback.AddListener(isOn =>
            {
                SettingsManager.Instance.EnableMotionBlur = isOn;
            });
            _motionBlurToggle.isOn = SettingsManager.Instance.EnableMotionBlur;
        }

        private void SetupDpethOfFieldToggle()
        {
            _depthOfFieldToggle.OnValueChangedCallback.AddListener(isOn =>
            {
                SettingsManager.Instance.EnableDynamicDepthOfField = isOn;
            });
            _depthOfFieldToggle.isOn = SettingsManager.Instance.EnableDynamicDepthOfField;
        }
    }
}
