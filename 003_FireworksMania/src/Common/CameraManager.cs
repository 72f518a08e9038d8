/*
 * Scene singleton that gives other code the main camera, the player's Cinemachine cameras and the
 * follow target used to smooth camera movement. Awake checks the serialized references one at a
 * time and registers the instance only when all the checked ones are set, so Instance stays null
 * in a misconfigured scene. OnDestroy clears it again. TransitionToPlayerCamera switches from the
 * overview and fly-in views to first person by enabling and disabling camera components.
 */
using Unity.Cinemachine;
using UnityEngine;

namespace FireworksMania.Common
{
    public class CameraManager : MonoBehaviour
    {
        /// <summary>
        /// Null until Awake passes its checks and again after OnDestroy, so callers need to check
        /// it before use.
        /// </summary>
        public static CameraManager Instance => _instance;

        [SerializeField]
        private Camera _mainCamera;
        [SerializeField]
        private CinemachineCamera _playerFirstPersonVirtualCamera;
        [SerializeField]
        private CinemachineCamera _playerThirdPersonVirtualCamera;
        [SerializeField]
        private CinemachineCamera _playerThirdPersonReversedVirtualCamera;
        [SerializeField]
        private CinemachineCamera _overviewVirtualCamera;
        [SerializeField]
        private CinemachineCamera _initialFlyInVirtualCamera;
        [SerializeField]
        [Tooltip("Transform that follows the players position without being a child of the player. This is needed to smooth camera usage.")]
        private Transform _playerFollowVirtualTarget;
        
        public Camera MainCamera => _mainCamera;
        public CinemachineCamera PlayerFirstPersonVirtualCamera => _playerFirstPersonVirtualCamera;
        public CinemachineCamera PlayerThirdPersonVirtualCamera => _playerThirdPersonVirtualCamera;
        public CinemachineCamera PlayerThirdPersonReversedVirtualCamera => _playerThirdPersonReversedVirtualCamera;
        public CinemachineCamera PlayerOverviewVirtualCamera => _overviewVirtualCamera;
        public Transform PlayerFollowVirtualTarget => _playerFollowVirtualTarget;
        
        private static CameraManager _instance;

        /// <summary>
        /// Each missing reference logs an error and returns at once, so later fields go unreported
        /// until the first one is assigned.
        /// </summary>
        private void Awake()
        {
            if (_mainCamera == null)
            {
                Debug.LogError("'_mainCamera' is missing on CameraManager", this);
                return;
            }

            if (_playerFirstPersonVirtualCamera == null)
            {
                Debug.LogError("'_playerFirstPersonVirtualCamera' is missing on CameraManager", this);
                return;
            }

            if (_playerThirdPersonVirtualCamera == null)
            {
                Debug.LogError("'_playerThirdPersonVirtualCamera' is missing on CameraManager", this);
                return;
            }

            if (_playerThirdPersonReversedVirtualCamera == null)
            {
                Debug.LogError("'_playerThirdPersonReversedVirtualCamera' is missing on CameraManager", this);
                return;
            }

            if (_playerFollowVirtualTarget == null)
            {
                Debug.LogError("'_playerFollowVirtualTarget' is missing on CameraManager", this);
                return;
            }

            if (_initialFlyInVirtualCamera == null)
            {
                Debug.LogError("'_initialFlyInVirtualCamera' is missing on CameraManager", this);
                return;
            }

            // Registered last, so Instance is non-null only when every reference checked above was
            // assigned.
            _instance = this;
        }

        private void OnDestroy()
        {
            _instance = null;
        }

        /// <summary>
        /// Only the first-person camera is switched on here; the reversed third-person camera keeps
        /// whatever state it had.
        /// </summary>
        public void TransitionToPlayerCamera()
        {
            _playerFirstPersonVirtualCamera.enabled = true;
            _overviewVirtualCamera.enabled = false;
            _playerThirdPersonVirtualCamera.enabled = false;
            _initialFlyInVirtualCamera.enabled = false;
        }
    }
}
