/*
 * Lets the owning player grab a networked physics object they are looking at and hold it with the
 * laser pointer while the primary action stays down. Look-at broadcasts pick the candidate, and
 * Update decides when to grab and when to drop. Grab asks the server to give the grabber
 * ownership, and Drop asks to release it. Both broadcast a message with the object.
 */
using FireworksMania.Common;
using FireworksMania.Core.Interactions;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using FireworksMania.Input;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Interactions.Tools
{
    /// <summary>
    /// Holding the primary action on a physics object grabs it with the laser pointer: it follows
    /// the view, physics still acting on it, until the action is released. The grabbing player
    /// owns the object while it is held, so its movement reaches the other players.
    /// </summary>
    public class PhysicsTool : BaseTool
    {
        [SerializeField] private float _maxGrabDistance = 25f;

        private LaserPointer _laserPointer;
        private Rigidbody _lookingAtRigidbody;
        private NetworkObject _grabbedNetworkObject;

        private void Awake()
        {
            _laserPointer = GetComponent<LaserPointer>();
            Preconditions.CheckNotNull(_laserPointer, this);
        }

        /// <summary>
        /// Only the owning client listens to look-at events, so remote copies of the tool never
        /// pick targets.
        /// </summary>
        public override void Enable()
        {
            if (IsOwner)
            {
                Messenger.AddListener<MessengerEventPlayerLookAtObjects>(OnPlayerLookAtObjects);
            }

            base.Enable();
        }

        public override void Disable()
        {
            if (IsOwner)
            {
                Messenger.RemoveListener<MessengerEventPlayerLookAtObjects>(OnPlayerLookAtObjects);
                _lookingAtRigidbody = null;
                // Drops any held object, so disabling the tool never leaves something stuck in the
                // view.
                Drop();
            }

            base.Disable();
        }

        private void OnPlayerLookAtObjects(MessengerEventPlayerLookAtObjects args)
        {
            // Cleared first, so looking at nothing or at nothing grabbable leaves no stale
            // candidate.
            _lookingAtRigidbody = null;
            if (args.GameObjects == null)
            {
                return;
            }

            foreach (var lookAtGameObject in args.GameObjects)
            {
                // Uses the collider's attached rigidbody, so a child collider resolves to its
                // parent body. Destroyed entries are skipped through OrNull.
                var attachedRigidbody = lookAtGameObject.OrNull()?.GetComponent<Collider>()?.attachedRigidbody;
                if (attachedRigidbody != null && CanGrab(attachedRigidbody))
                {
                    _lookingAtRigidbody = attachedRigidbody;
                    return;
                }
            }
        }

        private bool CanGrab(Rigidbody target)
        {
            var networkObject = target.GetComponent<NetworkObject>();
            // Only non-player networked objects that are not already picked up and lie within
            // reach are accepted. The distance is measured from the tool.
            return networkObject != null && !networkObject.IsPlayerObject && target.GetComponent<IsPickedUp>() == null &&
                   Vector3.Distance(transform.position, target.transform.position) <= _maxGrabDistance;
        }

        private void Update()
        {
            if (!IsOwner)
            {
                return;
            }

            // `is null` tests the plain reference, while Unity's `==` is also true for a destroyed
            // object. So this branch means nothing was grabbed, and the next one catches a held
            // object that has since been destroyed.
            if (_grabbedNetworkObject is null)
            {
                if (InputManager.Instance.PrimaryActionTriggered && _lookingAtRigidbody != null)
                {
                    Grab(_lookingAtRigidbody);
                }
            }
            else if (_grabbedNetworkObject == null || !InputManager.Instance.PrimaryActionPressed)
            {
                Drop();
            }
        }

        private void Grab(Rigidbody target)
        {
            _grabbedNetworkObject = target.GetComponent<NetworkObject>();
            // Ownership is requested before the laser takes the object, so this client's movement
            // can be sent to others once the server grants it.
            ChangeGrabbedObjectOwnershipServerRpc(_grabbedNetworkObject.NetworkObjectId, true);
            _laserPointer.Grab(target.gameObject, false);
            Messenger.Broadcast(new MessengerEventPhysicsToolGrabbedGameObject(target.gameObject));
        }

        private void Drop()
        {
            // A held object that was destroyed (erased, exploded) is dropped too.
            if (_grabbedNetworkObject is null)
            {
                return;
            }

            _laserPointer.Drop();
            // A destroyed object gives null here. No release is then requested, and the drop
            // message carries null.
            var droppedGameObject = _grabbedNetworkObject != null ? _grabbedNetworkObject.gameObject : null;
            if (droppedGameObject != null)
            {
                ChangeGrabbedObjectOwnershipServerRpc(_grabbedNetworkObject.NetworkObjectId, false);
            }

            _grabbedNetworkObject = null;
            Messenger.Broadcast(new MessengerEventPhysicsToolDroppedGameObject(droppedGameObject));
        }

        [ServerRpc]
        private void ChangeGrabbedObjectOwnershipServerRpc(ulong networkObjectId, bool isGrabbed, ServerRpcParams serverRpcParams = default)
        {
            // Unknown ids, such as a despawned object, and player objects are ignored.
            if (!NetworkManager.SpawnManager.SpawnedObjects.TryGetValue(networkObjectId, out var networkObject) || networkObject.IsPlayerObject)
            {
                return;
            }

            var senderClientId = serverRpcParams.Receive.SenderClientId;
            if (isGrabbed)
            {
                networkObject.ChangeOwnership(senderClientId);
            }
            else if (networkObject.OwnerClientId == senderClientId)
            {
                networkObject.RemoveOwnership();
            }
        }
    }
}
