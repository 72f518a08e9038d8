/*
 * Lets the local player cycle the camera through first person, third person and a reversed
 * third-person view, and zoom the third-person views. The perspective button advances the cycle,
 * plays a sound and enables exactly one of the three virtual cameras from CameraManager. Each
 * frame in a third-person view, zoom input sets a target distance, and the active follow
 * component's CameraDistance is eased toward it. Both third-person views share one positive target
 * distance, so the zoom carries over when switching between them. Selecting certain tools blocks
 * zoom input, and the map button toggles an overview camera independently of the perspective.
 */
using Unity.Cinemachine;
using FireworksMania.Core.Attributes;
using FireworksMania.Core.Messaging;
using FireworksMania.Input;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Common
{
    public class PlayerPerspectiveController : NetworkBehaviour
    {
        /// <summary>
        /// Declaration order matches the cycle in SwitchToNext, and FirstPerson is the default
        /// value of the field below.
        /// </summary>
        private enum PlayerPerspectiveType
        {
            FirstPerson,
            ThirdPerson,
            ThirdPersonReversed,
        }
        
        [SerializeField] [GameSound] private string _perspectiveSwitchSound;
        
        private CinemachineThirdPersonFollow _cinemachine3rdPersonFollowComponent;
        private CinemachineThirdPersonFollow _cinemachine3rdPersonReversedFollowComponent;

        /// <summary>
        /// Zoom distance is clamped to 0.5 through 150.
        /// </summary>
        private readonly float _max3rdPersonDistance = 150f;
        private readonly float _min3rdPersonDistance = 0.5f;
        /// <summary>
        /// Easing rate per second used as the Lerp factor, so each frame moves 5 * deltaTime of the
        /// remaining gap.
        /// </summary>
        private readonly float _3rdPersonDistanceLerpTime = 5f;
        private readonly float _3rdPersonDistanceModifierMultiplier = 45f;
        /// <summary>
        /// Always held as a positive distance; the reversed view applies it negated.
        /// </summary>
        private float _target3rdPersonDistance;

        private bool _is3rdPersonDistanceChangeAllowed = true;
        private PlayerPerspectiveType _currentPlayerPerspectiveType;

        private void Start()
        {
            _cinemachine3rdPersonFollowComponent = CameraManager.Instance.PlayerThirdPersonVirtualCamera.GetComponent<CinemachineThirdPersonFollow>();
            _cinemachine3rdPersonReversedFollowComponent = CameraManager.Instance.PlayerThirdPersonReversedVirtualCamera.GetComponent<CinemachineThirdPersonFollow>();

            if (_cinemachine3rdPersonFollowComponent == null)
            {
                Debug.LogError("Missing _cinemachine3rdPersonFollowComponent on PlayerPerspectiveController");
                enabled = false;
                
                return;
            }

            if (_cinemachine3rdPersonReversedFollowComponent == null)
            {
                Debug.LogError("Missing _cinemachine3rdPersonReversedFollowComponent on PlayerPerspectiveController");
                enabled = false;
                
                return;
            }

            // Starts the target at the current distance so nothing moves until zoom input arrives.
            _target3rdPersonDistance = _cinemachine3rdPersonFollowComponent.CameraDistance;
                
            InputManager.Instance.OnPerspectiveButtonTriggered += InputManager_OnPerspectiveButtonTriggered;
            InputManager.Instance.OnMapButtonTriggered += InputManager_OnMapButtonTriggered;
            Messenger.AddListener<MessengerEventToolMenuItemSelected>(OnToolMenuItemSelected);
            // Applies the starting perspective, FirstPerson unless the field has been changed
            // before Start.
            SetPerspective(_currentPlayerPerspectiveType);
        }

        public override void OnDestroy()
        {
            InputManager.Instance.OnPerspectiveButtonTriggered -= InputManager_OnPerspectiveButtonTriggered;
            InputManager.Instance.OnMapButtonTriggered -= InputManager_OnMapButtonTriggered;
            Messenger.RemoveListener<MessengerEventToolMenuItemSelected>(OnToolMenuItemSelected);

            base.OnDestroy();
        }

        private void Update()
        {
            // First person has no follow distance, which also keeps
            // GetCurrentCinemachine3rdPersonFollow from throwing here.
            if (_currentPlayerPerspectiveType == PlayerPerspectiveType.FirstPerson)
            {
                return;
            }
            
            // Update 3rd person distance based on mousewheel / joystick etc
            if (_is3rdPersonDistanceChangeAllowed && InputManager.Instance.Modifier != 0)
            {
                var currentCinemachine3rdPersonFollow = GetCurrentCinemachine3rdPersonFollow();
                // The reversed view's distance is negative, so the absolute value lets both views
                // share one positive target.
                var currentCameraDistanceAsPositiveFloat = Mathf.Abs(currentCinemachine3rdPersonFollow.CameraDistance);
                var distanceBasedSensitivity = CalculateDistanceBasedSensitivity(currentCameraDistanceAsPositiveFloat);
                    
                // A positive Modifier shortens the distance. At distance 30 the sensitivity is 45
                // * 30 / 150 = 9, so Modifier 1 gives a target of 30 - 9 = 21, clamped into 0.5 to
                // 150.
                _target3rdPersonDistance = Mathf.Clamp(currentCameraDistanceAsPositiveFloat + InputManager.Instance.Modifier * distanceBasedSensitivity * -1, _min3rdPersonDistance, _max3rdPersonDistance);
            }

            switch (_currentPlayerPerspectiveType)
            {
                case PlayerPerspectiveType.ThirdPerson:
                    // Stops easing within 0.1 of the target, since Lerp only approaches it.
                    if (Mathf.Abs(_cinemachine3rdPersonFollowComponent.CameraDistance - _target3rdPersonDistance) > 0.1f)
                    {
                        _cinemachine3rdPersonFollowComponent.CameraDistance = Mathf.Lerp(_cinemachine3rdPersonFollowComponent.CameraDistance, _target3rdPersonDistance, _3rdPersonDistanceLerpTime * Time.deltaTime);
                    }

                    break;
                
                case PlayerPerspectiveType.ThirdPersonReversed:
                {
                    float _targetReversed3rdPersonDistance = _target3rdPersonDistance * -1;
                    // Adding the positive target to the negative distance measures the gap; a
                    // distance of -10 with a target of 10 gives 0, so no easing.
                    if (Mathf.Abs(_cinemachine3rdPersonReversedFollowComponent.CameraDistance + _target3rdPersonDistance) > 0.1f)
                    {
                        _cinemachine3rdPersonReversedFollowComponent.CameraDistance = Mathf.Lerp(_cinemachine3rdPersonReversedFollowComponent.CameraDistance, _targetReversed3rdPersonDistance, _3rdPersonDistanceLerpTime * Time.deltaTime);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Sensitivity grows linearly with distance, 45 * d / 150: 0.15 at the 0.5 minimum and 45
        /// at 150. A distance of 0 divides to infinity and yields 0; the clamp caps it at 45 above
        /// the maximum.
        /// </summary>
        private float CalculateDistanceBasedSensitivity(float currentCameraDistanceAsPositiveFloat)
        {
            return Mathf.Clamp(_3rdPersonDistanceModifierMultiplier * (1 / (_max3rdPersonDistance / currentCameraDistanceAsPositiveFloat)), 0, _3rdPersonDistanceModifierMultiplier);
        }

        private CinemachineThirdPersonFollow GetCurrentCinemachine3rdPersonFollow()
        {
            switch (_currentPlayerPerspectiveType)
            {
                case PlayerPerspectiveType.ThirdPerson: return _cinemachine3rdPersonFollowComponent;
                case PlayerPerspectiveType.ThirdPersonReversed: return _cinemachine3rdPersonReversedFollowComponent;
            }
            
            // Reached only in FirstPerson.
            throw new System.ArgumentException($"No Cinemachine3rdPersonFollow found for '{_currentPlayerPerspectiveType}'");
        }

        private void OnToolMenuItemSelected(MessengerEventToolMenuItemSelected arg)
        {
            switch (arg.Type)
            {
                 // While either of these tools is selected, zoom input is ignored; any other
                 // selection allows it again.
                 case MessengerEventToolMenuItemSelected.ToolMenuItemType.FuseConnectionTool:
                 case MessengerEventToolMenuItemSelected.ToolMenuItemType.DayNightTimeTool:
                     _is3rdPersonDistanceChangeAllowed = false;
                     break;
                 default:
                     _is3rdPersonDistanceChangeAllowed = true;
                     break;
            }
        }

        private void InputManager_OnPerspectiveButtonTriggered()
        {
            SwitchToNext(_currentPlayerPerspectiveType);
        }

        private void InputManager_OnMapButtonTriggered()
        {
            // The overview camera is toggled on its own and does not change the current
            // perspective.
            CameraManager.Instance.PlayerOverviewVirtualCamera.enabled = !CameraManager.Instance.PlayerOverviewVirtualCamera.enabled;
        }

        private void SwitchToNext(PlayerPerspectiveType type)
        {
            switch (type)
            {
                case PlayerPerspectiveType.FirstPerson: _currentPlayerPerspectiveType = PlayerPerspectiveType.ThirdPerson; break;
                case PlayerPerspectiveType.ThirdPerson: _currentPlayerPerspectiveType = PlayerPerspectiveType.ThirdPersonReversed; break;
                case PlayerPerspectiveType.ThirdPersonReversed: _currentPlayerPerspectiveType = PlayerPerspectiveType.FirstPerson; break;
            }

            // The sound plays at the main camera before the new perspective is applied.
            Messenger.Broadcast(new MessengerEventPlaySound(_perspectiveSwitchSound, CameraManager.Instance.MainCamera.transform , false, true));
            SetPerspective(_currentPlayerPerspectiveType);
        }

        /// <summary>
        /// Each case enables exactly one of the three player virtual cameras and disables the other
        /// two.
        /// </summary>
        private void SetPerspective(PlayerPerspectiveType type)
        {
            switch (type)
            {
                case PlayerPerspectiveType.FirstPerson:
                    CameraManager.Instance.PlayerFirstPersonVirtualCamera.enabled = true;
                    CameraManager.Instance.PlayerThirdPersonVirtualCamera.enabled = false;
                    CameraManager.Instance.PlayerThirdPersonReversedVirtualCamera.enabled = false;
                    break;
                
                case PlayerPerspectiveType.ThirdPerson:
                    CameraManager.Instance.PlayerFirstPersonVirtualCamera.enabled = false;
                    CameraManager.Instance.PlayerThirdPersonVirtualCamera.enabled = true;
                    CameraManager.Instance.PlayerThirdPersonReversedVirtualCamera.enabled = false;
                    break;
                
                case PlayerPerspectiveType.ThirdPersonReversed:
                    CameraManager.Instance.PlayerFirstPersonVirtualCamera.enabled = false;
                    CameraManager.Instance.PlayerThirdPersonVirtualCamera.enabled = false;
                    CameraManager.Instance.PlayerThirdPersonReversedVirtualCamera.enabled = true;
                    break;
            }
        }
    }
}
