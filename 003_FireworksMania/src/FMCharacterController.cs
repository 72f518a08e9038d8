using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Self-contained character motor. On the owner it turns the inputs it is given into a velocity
/// (walk, run, crouch, jump, gravity, pushes from AddVelocity) and moves its transform, standing on
/// the ground found below it and stepping up low steps. The character faces the camera's yaw. On
/// other peers the transform is moved by the network, and Velocity is measured from that movement.
/// </summary>
public class FMCharacterController : NetworkBehaviour
{
    [Header("Stable Movement")]
    public float WalkStableMoveSpeed = 4f;
    public float RunStableMoveSpeed = 8f;
    public float CrouchedStableMoveSpeed = 2f;
    public float StableMovementSharpness = 15f;

    [Header("Air Movement")]
    public float AirMovementSharpness = 2f;
    public float JumpUpSpeed = 6f;
    public Vector3 Gravity = new Vector3(0f, -20f, 0f);

    [Header("Ground")]
    public float StepHeight = 0.4f;
    public float GroundSnapDistance = 0.1f;
    public LayerMask GroundLayers = ~0;

    private Vector3 _moveInputVector;
    private Vector3 _lookInputVector = Vector3.forward;
    private Vector3 _velocity;
    private Vector3 _velocityToAdd;
    private Vector3 _lastPosition;
    private bool _jumpRequested;
    private bool _isGrounded;

    public Vector3 Velocity => _velocity;
    public bool IsJumping => !_isGrounded;
    public bool IsRunning { get; private set; }
    public bool IsCrouching { get; private set; }

    private void Awake()
    {
        _lastPosition = transform.position;
        _lookInputVector = transform.forward;
    }

    public void SetInputs(ref FMCharacterControllerInputs inputs)
    {
        var moveInput = Vector3.ClampMagnitude(new Vector3(inputs.MoveAxisRight, 0f, inputs.MoveAxisForward), 1f);

        // Movement follows the camera's heading projected onto the ground plane.
        var up = transform.up;
        var cameraPlanarDirection = Vector3.ProjectOnPlane(inputs.CameraRotation * Vector3.forward, up).normalized;
        if (cameraPlanarDirection.sqrMagnitude == 0f)
        {
            cameraPlanarDirection = Vector3.ProjectOnPlane(inputs.CameraRotation * Vector3.up, up).normalized;
        }

        var cameraPlanarRotation = Quaternion.LookRotation(cameraPlanarDirection, up);
        _moveInputVector = cameraPlanarRotation * moveInput;
        _lookInputVector = cameraPlanarDirection;

        if (inputs.JumpDown)
        {
            _jumpRequested = true;
        }

        if (inputs.CrouchDown)
        {
            IsCrouching = true;
        }
        else if (inputs.CrouchUp)
        {
            IsCrouching = false;
        }

        IsRunning = inputs.RunDown && !IsCrouching && _moveInputVector.sqrMagnitude > 0f;
    }

    public void SetPositionAndRotation(Vector3 position, Quaternion rotation, bool bypassInterpolation)
    {
        // Nothing is interpolated here, so every move is immediate. A teleport starts at rest.
        transform.SetPositionAndRotation(position, rotation);
        _lookInputVector = rotation * Vector3.forward;
        _velocity = Vector3.zero;
        _velocityToAdd = Vector3.zero;
        _lastPosition = position;
    }

    /// <summary>
    /// Adds to the velocity on the next update and lifts the character off the ground, e.g. an
    /// explosion push.
    /// </summary>
    public void AddVelocity(Vector3 velocity)
    {
        _velocityToAdd += velocity;
    }

    private void Update()
    {
        var deltaTime = Time.deltaTime;
        if (deltaTime <= 0f)
        {
            return;
        }

        if (IsSpawned && !IsOwner)
        {
            _velocity = (transform.position - _lastPosition) / deltaTime;
            _lastPosition = transform.position;
            _isGrounded = TryFindGround(transform.position, out _);
            return;
        }

        UpdateVelocity(deltaTime);
        UpdatePosition(deltaTime);
        UpdateRotation();
        _lastPosition = transform.position;
    }

    private void UpdateVelocity(float deltaTime)
    {
        if (_isGrounded)
        {
            var moveSpeed = IsCrouching ? CrouchedStableMoveSpeed : IsRunning ? RunStableMoveSpeed : WalkStableMoveSpeed;
            var targetVelocity = _moveInputVector * moveSpeed;
            _velocity = Vector3.Lerp(_velocity, targetVelocity, 1f - Mathf.Exp(-StableMovementSharpness * deltaTime));

            if (_jumpRequested)
            {
                _velocity.y = JumpUpSpeed;
                _isGrounded = false;
            }
        }
        else
        {
            var horizontalVelocity = new Vector3(_velocity.x, 0f, _velocity.z);
            var targetVelocity = _moveInputVector * WalkStableMoveSpeed;
            if (_moveInputVector.sqrMagnitude > 0f)
            {
                horizontalVelocity = Vector3.Lerp(horizontalVelocity, targetVelocity, 1f - Mathf.Exp(-AirMovementSharpness * deltaTime));
            }

            _velocity = new Vector3(horizontalVelocity.x, _velocity.y, horizontalVelocity.z) + Gravity * deltaTime;
        }

        _jumpRequested = false;

        if (_velocityToAdd != Vector3.zero)
        {
            _velocity += _velocityToAdd;
            _velocityToAdd = Vector3.zero;
            _isGrounded = false;
        }
    }

    private void UpdatePosition(float deltaTime)
    {
        var position = transform.position + _velocity * deltaTime;

        // Only a character that is not moving up stands on the ground found below it.
        if (_velocity.y <= 0f && TryFindGround(position, out var groundHeight))
        {
            position.y = groundHeight;
            _velocity.y = 0f;
            _isGrounded = true;
        }
        else
        {
            _isGrounded = false;
        }

        transform.position = position;
    }

    private void UpdateRotation()
    {
        if (_lookInputVector.sqrMagnitude > 0f)
        {
            transform.rotation = Quaternion.LookRotation(_lookInputVector, transform.up);
        }
    }

    /// <summary>
    /// Ground within a step above or a snap distance below the feet, ignoring the character's own
    /// colliders.
    /// </summary>
    private bool TryFindGround(Vector3 feetPosition, out float groundHeight)
    {
        var hits = Physics.RaycastAll(feetPosition + Vector3.up * StepHeight, Vector3.down, StepHeight + GroundSnapDistance, GroundLayers);
        var nearestDistance = float.MaxValue;
        groundHeight = feetPosition.y;

        foreach (var hit in hits)
        {
            if (hit.collider.transform.IsChildOf(transform) || hit.distance >= nearestDistance)
            {
                continue;
            }

            nearestDistance = hit.distance;
            groundHeight = hit.point.y;
        }

        return nearestDistance < float.MaxValue;
    }
}
