/*
 * Lets the owning player light things by aiming an attached torch at an ignitable object and
 * holding the primary action. Look events broadcast through Messenger select the first enabled
 * IIgnitable whose ignite position is within reach. That object is highlighted and made the torch
 * target, and otherwise the torch falls back to a target set from outside. The torch's on/off
 * state is a NetworkVariable that only the owner writes. Its change callback switches the torch on
 * every client.
 */
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using FireworksMania.ScriptableObjects;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Interactions.Tools {
    public class IgniteTool : BaseTool {
        [SerializeField] private TorchTool _activeTorchTool = null;
        /// <summary>
        /// Reach in world units, measured to the ignitable's IgnitePositionTransform, not to the
        /// looked-at object itself.
        /// </summary>
        private float _maxInteractDistance = 2.5f;
        private Transform _fallBackTarget;
        private NetworkVariable<bool> _torchToolTurnedOn =
            new(false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);

        [Header("Tooltips")] 
        public TooltipMetadata IgniteToolTip;

        private void Awake() {
            Preconditions.CheckNotNull(_activeTorchTool, this);
        }

        public override void OnNetworkSpawn() {
            base.OnNetworkSpawn();
            _torchToolTurnedOn.OnValueChanged += (previousValue, newValue) => { SetTorchToolState(newValue); };

            // Only a true value is applied on spawn. A false value leaves the torch in whatever
            // state it already has.
            if (_torchToolTurnedOn.Value) {
                SetTorchToolState(_torchToolTurnedOn.Value);
            }
        }

        public override void Enable() {
            if (IsOwner) {
                Messenger.AddListener<MessengerEventPlayerLookAtObjects>(OnPlayerLookAtObjects);
            }

            base.Enable();
        }

        /// <summary>
        /// The fallback is cleared before the reset, so the torch ends with no target and the
        /// tooltip is hidden. Writing false also turns the torch off on every client.
        /// </summary>
        public override void Disable() {
            if (IsOwner) {
                IgniteToolTip.Hide();
                _fallBackTarget = null;
                _torchToolTurnedOn.Value = false;
                OnLookingAtGameObjectsChanged(null);
                Messenger.RemoveListener<MessengerEventPlayerLookAtObjects>(OnPlayerLookAtObjects);
            }

            base.Disable();
        }

        public void SetFallbacklTarget(Transform target) {
            _fallBackTarget = target;
        }

        private void OnPlayerLookAtObjects(MessengerEventPlayerLookAtObjects args) {
            OnLookingAtGameObjectsChanged(args.GameObjects);
        }

        /// <summary>
        /// Every call starts by resetting to the fallback target. The first qualifying object wins
        /// and stops the scan, and if nothing qualifies the torch keeps the fallback.
        /// </summary>
        private void OnLookingAtGameObjectsChanged(GameObject[] lookAtGameObjects) {
            ResetTarget();

            if (lookAtGameObjects == null) {
                return;
            }

            foreach (var lookAtGameObject in lookAtGameObjects) {
                if (lookAtGameObject.OrNull() == null) {
                    continue;
                }

                var haveIgnitableComponent =
                    lookAtGameObject.GetComponent<FireworksMania.Core.Behaviors.Fireworks.Parts.IIgnitable>();

                if (haveIgnitableComponent != null && haveIgnitableComponent.Enabled &&
                    haveIgnitableComponent.IgnitePositionTransform.OrNull() != null &&
                    IsWithinReach(haveIgnitableComponent.IgnitePositionTransform)) {
                    Messenger.Broadcast(
                        new MessengerEventStartHighlightObject(lookAtGameObject,
                            ObjectHighlightManager.HighlightColor.White));
                    _activeTorchTool.SetTarget(lookAtGameObject.transform);
                    IgniteToolTip.Show();
                    return;
                }
            }
        }

        /// <summary>
        /// With a fallback set, the tooltip is left as it was, so it can stay visible while aiming
        /// at the fallback.
        /// </summary>
        private void ResetTarget() {
            Messenger.Broadcast(new MessengerEventStopHighlightObject(null));
            _activeTorchTool.SetTarget(_fallBackTarget);
            if (_fallBackTarget == null) {
                IgniteToolTip.Hide();
            }
        }

        private bool IsWithinReach(Transform target) {
            return Vector3.Distance(transform.position, target.position) <= _maxInteractDistance;
        }

        /// <summary>
        /// Holding the primary action keeps the torch on, and releasing it turns it off. The checks
        /// compare against the torch's actual state, not the NetworkVariable.
        /// </summary>
        private void Update() {
            if (!IsOwner) return;

            if (Input.InputManager.Instance.PrimaryActionPressed && !_activeTorchTool.IsTurnedOn) {
                _torchToolTurnedOn.Value = true;
                return;
            }

            if (!Input.InputManager.Instance.PrimaryActionPressed && _activeTorchTool.IsTurnedOn) {
                _torchToolTurnedOn.Value = false;
            }
        }

        private void SetTorchToolState(bool turnedOn) {
            if (turnedOn) {
                _activeTorchTool.TurnOn();
            }
            else {
                _activeTorchTool.TurnOff();
            }
        }
    }
}
