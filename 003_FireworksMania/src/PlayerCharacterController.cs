/*
 * Turns the owning client's input into character movement and first-person look. Awake checks
 * references and disables the component if any is missing. OnNetworkSpawn binds the camera
 * manager's virtual follow target on the owner only; until then, Update and LateUpdate return
 * early. Each frame, Update sends input to FMCharacterController and mirrors its state to the
 * footstep controller. LateUpdate then rotates the follow target and camera root from look input
 * and moves the target onto the camera root.
 */
using FireworksMania.Core.Messaging;
using FireworksMania.Common;
using FireworksMania.Input;
using Unity.Netcode;
using UnityEngine;

public class PlayerCharacterController : NetworkBehaviour
{
    [Header("Controllers")]
    [SerializeField] private FMCharacterController _characterController = null;
    [SerializeField] private PlayerFootstepController _footstepController;
    
    [Header("General")] 
    
    [SerializeField] 
    [Tooltip("The Transform representing the location in the player that the camera should be following")]
    private Transform _playerCameraRoot;
    
    /// <summary>
    /// Limits in degrees for the accumulated pitch; HandleCameraInput clamps _targetVerticalAngle
    /// into this range.
    /// </summary>
    [Range(-90f, 90f)]
    public float MinVerticalAngle = -90f;
    [Range(-90f, 90f)]
    public float MaxVerticalAngle = 90f;
    /// <summary>
    /// Used in the Slerp factor 1 - exp(-RotationSharpness * deltaTime); at 10000 and 0.016 s the
    /// exponent is -160, so the rotation follows input immediately.
    /// </summary>
    public float RotationSharpness = 10000f;

    private CameraManager _cameraManager;
    /// <summary>
    /// Stays null on non-owners and before spawn; Update and LateUpdate treat a null value as not
    /// yet set up.
    /// </summary>
    private Transform _playerFollowVirtualTarget;
    /// <summary>
    /// Horizontal facing, kept perpendicular to the character's up axis by HandleCameraInput and
    /// also exposed through PlanarDirection.
    /// </summary>
    private Vector3 _planarDirection;
    /// <summary>
    /// Accumulated pitch in degrees; positive values look down, because upward mouse input is
    /// subtracted.
    /// </summary>
    private float _targetVerticalAngle;
    /// <summary>
    /// Set from MessengerEventPlayerLockRotationRequest; while true, LateUpdate skips look input
    /// but still moves the follow target.
    /// </summary>
    private bool _lockRotation;

    public Transform PlayerCameraRoot => _playerCameraRoot;
    
    public Vector3 PlanarDirection
    {
        get => _planarDirection;
        set => _planarDirection = value;
    }

    private void Awake()
    {
        if (_characterController == null)
        {
            Debug.LogError("_characterController missing on PlayerCharacterController", this);
            enabled = false;
            return;
        }

        if (_footstepController == null)
        {
            Debug.LogError("_footstepController missing on PlayerCharacterController", this);
            enabled = false;
            return;
        }

        if (_playerCameraRoot == null)
        {
            Debug.LogError("_playerCameraRoot missing on PlayerCharacterController", this);
            enabled = false;
            return;
        }

        _cameraManager = CameraManager.Instance;
        if (_cameraManager == null)
        {
            Debug.LogError("_cameraManager missing on PlayerCharacterController", this);
            enabled = false;
            return;
        }
        
        // Defaults that apply to non-owners; on spawn, the owner overwrites PlanarDirection from
        // the camera root.
        _targetVerticalAngle = 0f;
        PlanarDirection = Vector3.forward;
        
        Messenger.AddListener<MessengerEventPlayerLockRotationRequest>(OnLockRotationRequest);
    }

    private void OnLockRotationRequest(MessengerEventPlayerLockRotationRequest args)
    {
        _lockRotation = args.LockRotation;
    }

