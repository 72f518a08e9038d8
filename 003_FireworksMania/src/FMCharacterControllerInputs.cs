using UnityEngine;

/// <summary>
/// One frame of player input for the FMCharacterController: move axes (-1..1), the camera rotation
/// that movement is relative to, and the jump, crouch and run buttons.
/// </summary>
public struct FMCharacterControllerInputs
{
    public float MoveAxisForward;
    public float MoveAxisRight;
    public Quaternion CameraRotation;
    public bool JumpDown;
    public bool CrouchDown;
    public bool CrouchUp;
    public bool RunDown;
}
