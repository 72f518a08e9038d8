/*
 * Narrows the first-person camera's field of view while the zoom input is held and eases back on
 * release. Start reads the player's field-of-view setting and applies it to the lens. The input
 * and settings events only change the target, and Update eases the lens toward that target each
 * frame.
 */
using Unity.Cinemachine;
using FireworksMania.Input;
using UnityEngine;

namespace FireworksMania.Common
{
    public class PlayerZoomController : MonoBehaviour
    {
        private CinemachineCamera _playerVirtualCamera;

        private readonly float _zoomedFieldOfView = 15f;
        /// <summary>
        /// Lerp factor per second; for example, from 60 toward 15 with a 0.016 s frame, the first
        /// step moves 0.16 of the gap, to 52.8.
        /// </summary>
        private float _zoomSpeed = 10f;
        
        private float _initialFieldOfView;
        private float _targetFieldOfView;

        private void Start()
        {
            _playerVirtualCamera = CameraManager.Instance.PlayerFirstPersonVirtualCamera;
            if (_playerVirtualCamera == null)
            {
                Debug.LogError("Missing PlayerCameraVirtualCamera, impossible to zoom without", this);
                enabled = false;
                
                return;
            }
            
            // The setting becomes both the unzoomed value and the current target, and is applied
            // to the lens at once.
            _initialFieldOfView = _targetFieldOfView = _playerVirtualCamera.Lens.FieldOfView = SettingsManager.Instance.FieldOfView;
        }

        /// <summary>
        /// OnEnable runs before Start, so these subscriptions exist before the camera is cached;
        /// OnSettingChanged guards against that null camera.
        /// </summary>
        private void OnEnable()
        {
            InputManager.Instance.OnZoomActionTriggered += OnZoomActionTriggered;
            SettingsManager.Instance.OnSettingChanged += OnSettingChanged;
        }

        private void OnDisable()
        {
            if (InputManager.Instance != null)
            {
                InputManager.Instance.OnZoomActionTriggered -= OnZoomActionTriggered;
            }

            if (SettingsManager.Instance != null)
            {
                SettingsManager.Instance.OnSettingChanged -= OnSettingChanged;
            }
        }

        private void OnSettingChanged(OnSettingChangedArgs args)
        {
            if (_playerVirtualCamera != null)
            {
                switch (args.PropertyName)
                {
                    case nameof(SettingsManager.FieldOfView):
                    // A null property name is treated as a change to every setting, so the field
                    // of view is refreshed as well.
                    case null:
                        // The lens is not set here; Update eases toward the new value, even in the
                        // middle of a zoom.
                        _initialFieldOfView = _targetFieldOfView = args.SettingsManager.FieldOfView;
                        break;
                }
            }
        }

        private void OnZoomActionTriggered(bool pressed)
        {
            if (pressed)
            {
                 _targetFieldOfView = _zoomedFieldOfView;
            }
            else
            {
                _targetFieldOfView = _initialFieldOfView;
            }
        }

        private void Update()
        {
            // Exact comparison, so easing runs every frame until Lerp lands on the target value.
            if (_targetFieldOfView != _playerVirtualCamera.Lens.FieldOfView)
            {
                _playerVirtualCamera.Lens.FieldOfView = Mathf.Lerp(_playerVirtualCamera.Lens.FieldOfView, _targetFieldOfView, _zoomSpeed * Time.deltaTime);
            }
        }
    }
}