    public override void OnDestroy()
    {
        Messenger.RemoveListener<MessengerEventPlayerLockRotationRequest>(OnLockRotationRequest);
        base.OnDestroy();
    }
    
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        
        if (IsOwner)
        {
            _playerFollowVirtualTarget = _cameraManager.PlayerFollowVirtualTarget;
            // Copying the camera root's rotation first makes the first Slerp in HandleCameraInput
            // start from the player's current facing.
            _playerFollowVirtualTarget.rotation = _playerCameraRoot.transform.rotation;
           
            PlanarDirection = _playerCameraRoot.transform.forward;
            
            _targetVerticalAngle = 0f;
            _cameraManager.TransitionToPlayerCamera();
        }
    }
    
    private void Update()
    {
        // This is called every frame on the client that owns the player object
        if (!IsOwner || _playerFollowVirtualTarget == null)
        {
            return;
        }
        
        HandleCharacterInput();
        UpdateFootstepController();
    }

    private void LateUpdate()
    {
        // This is called every frame on the client that owns the player object, after Update
        if (!IsOwner || _playerFollowVirtualTarget == null)
        {
            return;
        }

        if (!_lockRotation)
        {
            HandleCameraInput();
        }

        // Runs even while rotation is locked, so the camera keeps following the body.
        UpdateVirtualTargetPosition();
    }

    private void UpdateVirtualTargetPosition()
    {
        _playerFollowVirtualTarget.position = _playerCameraRoot.transform.position;
    }

    private void HandleCameraInput()
    {
        // Vertical look is scaled by MouseInvertYModifier before use; horizontal look is used as
        // is.
        var mouseLookAxisUp = InputManager.Instance.LookDelta.y * InputManager.Instance.MouseInvertYModifier;
        var mouseLookAxisRight = InputManager.Instance.LookDelta.x;

        Vector3 lookInputVector = new Vector3(mouseLookAxisRight, mouseLookAxisUp, 0f);
        
        // Rotate the planarDirection vector along up axis based on mouse look axis
        var horizontalRotation = Quaternion.Euler(_characterController.transform.up * lookInputVector.x);
        // Yaw: with up = (0,1,0), an x delta of 5 gives Euler(0,5,0), which turns the planar
        // direction 5 degrees.
        _planarDirection = horizontalRotation * _planarDirection;

        // Find the right side vector of the rotated planarDirection vector
        _planarDirection = Vector3.Cross(_characterController.transform.up, 
            Vector3.Cross(_planarDirection, _characterController.transform.up));
        // The double cross product removes any component along up, keeping the direction flat
        // before LookRotation uses it as forward.
        var planarRot = Quaternion.LookRotation(_planarDirection,
            _characterController.transform.up);

        // Upward input lowers the Euler x angle, which tilts the view up: angle 10 with y = 4
        // becomes 6, then it is clamped to the limits.
        _targetVerticalAngle -= lookInputVector.y;
        _targetVerticalAngle = Mathf.Clamp(_targetVerticalAngle, MinVerticalAngle, MaxVerticalAngle);

        // The vertical angle of the vector is the "x" rotation of the euler angle that will then be converted into
        // the rotation for the camera root
        var verticalRot = Quaternion.Euler(_targetVerticalAngle, 0, 0);
        // planarRot * verticalRot pitches about the yawed frame's own x axis, so pitch and yaw
        // combine without roll.
        var targetRotation = Quaternion.Slerp(_playerFollowVirtualTarget.rotation,
            planarRot * verticalRot, 1f - Mathf.Exp(-RotationSharpness * Time.deltaTime));
        
        // The follow target and the camera root get the same rotation; HandleCharacterInput reads
        // the target's rotation as CameraRotation.
        _playerFollowVirtualTarget.rotation = targetRotation;
        
        // Apply the rotation to the camera root transform
        _playerCameraRoot.transform.rotation = targetRotation;
    }

    private void HandleCharacterInput()
    {
        FMCharacterControllerInputs characterInputs = new FMCharacterControllerInputs();
       
        characterInputs.MoveAxisForward = InputManager.Instance.Movement.y;
        characterInputs.MoveAxisRight = InputManager.Instance.Movement.x;
        // Because Update runs before LateUpdate, this is the follow-target rotation set in the
        // previous frame.
        characterInputs.CameraRotation = _cameraManager.PlayerFollowVirtualTarget.rotation;
        characterInputs.JumpDown = InputManager.Instance.Jump;
        characterInputs.CrouchDown = InputManager.Instance.IsCrouching;
        // CrouchUp is always the inverse of CrouchDown, so exactly one of them is true each frame.
        characterInputs.CrouchUp = !InputManager.Instance.IsCrouching;

        characterInputs.RunDown = InputManager.Instance.IsRunning;
        
        // Apply inputs to character
        _characterController.SetInputs(ref characterInputs);
    }

    private void UpdateFootstepController()
    {
        _footstepController.IsRunning = _characterController.IsRunning;
        _footstepController.IsJumping = _characterController.IsJumping;
        _footstepController.IsCrouching = _characterController.IsCrouching;
    }

    /// <summary>
    /// Callers can pick the target clients through ClientRpcParams; each receiving client adds the
    /// velocity to its own copy of the character controller.
    /// </summary>
    [ClientRpc]
    public void ApplyExplosionVelocityClientRpc(Vector3 explosionVelocity, ClientRpcParams clientRpcParams = default)
    {
        _characterController.AddVelocity(explosionVelocity);
    }
}
