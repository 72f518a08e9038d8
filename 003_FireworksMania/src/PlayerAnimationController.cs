/*
 * Drives Animator parameters from an FMCharacterController on the same object each frame. Awake
 * disables the component if either reference is missing, so Update never runs without them.
 */
using UnityEngine;

/// <summary>
/// This component controls the player animation and must be attached to the PlayerCharacterController game object along with a KinematicCharacterController and Animator component
/// </summary>
public class PlayerAnimationController : MonoBehaviour
{
    private Animator _animator;
    private FMCharacterController _characterController;
    
    private void Awake()
    {
        _animator = GetComponent<Animator>();
        if (_animator == null)
        {
            Debug.LogError("Missing _animator on PlayerAnimationController", this);
            enabled = false;
            return;
        }
        
        _characterController = GetComponent<FMCharacterController>();
        if (_characterController == null)
        {
            Debug.LogError("Missing _characterController on FMCharacterController", this);
            enabled = false;
            return;
        }
    }

    private void Update()
    {
        // Velocity is projected onto the object's local axes: for example, velocity (3,0,4) with
        // forward +Z and right +X gives VelocityY 4 and VelocityX 3.
        var forwardVelocity = Vector3.Dot(_characterController.Velocity, transform.forward);
        var strafeVelocity = Vector3.Dot(_characterController.Velocity, transform.right);
        _animator.SetFloat("VelocityX", strafeVelocity);
        _animator.SetFloat("VelocityY", forwardVelocity);
        
        _animator.SetBool("InAir", _characterController.IsJumping);
    }

    public Animator Animator => _animator;
}
