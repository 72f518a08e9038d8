/*
 * Shows a floating name tag over other players' characters when the main camera is within range,
 * and never over the local owner's own character. OnNetworkSpawn hides and disables the tag on the
 * owner; for everyone else it copies the current hide-UI state and starts a once-per-second
 * visibility check. That check shows or hides the view and sets its height, while LateUpdate turns
 * the shown tag toward the camera every frame. The UIManager hide-UI toggle overrides all of this
 * by hiding the view and pausing the checks.
 */
using QFSW.QC;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Common
{
    public class PlayerNameTagController : NetworkBehaviour
    {
        [SerializeField] private Doozy.Runtime.UIManager.Containers.UIView _uiView;
        [SerializeField] private PlayerCustomizationController _playerCustomizationController;

        private bool _isShowingCanvas;
        /// <summary>
        /// Range in world units; the comparison is strict, so a camera exactly 20 units away hides
        /// the tag.
        /// </summary>
        private float _showNameTagMaxDistance = 20f;
        private Transform _cameraTransform;

        private bool _isUIHidden;
        
        private void Start()
        {
            UI.Play.UIManager.Instance.OnHideUIToggle += PlayerUIManager_OnHideUIToggle;
        }
        
        /// <summary>
        /// Unhiding does not show the tag at once; the next CheckCanvasVisibility call, up to a
        /// second later, decides whether to show it.
        /// </summary>
        private void PlayerUIManager_OnHideUIToggle(bool isHidden)
        {
            _isUIHidden = isHidden;

            if (_isUIHidden)
            {
                _uiView.Hide();
            }
        }

        public override void OnDestroy()
        {
            if (UI.Play.UIManager.Instance != null)
            {
                UI.Play.UIManager.Instance.OnHideUIToggle -= PlayerUIManager_OnHideUIToggle;
            }

            base.OnDestroy();
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            if (IsOwner)
            {
                // Hide visuals of name tag for player that owns it
                _uiView.gameObject.SetActive(false);
                
                // Stop checking visibility for own name
                enabled = false;
                
                return;
            }

            // Read at spawn because the toggle event may have fired before this player existed.
            _isUIHidden = UI.Play.UIManager.Instance.IsUIHidden;
            if (_isUIHidden)
            {
                _uiView.Hide();
            }
            
            _cameraTransform = CameraManager.Instance.MainCamera.transform;

            // First check after 1 second, then every second, so the tag can lag up to a second
            // behind camera movement.
            InvokeRepeating(nameof(CheckCanvasVisibility), 1, 1);
        }

        private void LateUpdate()
        {
            // While the hide-UI toggle is active the checks stop early, so this flag keeps
            // whatever value the last check set.
            if (!_isShowingCanvas)
            {
                return;
            }

            _uiView.transform.LookAt(_cameraTransform);
        }

        private void CheckCanvasVisibility()
        {
            if (_isUIHidden)
            {
                return;
            }
            
            _isShowingCanvas = IsPlayerCloseEnoughToCameraToShowNameTag();

            if (_isShowingCanvas)
            {
                if (_playerCustomizationController.CurrentCharacterCameraPositionTransform != null)
                {
                    // Only the height moves, to 0.6 above the character's camera position; x and z
                    // stay where the view already is.
                    _uiView.transform.position = new Vector3(_uiView.transform.position.x, _playerCustomizationController.CurrentCharacterCameraPositionTransform.position.y + 0.6f, _uiView.transform.position.z);
                }
                
                _uiView.Show();
            }
            else
            {
                _uiView.Hide();
                // Turned once on hide, since LateUpdate stops turning it while the flag is false.
                _uiView.transform.LookAt(_cameraTransform);
            }
        }

        private bool IsPlayerCloseEnoughToCameraToShowNameTag()
        {
            return Vector3.Distance(_cameraTransform.position, transform.position) < _showNameTagMaxDistance;
        }
    }
}
