/*
 * Lets the local player pick up a networked Rigidbody in front of the camera, carry and rotate it
 * at a hold point, and drop or throw it, with the server arbitrating ownership. Pickup sends the
 * object's network id to the server. The server checks the object, hands ownership to the
 * requesting client, and starts the local pickup on both server and requester through a targeted
 * client RPC. A coroutine eases the object into place and saves its physics settings and layers,
 * and each LateUpdate then pins it to the hold point. Drop and Throw go back through the server,
 * which returns ownership, restores the settings on both ends and applies any throw impulse.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FireworksMania.Common;
using FireworksMania.Core.Behaviors;
using FireworksMania.Core.Interactions;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Interactions
{
    public class ObjectPickup : NetworkBehaviour
    {
        [SerializeField]
        private Transform _holdPosition;
        /// <summary>
        /// Throwing force grows from the default toward the maximum by the increase speed per
        /// second while IncreaseThrowingForce is being called.
        /// </summary>
        private float _defaultThrowingForce = 5;
        private float _throwingForceIncreaseSpeed = 50;
        private float _maxThrowingForce = 80;

        [SerializeField]
        private Vector3 _rotationInput = Vector3.zero;
        private float _rotationTollerance = 0.5f;
        private float _rotationSenstivity = 0.1f;
        private Quaternion _desiredRotation = Quaternion.identity;

        [SerializeField]
        private LayerMask _holdLayerMask;
        /// <summary>
        /// Layer index derived from _holdLayerMask in Awake, applied to the held object and all its
        /// children while carried.
        /// </summary>
        private int _holdLayerMaskInteger;
        private float _currentThrowingForce;

        private Vector3 _vector3Zero = Vector3.zero;
        private float _maxHoldDistance = 1.7f;
        private float _pickUpAnimationSpeedInSeconds = 0.05f;

        private Rigidbody _grabbedRigidbody;

        private bool _grabbedRigidbodyWasKinematic;
        private bool _grabbedRigidbodyWasUsingGravity;
        private RigidbodyInterpolation _grabbedRigidbodyInitialInterpolationSetting;

        /// <summary>
        /// Held object's rotation relative to the camera, so that without rotation input the object
        /// turns with the player's view.
        /// </summary>
        private Quaternion _grabbedRigidbodyRotationDifference;
        private int _grabbedRigidbodyOriginalLayerMaskInteger;
        /// <summary>
        /// Each child's own layer, recorded at pickup so children whose layers differ from the root
        /// can be put back on release.
        /// </summary>
        private readonly Dictionary<GameObject, int> _grabbedRigidbodyOriginalLayers = new Dictionary<GameObject, int>();

        /// <summary>
        /// Non-null while the pickup animation runs, and LateUpdate leaves the object alone until
        /// it clears.
        /// </summary>
        private Coroutine _pickUpCoroutine;
        private Camera _camera;

        public bool IsHoldingObject { get; internal set; }
        public Rigidbody HoldRigidbody => _grabbedRigidbody;

        /// <summary>
        /// Fraction of the maximum force, e.g. the default 5 / 80 = 0.0625 right after pickup and
        /// 1.0 at full charge.
        /// </summary>
        public float RelativeThrowingForce => _currentThrowingForce / _maxThrowingForce;

        private void Awake()
        {
            _camera = CameraManager.Instance.MainCamera;
            Preconditions.CheckNotNull(_camera, this);
            Preconditions.CheckNotNull(_holdPosition, this);

            // Converts the mask bit to a layer index, which works for a mask with a single layer
            // set, e.g. a value of 256 gives log2 = 8.
            _holdLayerMaskInteger = (int)Mathf.Log(_holdLayerMask.value, 2);
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            if (!IsOwner)
            {
                // Only the owning player's instance runs the per-frame carry logic.
                enabled = false;
                return;
            }
        }

        private void LateUpdate()
        {
            if (!IsOwner) return;

            ValidateIsHoldingObject();

            if (IsHoldingObject && !IsPickUpCoroutineRunning())
            {
                UpdatePickedUpObject();
            }
        }

        private void ValidateIsHoldingObject()
        {
            //ensure that its always in sync
            if (_grabbedRigidbody == null && IsHoldingObject)
            {
                // A held object that was destroyed leaves the flag set, so this path clears the
                // state and resets the force display.
                Drop(Vector3.zero);
            }
        }

        private void UpdatePickedUpObject()
        {
            var pickupWorldPosition = GetPickupWorldPosition();
            // Dropping once the object drifts more than 1.7 units from the hold point keeps it
            // from being held through walls or after being pushed away.
            if (Vector3.Distance(pickupWorldPosition, _grabbedRigidbody.transform.position) > _maxHoldDistance)
            {
                Drop(Vector3.zero);
                return;
            }

            // Applies the frame's roll, pitch and yaw about the camera's own axes, with yaw
            // negated, on top of the current rotation.
            var targetRotation =
                Quaternion.AngleAxis(_rotationInput.z, _camera.transform.forward)
                * Quaternion.AngleAxis(_rotationInput.y, _camera.transform.right)
                * Quaternion.AngleAxis(-_rotationInput.x, _camera.transform.up)
                * _desiredRotation;

            var playerLookRotation = _camera.transform.rotation * _grabbedRigidbodyRotationDifference;
            _desiredRotation = _rotationInput != _vector3Zero ? targetRotation : playerLookRotation;

            _rotationInput = _vector3Zero;

            // The offset is stored again after each frame so a manual rotation stays in place as
            // the player looks around.
            _grabbedRigidbodyRotationDifference = Quaternion.Inverse(_camera.transform.rotation) * _desiredRotation;

            _grabbedRigidbody.position = pickupWorldPosition; //keep object position at HoldPos
            _grabbedRigidbody.rotation = _desiredRotation.normalized;
            // Kept kinematic each frame so physics does not move the object away from the hold
            // point.
            _grabbedRigidbody.isKinematic = true;
        }

        public void Pickup(Rigidbody lookingAtRigidbody)
        {
            // Reach is checked against the hold point, not the camera, using the same 1.7 unit
            // limit as the carry loop.
            if (IsObjectWithinReach(lookingAtRigidbody.transform) == false)
            {
                Debug.Log($"Cannot pickup '{lookingAtRigidbody.name}' too far away sadly");
                return;
            }


            if (lookingAtRigidbody.GetComponent<NetworkObject>() == null)
            {
                Debug.LogError($"Cannot pickup '{lookingAtRigidbody.name}' as it does not have a NetworkObject component");
                return;
            }

            // A host calls the server logic directly, because a server RPC from the server to
            // itself is not needed.
            if (IsServer)
            {
                RequestToPickUpObjectServerOnly(lookingAtRigidbody.GetComponent<NetworkObject>().NetworkObjectId);
            }
            else
            {
                RequestToPickUpObjectServerRpc(lookingAtRigidbody.GetComponent<NetworkObject>().NetworkObjectId);
            }
        }

        private void ActuallyPickUpObject()
        {
            IsHoldingObject = true;
            _pickUpCoroutine = StartCoroutine(PickupCoroutine());
        }

        [ServerRpc(RequireOwnership = true)]
        public void RequestToPickUpObjectServerRpc(ulong objToPickupID, ServerRpcParams serverRpcParams = default)
        {
            RequestToPickUpObjectServerOnly(objToPickupID, serverRpcParams);
        }

        public void RequestToPickUpObjectServerOnly(ulong objToPickupID, ServerRpcParams serverRpcParams = default)
        {
            if (!IsServer)
            {
                Debug.LogError($"Unable to call {nameof(RequestToPickUpObjectServerOnly)} if not {nameof(IsServer)}");
                return;
            }
            // On a direct host call the default parameters are used, so the sender id is 0.
            var senderClientId = serverRpcParams.Receive.SenderClientId;

            var clientRpcParams = new ClientRpcParams
            {
                Send = new ClientRpcSendParams
                {
                    TargetClientIds = new ulong[] { senderClientId }
                }
            };

            NetworkManager.SpawnManager.SpawnedObjects.TryGetValue(objToPickupID, out var objNetworkobject);

            // Rejects unknown ids, player objects, objects without a Rigidbody and objects another
            // player already holds, which carry the IsPickedUp marker.
            if (objNetworkobject == null) return;

            if (objNetworkobject.IsPlayerObject) return;
            if (objNetworkobject.GetComponent<Rigidbody>() == null) return;
            if (objNetworkobject.GetComponent<IsPickedUp>() != null) return;

            // The server records the rigidbody and starts its own pickup too, so it can restore
            // the object when the throw request arrives.
            objNetworkobject.ChangeOwnership(senderClientId);
            _grabbedRigidbody = objNetworkobject.GetComponent<Rigidbody>();
            ActuallyPickUpObject();

            // Sent only to the requesting client, which then starts its own animated pickup.
            PickUpObjectClientRpc(objToPickupID, clientRpcParams);
        }


        [ClientRpc]
        public void PickUpObjectClientRpc(ulong objToPickupID, ClientRpcParams clientRpcParams = default)
        {
            if (_pickUpCoroutine != null)
            {
                // Stops any pickup still running on this instance so only one coroutine drives the
                // object.
                StopCoroutine(_pickUpCoroutine);
                _pickUpCoroutine = null;
            }

            NetworkManager.SpawnManager.SpawnedObjects.TryGetValue(objToPickupID, out var objNetworkobject);
            _grabbedRigidbody = objNetworkobject.GetComponent<Rigidbody>();
            ActuallyPickUpObject();
        }

        private bool IsPickUpCoroutineRunning()
        {
            return _pickUpCoroutine != null;
        }

        private IEnumerator PickupCoroutine()
        {
            // Only the owner animates, moving and turning the object to the hold point over 0.05
            // seconds before settings are captured.
            if (IsOwner) //only animate for local owner
            {
                yield return DOTween.Sequence()
               .Append(_grabbedRigidbody.transform.DOMove(GetPickupWorldPosition(), _pickUpAnimationSpeedInSeconds))
               .Join(_grabbedRigidbody.transform.DORotateQuaternion(_camera.transform.rotation, _pickUpAnimationSpeedInSeconds)) //tween made it smooth
               .WaitForCompletion();

                _grabbedRigidbody.rotation = _camera.transform.rotation;
            }

            // Velocities are cleared only on a dynamic body, because a kinematic body does not
            // accept them.
            _grabbedRigidbodyWasKinematic = _grabbedRigidbody.isKinematic;
            if (_grabbedRigidbodyWasKinematic == false)
            {
                _grabbedRigidbody.linearVelocity = _vector3Zero;
                _grabbedRigidbody.angularVelocity = _vector3Zero;
            }

            _grabbedRigidbodyInitialInterpolationSetting = _grabbedRigidbody.interpolation;
            _grabbedRigidbodyWasUsingGravity = _grabbedRigidbody.useGravity;

            // The offset is taken after the tween, so a freshly picked object starts aligned with
            // the camera.
            _grabbedRigidbodyRotationDifference = Quaternion.Inverse(_camera.transform.rotation) * _grabbedRigidbody.rotation;

            _grabbedRigidbodyOriginalLayerMaskInteger = _grabbedRigidbody.gameObject.layer;
            _grabbedRigidbodyOriginalLayers.Clear();
            // The include-inactive flag also records the layers of disabled children.
            foreach (Transform part in _grabbedRigidbody.GetComponentsInChildren<Transform>(true))
            {
                _grabbedRigidbodyOriginalLayers[part.gameObject] = part.gameObject.layer;
            }

            _grabbedRigidbody.useGravity = false;
            _grabbedRigidbody.freezeRotation = true;
            _grabbedRigidbody.isKinematic = true;
            _grabbedRigidbody.interpolation = RigidbodyInterpolation.Interpolate;

            SetLayerRecursively(_grabbedRigidbody.gameObject.transform, _holdLayerMaskInteger);

            _currentThrowingForce = _defaultThrowingForce;

            TryPlayPickupSound();
            // The marker component is what the server checks to refuse a second pickup of the same
            // object.
            AddIsPickedUpComponent(_grabbedRigidbody);

            // Clearing the handle lets LateUpdate start driving the held object.
            _pickUpCoroutine = null;
        }

        private void SetLayerRecursively(Transform root, int layer)
        {
            root.gameObject.layer = layer;
            foreach (Transform child in root)
            {
                SetLayerRecursively(child, layer);
            }
        }

        public void Rotate(Vector2 rotateAxisDelta)
        {
            // Input at or below 0.5 on an axis is ignored. Otherwise it is scaled by 0.1, e.g. a
            // delta of 10 becomes 1 degree. Horizontal input also clears roll.
            if (Mathf.Abs(rotateAxisDelta.x) > _rotationTollerance)
            {
                _rotationInput.x = rotateAxisDelta.x * _rotationSenstivity;
                _rotationInput.z = 0;
            }

            if (Mathf.Abs(rotateAxisDelta.y) > _rotationTollerance)
            {
                _rotationInput.y = rotateAxisDelta.y * _rotationSenstivity;
            }
        }

        public bool IsObjectWithinReach(Transform target)
        {
            return Vector3.Distance(GetPickupWorldPosition(), target.position) < _maxHoldDistance;
        }
        private Vector3 GetPickupWorldPosition()
        {
            return _holdPosition.position;
        }

        private void TryPlayPickupSound()
        {
            var playSoundOnImpactBehavior = _grabbedRigidbody.GetComponent<PlaySoundOnImpactBehavior>();
            if (playSoundOnImpactBehavior != null)
            {
                playSoundOnImpactBehavior.PlaySingleImpactSound();
            }
        }

        public void IncreaseThrowingForce()
        {
            // At 60 frames per second each call adds about 0.83, so charging from 5 to the clamp
            // at 80 takes about 1.5 seconds.
            var newForce = _currentThrowingForce + (_throwingForceIncreaseSpeed * Time.deltaTime);
            _currentThrowingForce = Mathf.Clamp(newForce, _defaultThrowingForce, _maxThrowingForce);

            Messenger.Broadcast(new MessengerEventPickedUpObjectThrowingForceChanged(RelativeThrowingForce));
        }

        public void Throw()
        {
            if (_grabbedRigidbody != null)
            {
                // The default aim is a point 20 units ahead of the screen centre, measured from
                // the hold point, which corrects for the hold point being offset from the camera.
                var forward = (_camera.ViewportToWorldPoint(Vector3.one * 0.5f) + _camera.transform.forward * 20 - _holdPosition.position).normalized;

                // The ray starts 2 units ahead of the camera, and only solid hits more than 1 unit
                // beyond that start redirect the throw onto the hit point.
                if (Physics.Raycast(_camera.ViewportToWorldPoint(Vector3.one * 0.5f) + _camera.transform.forward * 2, _camera.transform.forward, out var hit))
                {
                    if (hit.distance > 1 && hit.collider.isTrigger == false)
                    {
                        forward = (hit.point - _holdPosition.position).normalized;
                    }
                }

                // The force scales with half the mass, e.g. a force of 5 on a 2 kg body gives an
                // impulse of 5 along the aim.
                var throwForce = forward * (_currentThrowingForce * (_grabbedRigidbody.mass * 0.5f));
                Drop(throwForce);
            }
        }

        [ServerRpc(RequireOwnership = true)]
        public void RequestToThrowPickedUpObjectServerRpc(ulong objToThrowID, Vector3 throwForce, ServerRpcParams serverRpcParams = default)
        {
            var senderClientId = serverRpcParams.Receive.SenderClientId;

            NetworkManager.SpawnManager.SpawnedObjects.TryGetValue(objToThrowID, out var objNetworkobject);

            if (objNetworkobject == null) return;

            // Only the client that currently owns the object may throw it, which stops one player
            // from releasing another player's object.
            if (objNetworkobject.OwnerClientId != senderClientId) return;

            objNetworkobject.RemoveOwnership();
            ActuallyThrowPickedUpObject();
            // The impulse is applied after restoring the settings, because the restore turns
            // kinematic off and an impulse on a kinematic body has no effect.
            objNetworkobject.GetComponent<Rigidbody>().AddForce(throwForce, ForceMode.Impulse);

            var clientRpcParams = new ClientRpcParams
            {
                Send = new ClientRpcSendParams
                {
                    TargetClientIds = new ulong[] { senderClientId }
                }
            };
            ThrowPickedUpObjectClientRpc(clientRpcParams);
        }

        [ClientRpc]
        public void ThrowPickedUpObjectClientRpc(ClientRpcParams clientRpcParams = default)
        {
            ActuallyThrowPickedUpObject();
        }

        private void ActuallyThrowPickedUpObject()
        {
            // Runs on both server and owner. It clears the holding state and broadcasts zero force
            // whether or not an object was held.
            IsHoldingObject = false;
            if (_grabbedRigidbody != null)
            {
                RestoreSettingsOnGrabbedRigidbody();
                RemoveIsPickedUpComponent(_grabbedRigidbody);
                _grabbedRigidbody = null;
            }

            Messenger.Broadcast(new MessengerEventPickedUpObjectThrowingForceChanged(0));
        }

        private void RemoveIsPickedUpComponent(Rigidbody rigidbody)
        {
            if (rigidbody.gameObject.OrNull() != null)
            {
                var isPickedUpObject = rigidbody.gameObject.GetComponent<IsPickedUp>();
                if (isPickedUpObject.OrNull() != null)
                {
                    Destroy(isPickedUpObject);
                }
            }
        }

        private void AddIsPickedUpComponent(Rigidbody rigidbody)
        {
            rigidbody.gameObject.AddComponent<IsPickedUp>();
        }

        public void Drop(Vector3 throwForce)
        {
            IsHoldingObject = false;
            if (_grabbedRigidbody != null)
            {
                // Releasing goes through the server so ownership and the impulse are handled
                // there. A zero vector is a plain drop.
                RequestToThrowPickedUpObjectServerRpc(_grabbedRigidbody.GetComponent<NetworkObject>().NetworkObjectId, throwForce);
            }
            else
            {
                ActuallyThrowPickedUpObject();
            }
        }

        private void RestoreSettingsOnGrabbedRigidbody()
        {
            _grabbedRigidbody.useGravity = _grabbedRigidbodyWasUsingGravity;
            _grabbedRigidbody.freezeRotation = false;
            _grabbedRigidbody.isKinematic = false;
            _grabbedRigidbody.interpolation = _grabbedRigidbodyInitialInterpolationSetting;
            // Every part first gets the root's original layer, then each part recorded at pickup
            // that still exists gets its own saved layer back.
            SetLayerRecursively(_grabbedRigidbody.gameObject.transform, _grabbedRigidbodyOriginalLayerMaskInteger);
            foreach (var part in _grabbedRigidbodyOriginalLayers)
            {
                if (part.Key != null)
                {
                    part.Key.layer = part.Value;
                }
            }
        }
    }
}
