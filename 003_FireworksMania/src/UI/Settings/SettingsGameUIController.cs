/*
 * Binds the field of view, fuse connection visibility distance and flashlight intensity sliders to
 * SettingsManager, and binds the analytics toggle to Unity's end-user consent state. Slider
 * changes are written immediately with no apply step, but only when they differ from the stored
 * value by more than a threshold. Start attaches the listeners and loads the values. OnEnable
 * reloads all four controls each time the panel is enabled, so the controls show values changed
 * elsewhere.
 */
using Doozy.Runtime.UIManager.Components;
using Doozy.Runtime.UIManager.Events;
using FireworksMania.Core.Utilities;
using UnityEngine;
using UnityEngine.UnityConsent;
using FireworksMania.Common;
using System;


namespace FireworksMania.UI.Settings
{
    /// <summary>
    /// UI Controller responsible for Game Settings
    /// </summary>
    public class SettingsGameUIController : MonoBehaviour
    {
        // User Interface
        [SerializeField] private UISlider _fovSlider;
        [SerializeField] private UISlider _fuseConVisibilityDistanceSlider;
        [SerializeField] private UISlider _flashlightIntensitySlider;
        [SerializeField] private UIToggle _unityAnalyticsConsentToggle;

        void Start()
        {
            Preconditions.CheckNotNull(_fovSlider, "Missing _fovSlider", this);
            Preconditions.CheckNotNull(_fuseConVisibilityDistanceSlider, "Missing _fuseConVisibilityDistanceSlider", this);
            Preconditions.CheckNotNull(_unityAnalyticsConsentToggle, "Missing _unityAnalyticsConsentToggle", this);
            Preconditions.CheckNotNull(_flashlightIntensitySlider, "Missing _flashlightIntensitySlider", this);

            SetupFovSlider();
            SetupFuseConnectionVisibilityDistanceSlider();
            SetupFlashlightIntensitySlider();
            SetupUnityAnalyticsConsentToggle();
        }

        private void OnEnable()
        {
            RefreshFovSlider();
            RefreshFuseConnectionVisibilityDistanceSlider();
            RefreshFlashlightIntensitySlider();
            RefreshUnityAnalyticsToggle();
        }

        private void SetupFovSlider()
        {
            _fovSlider.OnValueChanged.AddListener((value) =>
            {
                // To avoid slider flooding
                if (Math.Abs(value - SettingsManager.Instance.FieldOfView) > 0.2f)
                {
                    SettingsManager.Instance.FieldOfView = value;
                }
            });

            // This refresh runs after the listener is attached; the assigned value equals the
            // stored one, so the threshold check keeps it from writing back.
            RefreshFovSlider();
        }

        private void SetupFlashlightIntensitySlider()
        {
            _flashlightIntensitySlider.OnValueChanged.AddListener((value) =>
            {
                // To avoid slider flooding
                if (Math.Abs(value - SettingsManager.Instance.FlashlightIntensity) > 0.1f)
                {
                    SettingsManager.Instance.FlashlightIntensity = value;
                }
            });

            RefreshFlashlightIntensitySlider();
        }

        private void SetupFuseConnectionVisibilityDistanceSlider()
        {
            _fuseConVisibilityDistanceSlider.OnValueChanged.AddListener((value) =>
            {
                // To avoid slider flooding
                if (Math.Abs(value - SettingsManager.Instance.FuseConnectionVisibilityDistance) > 0.2f)
                {
                    SettingsManager.Instance.FuseConnectionVisibilityDistance = value;
                }
            });

            RefreshFuseConnectionVisibilityDistanceSlider();
        }

        private void SetupUnityAnalyticsConsentToggle()
        {
            // This subscribes through the Doozy toggle's change delegate. Unlike the slider
            // setups, it does not refresh the control; OnEnable does that.
            _unityAnalyticsConsentToggle.onToggleValueChangedCallback += (valueChangedArgs) =>
            {
                // The toggle maps directly onto AnalyticsIntent: on grants consent and off denies
                // it.
                EndUserConsent.SetConsentState(new ConsentState { AnalyticsIntent = valueChangedArgs.newValue ? ConsentStatus.Granted : ConsentStatus.Denied });
            };
        }

        private void RefreshUnityAnalyticsToggle()
        {
            // Any status other than Granted shows the toggle as off.
            _unityAnalyticsConsentToggle.isOn = EndUserConsent.GetConsentState().AnalyticsIntent == ConsentStatus.Granted;
        }

        private void RefreshFovSlider()
        {
            _fovSlider.value = SettingsManager.Instance.FieldOfView;
        }
        private void RefreshFuseConnectionVisibilityDistanceSlider()
        {
            _fuseConVisibilityDistanceSlider.value = SettingsManager.Instance.FuseConnectionVisibilityDistance;
        }

        private void RefreshFlashlightIntensitySlider()
        {
            _flashlightIntensitySlider.value = SettingsManager.Instance.FlashlightIntensity;
        }
    }
}
