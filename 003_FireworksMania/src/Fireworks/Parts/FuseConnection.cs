/*
 * The server writes the network variable once. Each peer then reacts to it: the fuse type is
 * applied at spawn and on every change, and a change also drops the resolved fuses. Update
 * resolves both fuses from their identifiers, retrying until their objects are spawned here, and
 * then advances a burn. LateUpdate draws the line, moving its start toward the far end as the
 * flame burns. Burn progress is kept separately on each peer. Only the server ignites the far fuse
 * and despawns connections whose fuse was destroyed.
 */
using System.Linq;
using FireworksMania.Common;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Netcode;
using FireworksMania.ScriptableObjects;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Fireworks.Parts
{
    /// <summary>
    /// A fuse laid between two fuses. The server sets which fuses and which fuse type; every peer
    /// then finds both fuses, draws the fuse between them and, when either lights, burns along it
    /// at the type's burn rate. When the flame reaches the other end the server lights that fuse,
    /// and a connection whose fuse is gone is removed.
    /// </summary>
    public class FuseConnection : NetworkBehaviour
    {
        [SerializeField] private LineRenderer _lineRenderer;
        [SerializeField] private FuseConnectionMetadata[] _fuseConnectionTypes;

        private readonly NetworkVariable<FuseConnectionNetworkData> _fuseConnectionNetworkData = new NetworkVariable<FuseConnectionNetworkData>();

        /// <summary>
        /// This default stays in use when the type id matches no entry in _fuseConnectionTypes.
        /// </summary>
        private float _burnRateInMeterPerSecond = 1f;
        private IFuse _burningFromFuse;
        private Vector3 _burnStartPosition;
        private Vector3 _burnEndPosition;
        /// <summary>
        /// Metres burned from _burnStartPosition. Burn compares it with the straight-line length to
        /// decide when the flame arrives.
        /// </summary>
        private float _burnedDistance;
        /// <summary>
        /// Once true, the connection stops burning and drawing and ignores further ignitions.
        /// Nothing here sets it back to false, not even new network data.
        /// </summary>
        private bool _isBurnt;

        public IFuse FuseA { get; private set; }
        public IFuse FuseB { get; private set; }

        /// <summary>
        /// The default network value has an empty type id, so this is false until
        /// SetupMultiplayerConnection has written data. Until then, Update and
        /// ApplyFuseConnectionType do nothing.
        /// </summary>
        private bool HasConnectionData => !string.IsNullOrEmpty(_fuseConnectionNetworkData.Value.FuseTypeId.ToString());

        /// <summary>
        /// Server only, after the connection is spawned.
        /// </summary>
        public void SetupMultiplayerConnection(FuseNetworkIdentifier fuseANetworkIdentifier, FuseNetworkIdentifier fuseBNetworkIdentifier, string fuseTypeId)
        {
            // Assigning a whole new struct replicates it to clients, where
            // OnFuseConnectionNetworkDataChanged drops the old fuses and applies the type.
            _fuseConnectionNetworkData.Value = new FuseConnectionNetworkData
            {
                FuseANetworkIdentifier = fuseANetworkIdentifier,
                FuseBNetworkIdentifier = fuseBNetworkIdentifier,
                FuseTypeId = fuseTypeId
            };
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            // Applying the type here covers data that is already set when spawn runs; later
            // changes arrive through the handler.
            _fuseConnectionNetworkData.OnValueChanged += OnFuseConnectionNetworkDataChanged;
            ApplyFuseConnectionType();
        }

        public override void OnNetworkDespawn()
        {
            _fuseConnectionNetworkData.OnValueChanged -= OnFuseConnectionNetworkDataChanged;
            // Detaches from both fuses' ignition events, so fuses that outlive this connection
            // stop calling it. Repeating this in OnDestroy does no harm, because SetFuses skips
            // fuses that are already null.
            SetFuses(null, null);
            base.OnNetworkDespawn();
        }

        public override void OnDestroy()
        {
            SetFuses(null, null);
            base.OnDestroy();
        }

        private void OnFuseConnectionNetworkDataChanged(FuseConnectionNetworkData previousValue, FuseConnectionNetworkData newValue)
        {
            // Clearing the fuses makes Update resolve them again from the new identifiers.
            SetFuses(null, null);
            ApplyFuseConnectionType();
        }

        private void ApplyFuseConnectionType()
        {
            if (!HasConnectionData)
            {
                return;
            }

            var typeId = _fuseConnectionNetworkData.Value.FuseTypeId.ToString();
            // Takes the first entry whose TypeId matches; a null array or null entries are
            // skipped.
            var fuseConnectionType = _fuseConnectionTypes?.FirstOrDefault(x => x != null && x.TypeId == typeId);
            if (fuseConnectionType == null)
            {
                // The previous rate and material stay as they were.
                Debug.LogWarning($"Unknown fuse connection type '{typeId}', burning at {_burnRateInMeterPerSecond} m/s", this);
                return;
            }

            _burnRateInMeterPerSecond = fuseConnectionType.BurnRateInMeterPerSecond;
            if (_lineRenderer != null)
            {
                _lineRenderer.material = fuseConnectionType.Material;
            }
        }

        private void Update()
        {
            if (!HasConnectionData)
            {
                return;
            }

            // Resolution is retried every frame until both fuse objects are spawned on this peer.
            if (FuseA == null || FuseB == null)
            {
                TryResolveFuses();
            }

            // While a burn is in progress the despawn check below is skipped, so the flame
            // finishes even if a fuse disappears during the burn.
            if (_burningFromFuse != null && !_isBurnt)
            {
                Burn(Time.deltaTime);
                return;
            }

            // A fuse whose firework is gone leaves nothing to connect.
            if (IsServer && (IsDestroyed(FuseA) || IsDestroyed(FuseB)))
            {
                NetworkObject.Despawn();
            }
        }

        private void LateUpdate()
        {
            if (_lineRenderer == null)
            {
                return;
            }

            // The line is visible only when both fuses are resolved, neither is destroyed and the
            // connection has not burnt.
            var isVisible = !_isBurnt && FuseA != null && FuseB != null && !IsDestroyed(FuseA) && !IsDestroyed(FuseB);
            if (isVisible && _burningFromFuse == null)
            {
                // Before a burn starts, the ends follow the fuses each frame. Once burning, they
                // stay where they were at ignition.
                _burnStartPosition = GetConnectionPosition(FuseA);
                _burnEndPosition = GetConnectionPosition(FuseB);
            }

            var start = _burnStartPosition;
            var end = _burnEndPosition;
            if (_burningFromFuse != null)
            {
                // Example: start (0,0,0), end (0,0,2) and 0.5 burned draws the line from (0,0,0.5)
                // to the end. MoveTowards never passes the end.
                start = Vector3.MoveTowards(_burnStartPosition, _burnEndPosition, _burnedDistance);
            }

            // A burning line stays drawn even if a fuse is destroyed. Culling by distance uses the
            // midpoint of the drawn part.
            _lineRenderer.enabled = isVisible || (_burningFromFuse != null && !_isBurnt);
            _lineRenderer.enabled &= IsWithinVisibilityDistance((start + end) * 0.5f);
            _lineRenderer.positionCount = 2;
            _lineRenderer.SetPosition(0, start);
            _lineRenderer.SetPosition(1, end);
        }

        private void TryResolveFuses()
        {
            var data = _fuseConnectionNetworkData.Value;
            if (data.FuseANetworkIdentifier.TryGetFuse(out var fuseA) && data.FuseBNetworkIdentifier.TryGetFuse(out var fuseB))
            {
                SetFuses(fuseA, fuseB);

                // A fuse may already burn, e.g. for a peer joining late.
                if (fuseA.IsIgnited)
                {
                    // Only one end starts the burn. A later ignition of the other end is ignored
                    // by OnFuseIgnited.
                    OnFuseIgnited(fuseA);
                }
                else if (fuseB.IsIgnited)
                {
                    OnFuseIgnited(fuseB);
                }
            }
        }

        private void SetFuses(IFuse fuseA, IFuse fuseB)
        {
            if (FuseA != null)
            {
                // Old handlers are removed before new ones are added, so no fuse ever calls this
                // connection twice.
                FuseA.OnFuseIgnited -= OnFuseIgnited;
            }

            if (FuseB != null)
            {
                FuseB.OnFuseIgnited -= OnFuseIgnited;
            }

            FuseA = fuseA;
            FuseB = fuseB;

            if (FuseA != null)
            {
                FuseA.OnFuseIgnited += OnFuseIgnited;
            }

            if (FuseB != null)
            {
                FuseB.OnFuseIgnited += OnFuseIgnited;
            }
        }

        private void OnFuseIgnited(IFuse fuse)
        {
            // A connection burns only once. A second ignition from either end, or any ignition
            // after burning, is ignored.
            if (_burningFromFuse != null || _isBurnt)
            {
                return;
            }

            var otherFuse = fuse == FuseA ? FuseB : FuseA;
            // If the far end is missing, already lit or used, there is nothing to carry. The
            // connection is marked burnt, and its line hides without any burn animation.
            if (otherFuse == null || otherFuse.IsIgnited || otherFuse.IsUsed)
            {
                _isBurnt = true;
                return;
            }

            _burningFromFuse = fuse;
            _burnStartPosition = GetConnectionPosition(fuse);
            _burnEndPosition = GetConnectionPosition(otherFuse);
            _burnedDistance = 0f;
        }

        private void Burn(float deltaTime)
        {
            _burnedDistance += _burnRateInMeterPerSecond * deltaTime;
            // Example: ends 2 m apart at 0.5 m/s take 4 s. The ends are the positions captured at
            // ignition.
            if (_burnedDistance < Vector3.Distance(_burnStartPosition, _burnEndPosition))
            {
                return;
            }

            _isBurnt = true;

            var otherFuse = _burningFromFuse == FuseA ? FuseB : FuseA;
            // Clients only finish their own local burn; lighting the far fuse is left to the
            // server.
            if (IsServer && !IsDestroyed(otherFuse))
            {
                otherFuse.IgniteInstant();
            }
        }

        private static Vector3 GetConnectionPosition(IFuse fuse)
        {
            // Uses the fuse's connection point when it has one that still exists; otherwise it
            // uses the fuse's own transform. The cast throws if a fuse is not a Component.
            if (fuse is IHaveFuseConnectionPoint haveFuseConnectionPoint && haveFuseConnectionPoint.ConnectionPoint is Component connectionPoint && connectionPoint != null)
            {
                return connectionPoint.transform.position;
            }

            return ((Component)fuse).transform.position;
        }

        private static bool IsDestroyed(IFuse fuse)
        {
            // Unity's == treats a destroyed object as null while the reference is still set. A
            // null fuse, or one that is not a Unity object, returns false, so unresolved fuses
            // never cause a despawn.
            return fuse is Object unityObject && unityObject == null;
        }

        private static bool IsWithinVisibilityDistance(Vector3 position)
        {
            if (SettingsManager.Instance == null || CameraManager.Instance == null || CameraManager.Instance.MainCamera == null)
            {
                // Without settings or a main camera, the line is never culled by distance.
                return true;
            }

            return Vector3.Distance(CameraManager.Instance.MainCamera.transform.position, position) <= SettingsManager.Instance.FuseConnectionVisibilityDistance;
        }
    }
}
