/*
 * Keeps a grabbed object at a fixed distance ahead of the camera and eases it toward that point
 * each frame. Grab records the distance and the rotation relative to the view and saves the
 * rigidbody's kinematic and gravity flags. It then starts the beam and the marker. LateUpdate
 * moves the object and sets its velocity to match the movement. Drop restores the saved flags and
 * stops the visuals.
 */
using FireworksMania.Common;
using FireworksMania.Core.Utilities;
using UnityEngine;

namespace FireworksMania.Interactions
{
    /// <summary>
    /// Holds a grabbed object in front of the camera at the distance it was grabbed at, following
    /// the view, with a laser beam from the tool to the object and a marker on the ground below it.
    /// Gravity is off while held; with physics disabled in hand the object is also kinematic.
    /// </summary>
    public class LaserPointer : MonoBehaviour
    {
        [SerializeField] private Laserbeam _laserbeam;
        [SerializeField] private PlacementMarker _placementMarker;
        /// <summary>
        /// Fraction of the remaining gap closed per frame is 1 − e^(−sharpness × dt). At 15 and
        /// 1/60 s, about 22% is closed each frame, whatever the frame rate.
        /// </summary>
        [SerializeField] private float _followSharpness = 15f;

        private Camera _camera;
        private bool _isHolding;
        private GameObject _target;
        private Rigidbody _targetRigidbody;
        private bool _targetWasKinematic;
        private bool _targetWasUsingGravity;
        private float _holdDistance;
        private Quaternion _rotationRelativeToCamera;

        private void Awake()
        {
            _camera = CameraManager.Instance.MainCamera;
            Preconditions.CheckNotNull(_camera, this);
        }

        public void Grab(GameObject target, bool disablePhysicsInHand)
        {
            // Restores the previous object's flags first. Otherwise the saved flags would be
            // overwritten and that object would keep gravity off.
            Drop();

            _isHolding = true;
            _target = target;
            _holdDistance = Vector3.Distance(_camera.transform.position, target.transform.position);
            // The camera rotation times this value gives back the object's rotation at grab time.
            // Later, it keeps the object turned with the view.
            _rotationRelativeToCamera = Quaternion.Inverse(_camera.transform.rotation) * target.transform.rotation;

            _targetRigidbody = target.GetComponent<Rigidbody>();
            if (_targetRigidbody != null)
            {
                _targetWasKinematic = _targetRigidbody.isKinematic;
                _targetWasUsingGravity = _targetRigidbody.useGravity;
                _targetRigidbody.isKinematic = disablePhysicsInHand;
                _targetRigidbody.useGravity = false;
            }

            if (_laserbeam.OrNull() != null)
            {
                // The starting hit is placed at the object with an upward normal, since no raycast
                // is made here.
                _laserbeam.StartBeam(target, new RaycastHit { point = target.transform.position, normal = Vector3.up });
            }

            if (_placementMarker.OrNull() != null)
            {
                _placementMarker.ShowMarkerFor(target.transform);
            }
        }

        public void Drop()
        {
            if (!_isHolding)
            {
                return;
            }

            _isHolding = false;

            if (_targetRigidbody != null)
            {
                _targetRigidbody.isKinematic = _targetWasKinematic;
                _targetRigidbody.useGravity = _targetWasUsingGravity;
            }

            if (_laserbeam.OrNull() != null)
            {
                _laserbeam.StopBeam();
            }

            if (_placementMarker.OrNull() != null)
            {
                _placementMarker.ResetMarker();
            }

            _target = null;
            _targetRigidbody = null;
        }

        /// <summary>
        /// Runs after all Update calls, so it uses this frame's camera pose.
        /// </summary>
        private void LateUpdate()
        {
            if (_target == null)
            {
                return;
            }

            var cameraTransform = _camera.transform;
            // Uses the view direction rather than the object's old position, so turning swings the
            // object around the camera at the same distance.
            var holdPosition = cameraTransform.position + cameraTransform.forward * _holdDistance;
            var holdRotation = cameraTransform.rotation * _rotationRelativeToCamera;

            var previousPosition = _target.transform.position;
            var position = Vector3.Lerp(previousPosition, holdPosition, 1f - Mathf.Exp(-_followSharpness * Time.deltaTime));
            _target.transform.SetPositionAndRotation(position, holdRotation);

            // The object keeps the velocity it is moved with, so it flies on when dropped or spawned.
            if (_targetRigidbody != null && Time.deltaTime > 0f)
            {
                // The velocity comes from the displacement: 0.3 m in 0.02 s gives 15 m/s. The time
                // check avoids dividing by zero when time is paused.
                _targetRigidbody.linearVelocity = (position - previousPosition) / Time.deltaTime;
            }

            if (_laserbeam.OrNull() != null)
            {
                // The beam runs from the tool to a point halfway along the hold distance on the
                // view line.
                _laserbeam.UpdateBeam(transform.position, cameraTransform.position + cameraTransform.forward * (_holdDistance * 0.5f));
            }
        }
    }
}
