/*
 * Auto-focuses a post-processing depth-of-field effect on whatever lies straight ahead.
 * FixedUpdate raycasts forward on the chosen layers and stores the hit distance, or the max
 * distance on a miss. Update eases focus distance and aperture toward that target at a rate set by
 * rigidness. The effect turns off while focus sits at the max distance, and the whole component
 * follows the EnableDynamicDepthOfField setting.
 */
using FireworksMania.Common;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace FireworksMania.Effects
{
    public class DynamicDepthOfField : MonoBehaviour
    {
        [SerializeField]
        [Min(0f)]
        private float _rigidness;
        [SerializeField]
        [Min(0f)]
        private float _maxDistance = float.PositiveInfinity;
        [SerializeField]
        private LayerMask _layer;
        [SerializeField]
        private PostProcessVolume _volume;

        private readonly float _maxAperture = 32f;
        private readonly float _minAperture = 15f;
        private DepthOfField _depthOfField;
        private float _targetFocusDistance;

        private void Start()
        {
            // Adds depth-of-field settings to the profile when none exist, then overrides focus
            // and aperture so the values written in Update take effect.
            if (!_volume.profile.TryGetSettings(out _depthOfField))
            {
                _depthOfField = (DepthOfField)_volume.profile.AddSettings(typeof(DepthOfField));
            }

            _depthOfField.focusDistance.overrideState = true;
            _depthOfField.aperture.overrideState = true;

            SettingsManager.Instance.OnSettingChanged += SettingsManagerOnSettingChanged;
            // Calling the handler once with a null property name applies the current setting at
            // startup, through the null case below.
            SettingsManagerOnSettingChanged(new OnSettingChangedArgs(SettingsManager.Instance, null));
        }

        private void OnDestroy()
        {
            SettingsManager.Instance.OnSettingChanged -= SettingsManagerOnSettingChanged;
        }

        private void FixedUpdate()
        {
            _targetFocusDistance = _maxDistance;

            if (Physics.Raycast(transform.position, transform.forward, out RaycastHit hit, _maxDistance, _layer))
            {
                _targetFocusDistance = hit.distance;
            }
        }

        private void Update()
        {
            // Snaps instead of easing when rigidness is zero or either distance is infinite, since
            // lerping toward or away from infinity would give infinity or NaN.
            if (_rigidness <= 0f || float.IsInfinity(_targetFocusDistance) || float.IsInfinity(_depthOfField.focusDistance.value))
            {
                _depthOfField.focusDistance.value = _targetFocusDistance;
            }
            else
            {
                // Example: rigidness 5 at 60 fps closes about 8% of the remaining gap each frame.
                _depthOfField.focusDistance.value =
                    Mathf.Lerp(_depthOfField.focusDistance.value, _targetFocusDistance, _rigidness * Time.deltaTime);
            }

            // A miss leaves nothing to focus on, so the aperture drifts toward 32; a hit pulls it
            // toward 15.
            if (_targetFocusDistance == _maxDistance || Mathf.Approximately(_targetFocusDistance, _maxDistance))
            {
                _depthOfField.aperture.value = Mathf.Lerp(_depthOfField.aperture.value, _maxAperture, _rigidness * Time.deltaTime);
            }
            else
            {
                _depthOfField.aperture.value = Mathf.Lerp(_depthOfField.aperture.value, _minAperture, _rigidness * Time.deltaTime);
            }

            // Off while focus equals the max distance, meaning no hit; with the default infinite
            // max distance, a miss snaps focus to infinity and turns the effect off.
            _depthOfField.active = _maxDistance != _depthOfField.focusDistance.value && !Mathf.Approximately(_maxDistance, _depthOfField.focusDistance.value);
        }

        private void SettingsManagerOnSettingChanged(OnSettingChangedArgs args)
        {
            if (_depthOfField != null)
            {
                switch (args.PropertyName)
                {
                    case nameof(SettingsManager.EnableDynamicDepthOfField):
                    case null:
                        _depthOfField.active = args.SettingsManager.EnableDynamicDepthOfField;
                        enabled = args.SettingsManager.EnableDynamicDepthOfField;
                        break;
                }
            }
        }
    }
}
