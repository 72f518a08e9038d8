/*
 * Lets the owning player chain fuse connections between fuse connection points and pick the fuse
 * type used for new ones. Look events broadcast through Messenger choose the point under the
 * crosshair. Each frame, Update reads input: the primary action first selects a source point and
 * then spawns a connection from that source to each later point via FireworksManager. The
 * secondary action clears the selection, or removes every connection of the looked-at fuse. The
 * selected type index is a NetworkVariable that only the owner writes. Its change callback updates
 * the label and materials on every client.
 */
using System;
using System.Linq;
using DarkTonic.MasterAudio;
using FireworksMania.Common;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Behaviors.FiringSystem;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Tools;
using FireworksMania.Core.Utilities;
using FireworksMania.ScriptableObjects;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace FireworksMania.Interactions.Tools {
    public class FuseConnectionTool : BaseTool, IFuseConnectionTool {
        [Header("UI")] [SerializeField] private TMP_Text _fuseTypeText;

        [Header("Sounds")] [SerializeField, SoundGroup]
        private string _fuseConnectionStripSound;
        [SerializeField, SoundGroup]
        private string _fuseTypeSelectedSound;

        [Header("Common")]
        [SerializeField]
        private Transform _fuseConnectionPointAtTool;
        [SerializeField, Obsolete("Moved to FireworksManager")]
        private FireworksMania.Fireworks.Parts.FuseConnection _fuseConnectionPrefab;
        /// <summary>
        /// Point under the crosshair within reach; null when nothing valid is targeted.
        /// </summary>
        private IFuseConnectionPoint _currentLookingAtFuseConnectionPoint;
        /// <summary>
        /// Start of the next connection. It is not cleared by Disable, so Enable checks it again.
        /// </summary>
        private IFuseConnectionPoint _currentSourceFuseConnectionPoint;
        /// <summary>
        /// Starts at 2 and is clamped when used. With two types, SetFuseConnection shows index 1,
        /// and the owner's first Update writes 1 back.
        /// </summary>
        private NetworkVariable<int> _selectedFuseConnectionTypeIndex =
            new(2, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
        [SerializeField] private FuseConnectionMetadata[] _fuseConnectionTypes;
        [SerializeField] private FuseConnectionMetadata _electricFuseConnectionType;
        private FuseConnectionMetadata _currentFuseConnectionType;
        [SerializeField] private LineRenderer _fuseToToolLineRenderer;
        [SerializeField] private Renderer _toolTipRenderer;
        /// <summary>
        /// Reach in world units, measured from this tool's position to the target object's
        /// position.
        /// </summary>
        private float _maxInteractDistance = 5f;

        public GameObject CurrentGameObject => gameObject;

        private void Start() {
            Preconditions.CheckNotNull(_fuseTypeText, this);
            Preconditions.CheckNotNull(_fuseToToolLineRenderer, this);
            Preconditions.CheckNotNull(_fuseConnectionTypes, this);
            Preconditions.CheckNotNull(_electricFuseConnectionType, this);

            if (_fuseConnectionTypes.Length == 0) {
                Debug.LogError("Yo, we are missing some FuseConnectionMetadata here", this);
            }
        }

        /// <summary>
        /// Subscribing before the initial SetFuseConnection call means both the value on spawn and
        /// later owner changes set the label and materials on this client.
        /// </summary>
        public override void OnNetworkSpawn() {
            base.OnNetworkSpawn();
            _selectedFuseConnectionTypeIndex.OnValueChanged +=
                (prevValue, newValue) => { SetFuseConnection(newValue); };

            SetFuseConnection(_selectedFuseConnectionTypeIndex.Value);
            _fuseToToolLineRenderer.enabled = false;
        }

        [Header("Tooltips")]
        public TooltipMetadata BeginConnectFuseTooltip;
        public TooltipMetadata CancelConnectFuseTooltip;
        public TooltipMetadata DetachConnectedFusesToolTip;
        public TooltipMetadata SwitchFuseTypeToolTip;

        /// <summary>
        /// Non-owners skip the subscriptions, the broadcast and the static flag, and only run the
        /// base enable.
        /// </summary>
        public override void Enable() {
            if (IsOwner) {
                Messenger.AddListener<MessengerEventPlayerLookAtObjects>(OnPlayerLookAtObjects);
                Messenger.Broadcast(new MessengerEventFuseConnectionToolEnableChanged(this, true));
                FuseConnectionPoint.IsFuseConnectionToolEnabled = true;

                // A source kept from before the last Disable stays selected only if its fuse is
                // still unused and unignited. Otherwise the selection and the line are dropped.
                if (_currentSourceFuseConnectionPoint != null &&
                    !_currentSourceFuseConnectionPoint.Fuse.IsUsed &&
                    !_currentSourceFuseConnectionPoint.Fuse.IsIgnited) {
                    CancelConnectFuseTooltip.Show();
                }
                else {
                    CancelConnectFuseTooltip.Hide();
                    ClearSelection();
                }

                SwitchFuseTypeToolTip.Show();
            }

            base.Enable();
        }

        public override void Disable() {
            if (IsOwner) {
                Messenger.RemoveListener<MessengerEventPlayerLookAtObjects>(OnPlayerLookAtObjects);
                Messenger.Broadcast(new MessengerEventFuseConnectionToolEnableChanged(this, false));
                FuseConnectionPoint.IsFuseConnectionToolEnabled = false;
                BeginConnectFuseTooltip.Hide();
                CancelConnectFuseTooltip.Hide();
                DetachConnectedFusesToolTip.Hide();
                SwitchFuseTypeToolTip.Hide();
                // Passing null runs the empty-input path, which clears the target and its
                // highlight and hides the begin and detach tooltips.
                OnLookingAtGameObjectsChanged(null);
            }

            base.Disable();
        }

        private void OnPlayerLookAtObjects(MessengerEventPlayerLookAtObjects args) {
            OnLookingAtGameObjectsChanged(args.GameObjects);
        }

        private bool IsWithinReach(GameObject target) {
            return Vector3.Distance(transform.position, target.transform.position) <= _maxInteractDistance;
        }

        /// <summary>
        /// Scans the looked-at objects in order and keeps the first non-static one that has a fuse
        /// connection point within reach. Each earlier candidate without one resets the target.
        /// Null or static entries are skipped without a reset, so if every entry is null or static,
        /// the previous target stays.
        /// </summary>
        private void OnLookingAtGameObjectsChanged(GameObject[] lookingAtObjects) {
            if (lookingAtObjects == null || lookingAtObjects.Length == 0) {
                ResetTarget();
                UpdateTooltips();
                return;
            }

            foreach (var lookAtGameObject in lookingAtObjects) {
                if (lookAtGameObject.OrNull() == null || lookAtGameObject.isStatic) continue;

                var haveFuseConnectionPoint =
                    lookAtGameObject?.GetComponent<IHaveFuseConnectionPoint>();

                if (haveFuseConnectionPoint != null && IsWithinReach(lookAtGameObject)) {
                    _currentLookingAtFuseConnectionPoint = haveFuseConnectionPoint.ConnectionPoint;
                    Messenger.Broadcast(
                        new MessengerEventStartHighlightObject(lookAtGameObject,
                            ObjectHighlightManager.HighlightColor.White));
                    break;
                }

                // Reached only when this object did not qualify, so a later match in the list can
                // still take over.
                ResetTarget();
            }

            UpdateTooltips();
        }

        private void ResetTarget() {
            _currentLookingAtFuseConnectionPoint = null;
            Messenger.Broadcast(new MessengerEventStopHighlightObject(null));
        }

        /// <summary>
        /// The begin tooltip is hidden while looking at the current source itself. The detach
        /// tooltip shows whenever the looked-at fuse has at least one connection.
        /// </summary>
        private void UpdateTooltips() {
            if (_currentLookingAtFuseConnectionPoint != null &&
                !_currentLookingAtFuseConnectionPoint.Equals(null)) {
                if (_currentLookingAtFuseConnectionPoint != _currentSourceFuseConnectionPoint) {
                    BeginConnectFuseTooltip.Show();
                }
                else {
                    BeginConnectFuseTooltip.Hide();
                }

                if (GetFuseConnections(_currentLookingAtFuseConnectionPoint.Fuse).Any()) {
                    DetachConnectedFusesToolTip.Show();
                }
                else {
                    DetachConnectedFusesToolTip.Hide();
                }
            }
            else {
                BeginConnectFuseTooltip.Hide();
                DetachConnectedFusesToolTip.Hide();
            }
        }

        /// <summary>
        /// Only the owner handles input. Type changes reach other clients through the
        /// NetworkVariable, and connections are spawned through FireworksManager.
        /// </summary>
        private void Update() {
            if (!IsOwner) return;

            UpdateFuseType();

            // Only a fuse that is neither used nor ignited can start or receive a connection.
            if (_currentLookingAtFuseConnectionPoint != null && !_currentLookingAtFuseConnectionPoint.Equals(null) &&
                _currentLookingAtFuseConnectionPoint.Fuse != null &&
                !_currentLookingAtFuseConnectionPoint.Fuse.IsUsed &&
                !_currentLookingAtFuseConnectionPoint.Fuse.IsIgnited &&
                Input.InputManager.Instance.PrimaryActionPressed) {
                // With no source, the first press only selects the point and turns on the line to
                // the tool.
                if (_currentSourceFuseConnectionPoint == null || _currentSourceFuseConnectionPoint.Equals(null)) {
                    SetCurrentSourceFuseConnectionPoint(_currentLookingAtFuseConnectionPoint);
                    PlayFuseConnectionSound(_currentLookingAtFuseConnectionPoint.Transform.position);
                    _fuseToToolLineRenderer.enabled = true;
                }
                else {
                    // Two electric fuses are never joined, and a press on the source's own fuse
                    // does nothing. Otherwise the looked-at point becomes the new source even when
                    // the connection already existed, so the player can keep clicking A, B, C to
                    // chain A–B and B–C.
                    if (!IsSourceAndLookingAtFuseAnElectricFuse() &&
                        _currentSourceFuseConnectionPoint.Fuse !=
                        _currentLookingAtFuseConnectionPoint.Fuse) {
                        if (!FuseConnectionExists(_currentSourceFuseConnectionPoint.Fuse,
                                _currentLookingAtFuseConnectionPoint.Fuse)) {
                            // If either end is electric, the electric type replaces the player's
                            // selected type.
                            var fuseConnectionType = IsSourceOrLookingAtFuseAnElectricFuse()
                                ? _electricFuseConnectionType
                                : _currentFuseConnectionType;

                            FireworksManager.Instance.SpawnFuseConnection(
                                _currentSourceFuseConnectionPoint.Fuse.FuseNetworkIdentifier,
                                _currentLookingAtFuseConnectionPoint.Fuse.FuseNetworkIdentifier,
                                fuseConnectionType.TypeId);
                            PlayFuseConnectionSound(_currentLookingAtFuseConnectionPoint.Transform.position);
                        }

                        SetCurrentSourceFuseConnectionPoint(_currentLookingAtFuseConnectionPoint);
                    }
                }

                UpdateTooltips();
            }

            // With no source selected, the secondary action deletes all connections of the
            // looked-at fuse. It always clears any selection.
            if (Input.InputManager.Instance.SecondaryActionTriggered) {
                if (_currentLookingAtFuseConnectionPoint != null) {
                    if (_currentSourceFuseConnectionPoint == null || _currentSourceFuseConnectionPoint.Equals(null)) {
                        ClearAllFuseConnections(_currentLookingAtFuseConnectionPoint);
                    }
                }

                ClearSelection();
            }
        }

        private bool IsSourceAndLookingAtFuseAnElectricFuse() {
            return _currentSourceFuseConnectionPoint.Fuse is FiringSystemElectricFuse &&
                   _currentLookingAtFuseConnectionPoint.Fuse is FiringSystemElectricFuse;
        }

        private bool IsSourceOrLookingAtFuseAnElectricFuse() {
            return _currentSourceFuseConnectionPoint.Fuse is FiringSystemElectricFuse ||
                   _currentLookingAtFuseConnectionPoint.Fuse is FiringSystemElectricFuse;
        }

        /// <summary>
        /// Order-independent check: A–B and B–A count as the same connection. It scans every
        /// FuseConnection under the FireworksManager transform on each call.
        /// </summary>
        private bool FuseConnectionExists(IFuse fuseA, IFuse fuseB) {
            var fuseConnections = FireworksManager.Instance.transform
                .GetComponentsInChildren<FireworksMania.Fireworks.Parts.FuseConnection>();
            return fuseConnections.Any(x =>
                (x.FuseA == fuseA && x.FuseB == fuseB) || (x.FuseA == fuseB && x.FuseB == fuseA));
        }

        /// <summary>
        /// Steps the index by one per frame while the modifier is non-zero. For example, with 4
        /// types and index 3, a positive value gives 4, which is clamped back to 3. Nothing is
        /// written and no sound plays.
        /// </summary>
        private void UpdateFuseType() {
            var pageValue = Input.InputManager.Instance.Modifier;
            var currentFuseTypeIndex = _selectedFuseConnectionTypeIndex.Value;

            if (pageValue > 0f) {
                currentFuseTypeIndex++;
            }
            else if (pageValue < 0f) {
                currentFuseTypeIndex--;
            }

            currentFuseTypeIndex = Mathf.Clamp(currentFuseTypeIndex, 0, _fuseConnectionTypes.Length - 1);

            if (_selectedFuseConnectionTypeIndex.Value != currentFuseTypeIndex) {
                _selectedFuseConnectionTypeIndex.Value = currentFuseTypeIndex;
                PlayFuseTypeSelectionSound();
            }
        }

        /// <summary>
        /// Clamps again because the value can come from the network or the initial default. Both
        /// the line and the tool tip take the type's material, so the player can see which type is
        /// selected.
        /// </summary>
        private void SetFuseConnection(int index) {
            var safeFuseConnectionIndex = Math.Clamp(index, 0, _fuseConnectionTypes.Length - 1);
            _currentFuseConnectionType = _fuseConnectionTypes[safeFuseConnectionIndex];
            _fuseTypeText.text =
                $"{_currentFuseConnectionType.TypeName} ({_currentFuseConnectionType.BurnRateInMeterPerSecond} m/s)";
            _fuseToToolLineRenderer.material = _currentFuseConnectionType.Material;
            _toolTipRenderer.material = _currentFuseConnectionType.Material;
        }

        private void PlayFuseConnectionSound(Vector3 connectionPosition) {
            Messenger.Broadcast(
                new MessengerEventPlaySoundAtVector3(_fuseConnectionStripSound, connectionPosition, false));
        }

        private void PlayFuseTypeSelectionSound() {
            Messenger.Broadcast(
                new MessengerEventPlaySoundAtVector3(_fuseTypeSelectedSound, transform.position, false));
        }

        /// <summary>
        /// Unmarks the previous source before marking the new one, so at most one point is shown as
        /// the active source through this tool.
        /// </summary>
        private void SetCurrentSourceFuseConnectionPoint(IFuseConnectionPoint fuseConnectionPoint) {
            if (_currentSourceFuseConnectionPoint != null && !_currentSourceFuseConnectionPoint.Equals(null)) {
                _currentSourceFuseConnectionPoint.SetAsActiveSource(false);
            }

            _currentSourceFuseConnectionPoint = fuseConnectionPoint;
            _currentSourceFuseConnectionPoint.SetAsActiveSource(true);
            CancelConnectFuseTooltip.Show();
        }

        /// <summary>
        /// Runs after Update, so the line follows both the source point and the tool after this
        /// frame's movement.
        /// </summary>
        private void LateUpdate() {
            if (!IsOwner) return;

            if (_currentSourceFuseConnectionPoint != null && !_currentSourceFuseConnectionPoint.Equals(null)) {
                _fuseToToolLineRenderer.SetPosition(0, _currentSourceFuseConnectionPoint.Transform.position);
                _fuseToToolLineRenderer.SetPosition(1, _fuseConnectionPointAtTool.position);
            }
        }

        /// <summary>
        /// Unlike Enable and Update, this does not check whether the fuse is used or ignited. It
        /// only unmarks the point, hides the cancel tooltip and hides the line.
        /// </summary>
        private void ClearSelection() {
            if (_currentSourceFuseConnectionPoint != null && !_currentSourceFuseConnectionPoint.Equals(null)) {
                _currentSourceFuseConnectionPoint.SetAsActiveSource(false);
                CancelConnectFuseTooltip.Hide();
            }

            _currentSourceFuseConnectionPoint = null;
            _fuseToToolLineRenderer.enabled = false;
        }

        /// <summary>
        /// Unity's Destroy removes the objects at the end of the frame, so they are still found by
        /// searches until then.
        /// </summary>
        private void ClearAllFuseConnections(IFuseConnectionPoint currentSourceFuseConnectionPoint) {
            var foundFuseConnections = GetFuseConnections(currentSourceFuseConnectionPoint.Fuse);

            foreach (var fuseConnection in foundFuseConnections) {
                Destroy(fuseConnection.gameObject);
            }
        }

        /// <summary>
        /// Lazily filtered: the child search runs when this is called, and the filter runs each
        /// time the result is enumerated, by Any or by a foreach.
        /// </summary>
        private System.Collections.Generic.IEnumerable<FireworksMania.Fireworks.Parts.FuseConnection>
            GetFuseConnections(IFuse fuse) {
            var allFuseConnections = FireworksManager.Instance.transform
                .GetComponentsInChildren<FireworksMania.Fireworks.Parts.FuseConnection>();
            return allFuseConnections.Where(x => x.FuseA == fuse || x.FuseB == fuse);
        }
    }
}
