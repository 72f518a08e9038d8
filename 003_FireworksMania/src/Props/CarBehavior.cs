/*
 * Makes the visible wheels of a physics-driven car follow their WheelColliders and sets where the
 * car's mass is centered. Start moves the Rigidbody's center of mass to a marker transform, then
 * Update copies each collider's world pose onto its paired wheel transform every frame. Wheels and
 * colliders are paired only by the four serialized slots.
 */
using UnityEngine;

namespace FireworksMania.Props
{
    public class CarBehavior : MonoBehaviour
    {
        [Header("General")]
        [SerializeField] Transform _centerOfMass;

        [Header("Wheel Transforms")]
        [SerializeField] Transform _wheelTransformFrontLeft;
        [SerializeField] Transform _wheelTransformFrontRight;
        [SerializeField] Transform _wheelTransformRearLeft;
        [SerializeField] Transform _wheelTransformRearRight;

        [Header("Wheel Colliders")]
        [SerializeField] WheelCollider _wheelColliderFrontLeft;
        [SerializeField] WheelCollider _wheelColliderFrontRight;
        [SerializeField] WheelCollider _wheelColliderRearLeft;
        [SerializeField] WheelCollider _wheelColliderRearRight;

        Rigidbody _rigidbody;
        /// <summary>
        /// Reused as out targets for GetWorldPose, so UpdateWheel needs no locals; between calls
        /// they hold only the last wheel's pose.
        /// </summary>
        Vector3 _wheelPositionHolder = Vector3.zero;
        Quaternion _wheelQuaternionHolder = Quaternion.identity;

        void Start()
        {
            _rigidbody = GetComponent<Rigidbody>();
            if (_rigidbody == null)
            {
                Debug.LogError("Missing rigidbody", this);
            }

            // centerOfMass is in the rigidbody's local space while localPosition is relative to
            // the marker's parent, so the marker must be a direct child of the car for the two to
            // match.
            _rigidbody.centerOfMass = _centerOfMass.localPosition;
        }

        void Update()
        {
            UpdateWheel(_wheelColliderFrontLeft, _wheelTransformFrontLeft);
            UpdateWheel(_wheelColliderFrontRight, _wheelTransformFrontRight);
            UpdateWheel(_wheelColliderRearLeft, _wheelTransformRearLeft);
            UpdateWheel(_wheelColliderRearRight, _wheelTransformRearRight);
        }

        /// <summary>
        /// The pose includes suspension travel, steering and spin from the collider, so the mesh
        /// follows the physics without needing any of its own.
        /// </summary>
        void UpdateWheel(WheelCollider wheelCollider, Transform wheelTransform)
        {
            wheelCollider.GetWorldPose(out _wheelPositionHolder, out _wheelQuaternionHolder);
            wheelTransform.position = _wheelPositionHolder;
            wheelTransform.rotation = _wheelQuaternionHolder;
        }

    }
}
