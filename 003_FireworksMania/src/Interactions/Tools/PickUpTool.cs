/*
 * Lets the owning player pick up, rotate, throw and drop networked physics objects they are
 * looking at, with input polled every frame in Update. Look-at messages feed
 * OnLookingAtGameObjectsChanged, which keeps the first eligible object (checked by
 * CanPickUpObject) in _currentLookingAtGameObject and toggles the dynamic pickup tooltip on it.
 * TryPickUpObject then passes that object's Rigidbody to ObjectPickup, which owns the holding
 * state. UserRotation broadcasts a player rotation-lock request whenever it changes. Listeners are
 * added only on the owner in OnNetworkSpawn and removed in OnDestroy.
 */
using FireworksMania.Common;
using FireworksMania.Core;
using FireworksMania.Core.Behaviors;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using FireworksMania.Input;
using FireworksMania.ScriptableObjects;
using System;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Interactions.Tools
{
    public class PickUpTool : BaseTool
    {
        [Header("General")]
        [SerializeField] private ObjectPickup _objectPickup;
        [SerializeField] private IgniteTool _igniteTool;
        /// <summary>
        /// Compared with rigidbody.mass using &lt;=, so a body of mass exactly 20 can still be
        /// picked up while 20.1 cannot. It is not serialized, so the limit is fixed unless code
        /// changes it.
        /// </summary>
        private float _maxPickupWeight = 20f;

        [Header("Tooltips")]
        [SerializeField] private TooltipMetadata _tooltipIgnite;
        [SerializeField] private TooltipMetadata _tooltipThrow;
        [SerializeField] private TooltipMetadata _tooltipPickup;
        [SerializeField] private TooltipMetadata _tooltipBeginRotate;
        [SerializeField] private TooltipMetadata _tooltipRotate;

        /// <summary>
        /// Last object that passed CanPickUpObject under the player's view; TryPickUpObject reads
        /// it and the pickup tooltip is attached to it. Null when nothing eligible is in view.
        /// </summary>
        private GameObject _currentLookingAtGameObject;
        /// <summary>
        /// Backing field for UserRotation; assign through the property so the lock-request
        /// broadcast fires on each change.
        /// </summary>
        private bool _userRotation;

        private void Awake()
        {
            AnimateOnEnable = false;
        }

        private void Start()
        {
            // Missing references are only logged here; the component stays enabled.
            if (_objectPickup == null)
            {
                Debug.LogError($"Missing ObjectPickup", this);
            }

            if (_igniteTool == null)
            {
                Debug.LogError($"Missing IgniteTool", this);
            }
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            // Non-owner instances disable themselves and never subscribe, so only the owner's copy
            // reacts to look-at and menu messages.
            if (IsOwner == false)
            {
                enabled = false;
                return;
            }

            Messenger.AddListener<MessengerEventPlayerLookAtObjects>(OnPlayerLookAtObjects);
            Messenger.AddListener<MessengerEventToolMenuItemSelected>(OnToolMenuItemSelected);
        }

        public override void Enable()
        {
            // Starts from a clean tooltip state; the throw and rotate hints appear only after
            // TryPickUpObject succeeds.
            _tooltipIgnite.Hide();
            _tooltipPickup.Hide();
            _tooltipThrow.Hide();
            _tooltipBeginRotate.Hide();
            _tooltipRotate.Hide();
            base.Enable();
        }

        public override void Disable()
        {
            // Dropping runs first, then passing null hides the pickup tooltip on the current
            // target and forgets it.
            TryDropObject();
            OnLookingAtGameObjectsChanged(null); // Clear tooltips
            base.Disable();
        }

        private void Update()
        {
            if (IsOwner == false)
            {
                return;
            }

            // Rotation input is applied before the button checks, so rotation set in the previous
            // frame is honoured this frame.
            if (UserRotation)
            {
                _objectPickup.Rotate(InputManager.Instance.RotateAxisDelta);
            }

            // Order matters: pressing interact while holding starts rotation and returns, so the
            // throw and destroyed-body checks are skipped that frame. Pressing interact with
            // nothing held picks up instead, so a second press on a later frame is what begins
            // rotation.
            if (InputManager.Instance.InteractActionTriggered && _objectPickup.IsHoldingObject)
            {
                UserRotation = true;
                _tooltipBeginRotate.Hide();
                _tooltipRotate.Show();
                return;
            }

            if (InputManager.Instance.InteractActionCanceled && _objectPickup.IsHoldingObject)
            {
                UserRotation = false;
                _tooltipBeginRotate.Show();
                _tooltipRotate.Hide();
                return;
            }

            if (InputManager.Instance.InteractActionTriggered && !_objectPickup.IsHoldingObject)
            {
                TryPickUpObject();
                return;
            }

            // Holding the secondary button charges throw force every frame; releasing it throws
            // with the accumulated force.
            if (InputManager.Instance.SecondaryActionPressed && _objectPickup.IsHoldingObject)
            {
                _objectPickup.IncreaseThrowingForce();
            }

            if (InputManager.Instance.SecondaryActionCanceled && _objectPickup.IsHoldingObject)
            {
                TryThrowObject();
            }

            // Check if HoldRigidbody was destroyed
            if (_objectPickup.HoldRigidbody.OrNull() == null && UserRotation)
            {
                // Only checked while rotating; dropping resets the tooltips and sets UserRotation
                // false, which broadcasts the rotation-lock release.
                TryDropObject();
            }
        }

        private void TryPickUpObject()
        {
            if (_currentLookingAtGameObject.OrNull() == null)
            {
                return;
            }

            // The stored object was taken from the attached Rigidbody's gameObject, so the
            // Rigidbody is looked up on that object itself.
            Rigidbody rigidbody = _currentLookingAtGameObject.GetComponent<Rigidbody>();
            if (rigidbody.OrNull() != null)
            {
                _objectPickup.Pickup(rigidbody);
                // OnToolMenuItemSelected ignores the None type, so this broadcast does not drop
                // the object just picked up.
                Messenger.Broadcast(new MessengerEventToolMenuItemSelected(MessengerEventToolMenuItemSelected.ToolMenuItemType.None)); // Close the menu

                _tooltipThrow.Show();
                _tooltipBeginRotate.Show();

                // Update ignite tool, if object can be ignited
                if (CanBeIgnited(rigidbody.gameObject, out var _))
                {
                    if (_igniteTool.IsEnabled == false)
                    {
                        _igniteTool.Enable();
                    }

                    _igniteTool.SetFallbacklTarget(rigidbody.transform);
                }
                else
                {
                    _igniteTool.Disable();
                }
            }
        }

        /// <summary>
        /// True when the object itself carries an IIgnitable component; the component is returned
        /// through the out parameter.
        /// </summary>
        private bool CanBeIgnited(GameObject objectToTryIgnite, out IIgnitable ignitable)
        {
            ignitable = objectToTryIgnite.GetComponent<IIgnitable>();
            return ignitable is not null;
        }

        /// <summary>
        /// Rejects in this order: null object, object with IUseable, object whose
        /// IIgnorePickUpBehavior says ignore, already holding or out of reach, no attached
        /// Rigidbody, Rigidbody without a NetworkBehaviour, mass above the limit. For example a
        /// 25-mass networked crate within reach returns false with objectRigidBody left null.
        /// </summary>
        private bool CanPickUpObject(GameObject objectToTryPickUp, out Rigidbody objectRigidBody)
        {
            objectRigidBody = null;

            if (objectToTryPickUp.OrNull() == null)
            {
                return false;
            }

            var gameObjectOperation = objectToTryPickUp.GetComponent<IUseable>();
            var ignorePickup = objectToTryPickUp.GetComponent<IIgnorePickUpBehavior>();

            if (gameObjectOperation is not null || (ignorePickup is not null && ignorePickup.ShouldBeIgnored))
            {
                return false;
            }

            if (_objectPickup.IsHoldingObject == false && _objectPickup.IsObjectWithinReach(objectToTryPickUp.transform))
            {
                // attachedRigidbody resolves a child collider to the body it belongs to, so
                // looking at a sub-part selects the whole body.
                Rigidbody rigidbodyOfObjectToPickUp = objectToTryPickUp.GetComponent<Collider>()?.attachedRigidbody;
                if (rigidbodyOfObjectToPickUp == null)
                {
                    return false;
                }

                if (rigidbodyOfObjectToPickUp.GetComponent<NetworkBehaviour>() == null)
                {
                    // Is not a network object, tool are not allowed to pick up
                    return false;
                }

                if (rigidbodyOfObjectToPickUp.mass <= _maxPickupWeight)
                {
                    objectRigidBody = rigidbodyOfObjectToPickUp;
                    return true;
                }
            }

            return false;
        }

        private void OnPlayerLookAtObjects(MessengerEventPlayerLookAtObjects args)
        {
            // Messages arriving while this tool is inactive are ignored, so pickup tooltips only
            // appear while the tool is in use.
            if (isActiveAndEnabled == false)
            {
                return;
            }

            OnLookingAtGameObjectsChanged(args.GameObjects);
        }

        /// <summary>
        /// Array order decides the target: the first non-null, non-static object passing
        /// CanPickUpObject wins. If it is already the current target nothing is broadcast;
        /// otherwise the old tooltip is hidden and the new one shown. If no entry qualifies, the
        /// current target is hidden and cleared.
        /// </summary>
        private void OnLookingAtGameObjectsChanged(GameObject[] lookAtGameObjects)
        {
            if (lookAtGameObjects == null)
            {
                // The hide message carries the current target, which may already be null.
                Messenger.Broadcast(new MessengerEventTooltipDynamic(_tooltipPickup, _currentLookingAtGameObject, false));
                _currentLookingAtGameObject = null;
                return;
            }

            foreach (var newLookingAtGameObject in lookAtGameObjects)
            {
                if (newLookingAtGameObject == null || newLookingAtGameObject.isStatic ||
                    CanPickUpObject(newLookingAtGameObject, out var objectRigidBody) == false)
                {
                    continue;
                }

                if (objectRigidBody.gameObject == _currentLookingAtGameObject)
                {
                    return;
                }

                if (_currentLookingAtGameObject != null)
                {
                    Messenger.Broadcast(new MessengerEventTooltipDynamic(_tooltipPickup, _currentLookingAtGameObject, false));
                }

                _currentLookingAtGameObject = objectRigidBody.gameObject;
                Messenger.Broadcast(new MessengerEventTooltipDynamic(_tooltipPickup, _currentLookingAtGameObject, true));
                return;
            }

            if (_currentLookingAtGameObject != null)
            {
                Messenger.Broadcast(new MessengerEventTooltipDynamic(_tooltipPickup, _currentLookingAtGameObject, false));
                _currentLookingAtGameObject = null;
            }
        }

        private void OnToolMenuItemSelected(MessengerEventToolMenuItemSelected arg)
        {
            if (isActiveAndEnabled == false)
            {
                return;
            }

            // Any selection other than None drops the held object.
            if (arg.Type != MessengerEventToolMenuItemSelected.ToolMenuItemType.None)
            {
                // Any other item than "None" has been selected from the UI menu, drop any held object
                TryDropObject();
            }
        }

        private void TryDropObject()
        {
            if (_objectPickup != null)
            {
                // Drops with zero velocity; tooltips and rotation are reset even if nothing was
                // held.
                _objectPickup.Drop(Vector3.zero);
                _tooltipIgnite.Hide();
                _tooltipThrow.Hide();
                _tooltipBeginRotate.Hide();
                _tooltipRotate.Hide();
                UserRotation = false;
            }
        }

        private void TryThrowObject()
        {
            // Same reset as a drop, but the object leaves with the force charged by
            // IncreaseThrowingForce.
            _objectPickup.Throw();
            _tooltipIgnite.Hide();
            _tooltipThrow.Hide();
            _tooltipBeginRotate.Hide();
            _tooltipRotate.Hide();
            UserRotation = false;
        }

        public override void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventPlayerLookAtObjects>(OnPlayerLookAtObjects);
            Messenger.RemoveListener<MessengerEventToolMenuItemSelected>(OnToolMenuItemSelected);
            
            base.OnDestroy();
        }

        private bool UserRotation
        {
            get => _userRotation;
            set
            {
                // Broadcasting only on a real change keeps repeated false assignments from drop
                // and throw from sending extra lock requests.
                if (_userRotation != value)
                {
                    _userRotation = value;
                    Messenger.Broadcast(new MessengerEventPlayerLockRotationRequest(value));
                }
            }
        }
    }
}
