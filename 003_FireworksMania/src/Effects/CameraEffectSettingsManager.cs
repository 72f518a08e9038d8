/*
 * Keeps the motion blur effect on a child post-process volume in step with the game settings.
 * Start finds the volume and its MotionBlur entry. It then subscribes to setting changes and
 * applies the current value once, and OnDestroy unsubscribes.
 */
using FireworksMania.Common;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace FireworksMania.Effects
{
    public class CameraEffectSettingsManager : MonoBehaviour
    {
        private PostProcessVolume _postProcessVolume;
        private PostProcessEffectSettings _motionBlurEffectSettings;

        private void Start()
        {
            _postProcessVolume = GetComponentInChildren<PostProcessVolume>();

            _motionBlurEffectSettings =
                _postProcessVolume.profile.settings.Find(p => p is MotionBlur);

            SettingsManager.Instance.OnSettingChanged += SettingsManagerOnSettingChanged;
            // Passing a null property name makes the handler treat the call as a full refresh, so
            // the starting value is applied before any change occurs.
            SettingsManagerOnSettingChanged(new OnSettingChangedArgs(SettingsManager.Instance, null));
        }

        private void OnDestroy()
        {
            SettingsManager.Instance.OnSettingChanged -= SettingsManagerOnSettingChanged;
        }

        private void SettingsManagerOnSettingChanged(OnSettingChangedArgs args)
        {
            // If the profile has no MotionBlur entry, Find returns null and every setting change
            // is ignored.
            if (_motionBlurEffectSettings != null)
                switch (args.PropertyName)
                {
                    case nameof(args.SettingsManager.EnableMotionBlur):
                    case null:
                        _motionBlurEffectSettings.active = args.SettingsManager.EnableMotionBlur;
                        break;
                }
        }
    }
}
