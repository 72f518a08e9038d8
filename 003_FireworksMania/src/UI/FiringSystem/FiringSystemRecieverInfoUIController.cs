/*
 * Shows floating tooltips over firing-system receivers near the camera's view while the
 * firing-system tool is selected. FixedUpdate finds receivers in a sphere ahead of the camera and
 * keeps those within 15 units, inside a 45-degree cone around the view direction and not blocked
 * from view. It converts them to canvas positions, sorts them by distance and keeps the nearest
 * twelve in _finalCandidates. Update pairs these by index with pooled widgets in _poolActive,
 * placing, scaling, fading and binding each, and releases the rest. A tool-menu message toggles
 * the view and the _isActive flag both loops check first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Doozy.Runtime.UIManager.Containers;
using FireworksMania.Common;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using UnityEngine;
using UnityEngine.Pool;

namespace FireworksMania.UI.FiringSystem
{
    public class FiringSystemRecieverInfoUIController : MonoBehaviour
    {
        [Header("View")]
        [SerializeField] private UIView _receiverInfoView;

        [Header("Prefabs")]
        [SerializeField] private FiringSystemHUDReceiverInfoUIController _firingSystemHUDReceiverInfoPrefab;

        private Camera _mainCamera;

        private IObjectPool<FiringSystemHUDReceiverInfoUIController> _pool;

        [Header("Detection")]
        public LayerMask providerLayers = ~0;
        private const float _maxDistance = 15f;
        private const float _coneAngleDeg = 45f;
        private const bool _lineOfSightCheck = true;
        /// <summary>
        /// Cap on tooltips shown at once; further candidates are dropped after sorting by distance.
        /// </summary>
        private const int _maxTooltips = 12;

        private const float _edgePadding = 8f;
        [Header("UI")]
        public Vector2 screenOffset = new Vector2(0, 35f);

        private float _nearScale = 1f;   // scale at camera position
        private float _farScale;    // scale at max distance
        /// <summary>
        /// Up to this distance a tooltip keeps _nearScale; beyond it ComputeScale blends toward
        /// _farScale.
        /// </summary>
        private float _nearScaleDistance = 2f;

        private const int _preloadPoolSize = 12;
        private const int _maxPoolSize = 64;
        private bool _isActive = false;
        private RectTransform _canvasRect;
        /// <summary>
        /// Cosine of the 45-degree half-angle, about 0.707; a receiver whose unit direction has a
        /// smaller dot product with the camera forward lies outside the cone.
        /// </summary>
        private float _cosCone;
        private const int MaxOverlaps = 512; // max providers to detect per frame
        private const int MaxLineOfSightRayHits = 8;      // safety when line-of-sight checking
        /// <summary>
        /// Checked-out widgets in the order they were taken from the pool; Update binds entry i to
        /// _finalCandidates[i], so this list must hold at least as many entries as there are final
        /// candidates.
        /// </summary>
        private readonly List<FiringSystemHUDReceiverInfoUIController> _poolActive = new List<FiringSystemHUDReceiverInfoUIController>(32);
        private readonly List<Candidate> _candidates = new List<Candidate>(64);
        private readonly List<Candidate> _finalCandidates = new List<Candidate>(16);
        /// <summary>
        /// Candidate is a struct, so the default equality compares every field; two colliders on
        /// the same receiver give identical candidates and only the first is kept.
        /// </summary>
        private readonly HashSet<Candidate> _foundCandidatesThisFrame = new HashSet<Candidate>();
        private readonly Collider[] _overlaps = new Collider[MaxOverlaps];
        private readonly RaycastHit[] _lineOfSightRayHits = new RaycastHit[MaxLineOfSightRayHits];
        /// <summary>
        /// Created once and shared by all instances for the hit sort in FixedUpdate.
        /// </summary>
        private static readonly IComparer<RaycastHit> _nearestHitFirst = Comparer<RaycastHit>.Create((a, b) => a.distance.CompareTo(b.distance));

        private void Awake()
        {
            Preconditions.CheckNotNull(_receiverInfoView, "_receiverInfoView cannot be null", this);

            // The canvas rect is the space tooltips are positioned and clamped in.
            _canvasRect = _receiverInfoView.canvas.GetComponent<RectTransform>();

            Preconditions.CheckNotNull(_canvasRect, "_canvasRect cannot be null", this);

            // Fetched once; if this camera is later destroyed, both loops stop early at their
            // camera check.
            _mainCamera = CameraManager.Instance.MainCamera;
            _cosCone = Mathf.Cos(_coneAngleDeg * Mathf.Deg2Rad);

            InitializeObjectPool();
            // Until a tool-menu message arrives, _isActive stays false and both loops do nothing.
            Messenger.AddListener<MessengerEventToolMenuItemSelected>(OnToolMenuItemSelected);
        }

        private void OnToolMenuItemSelected(MessengerEventToolMenuItemSelected arg)
        {
            if (arg.Type == MessengerEventToolMenuItemSelected.ToolMenuItemType.FiringSystemTool)
            {
                _receiverInfoView.gameObject.SetActive(true);
                _isActive = true;
            }
            else
            {
                _receiverInfoView.gameObject.SetActive(false);
                _isActive = false;
            }
        }

        private void OnDestroy()
        {
            Messenger.RemoveListener<MessengerEventToolMenuItemSelected>(OnToolMenuItemSelected);
        }

        private void InitializeObjectPool()
        {
            // The get and release actions keep _poolActive in step: getting appends the widget,
            // releasing removes it, and both call ResetBackToPool first. Up to 64 idle widgets are
            // kept; any released beyond that go to actionOnDestroy.
            _pool = new ObjectPool<FiringSystemHUDReceiverInfoUIController>(
                createFunc: () => {
                    return Instantiate(_firingSystemHUDReceiverInfoPrefab, _receiverInfoView.transform);
                },
                actionOnGet: (FiringSystemHUDReceiverInfoUIController receiverInfoUIItemToGet) => {
                    receiverInfoUIItemToGet.ResetBackToPool();
                    _poolActive.Add(receiverInfoUIItemToGet);
                },
                actionOnRelease: (FiringSystemHUDReceiverInfoUIController receiverInfoUIItemToRelease) => {
                    receiverInfoUIItemToRelease.ResetBackToPool();
                    _poolActive.Remove(receiverInfoUIItemToRelease);
                },
                actionOnDestroy: (FiringSystemHUDReceiverInfoUIController receiverInfoUIItemToDestroy) => {
                    // Unity's overloaded truth test skips widgets whose object is already
                    // destroyed.
                    if (receiverInfoUIItemToDestroy)
                    {
                        Destroy(receiverInfoUIItemToDestroy.gameObject);
                    }
                },
                collectionCheck: false,
                defaultCapacity: _preloadPoolSize,
                maxSize: _maxPoolSize
            );

            // Preload existing pools
            for (int i = 0; i < _preloadPoolSize; i++)
            {
                _pool.Get();
            }

            // Release removes from _poolActive, so the loop walks a copy instead of the list it
            // changes. Afterwards the twelve preloaded widgets wait idle in the pool.
            List<FiringSystemHUDReceiverInfoUIController> itemsList = _poolActive.ToList();
            // Deactivate all preloaded items
            for (int i = 0; i < itemsList.Count; i++)
            {
                _pool.Release(itemsList[i]);
            }
        }

        private void FixedUpdate()
        {
            if (!_isActive)
            {
                return;
            }

            if (!_mainCamera)
            {
                return;
            }

            Vector3 rayOrigin = _mainCamera.transform.position;
            Vector3 rayDir = _mainCamera.transform.forward;

            // 1) Broad-phase detection
            _foundCandidatesThisFrame.Clear();
            _candidates.Clear();
            _finalCandidates.Clear();

            // A sphere of radius 7.5 centered 7.5 units ahead touches the camera and reaches 15
            // units straight ahead; exact distance and angle tests follow per receiver, so only
            // receivers inside both the sphere and the cone pass.
            float radiusProbe = _maxDistance * 0.5f;
            // At most 512 colliders are returned; triggers are included, so receivers with trigger
            // colliders are found.
            int overlapCount = Physics.OverlapSphereNonAlloc(rayOrigin + rayDir * radiusProbe, radiusProbe, _overlaps, providerLayers, QueryTriggerInteraction.Collide);

            for (int i = 0; i < overlapCount; i++)
            {
                Collider col = _overlaps[i];
                if (!col)
                {
                    continue;
                }

                // Only colliders carrying an IFiringSystemReceiver with receiver data count.
                if (!col.TryGetComponent<IFiringSystemReceiver>(out var provider) || provider == null)
                {
                    continue;
                }

                if (provider.FiringSystemReceiverData.HasValue == false)
                {
                    continue;
                }

                Vector3 worldPos = provider.GetFiringSystemReceiverWorldPosition();
                Vector3 toTarget = worldPos - rayOrigin;
                float dist = toTarget.magnitude;
                // Receivers beyond 15 units are dropped, and a near-zero distance is dropped too
                // because the division below would blow up.
                if (dist > _maxDistance || dist <= 0.0001f)
                {
                    continue;
                }

                Vector3 toTargetDir = toTarget / dist;

                float dot = Vector3.Dot(toTargetDir, rayDir);
                // Example: a receiver 30 degrees off the view direction gives a dot of about 0.866
                // and is kept; one at 60 degrees gives 0.5 and is skipped.
                if (dot < _cosCone)
                {
                    continue; // outside cone
                }

                if (_lineOfSightCheck)
                {
                    // The ray stops at the receiver distance, ignores triggers and uses the same
                    // layers; with no hit at all the receiver counts as visible. Up to 8 hits are
                    // kept.
                    int lineOfSightHitCount = Physics.RaycastNonAlloc(rayOrigin, toTargetDir, _lineOfSightRayHits, dist, providerLayers, QueryTriggerInteraction.Ignore);
                    if (lineOfSightHitCount > 0)
                    {
                        // The hits come in no particular order: the nearest one is what the view meets first
                        Array.Sort(_lineOfSightRayHits, 0, lineOfSightHitCount, _nearestHitFirst);
                        // Accept only if the hit collider is the same as the overlap collider
                        if (_lineOfSightRayHits[0].collider != col)
                        {
                            // A different collider hit first still passes if its hit point lies
                            // within 0.2 units of the receiver position, so parts right at the
                            // receiver do not hide it.
                            if ((worldPos - _lineOfSightRayHits[0].point).magnitude > 0.2f)
                            {
                                continue;
                            }
                        }
                    }
                }

                // --- 2) Cheap screen-space prefilter ---
                Vector3 screen = _mainCamera.WorldToScreenPoint(worldPos);
                if (screen.z <= 0f)
                {
                    continue; // behind camera
                }

                // Convert once to canvas-local for clamping/distance sorting
                RectTransformUtility.ScreenPointToLocalPointInRectangle(_canvasRect, screen, null, out var canvasPos);

                // Lifts the tooltip above the receiver point, by 35 canvas units with the default
                // offset.
                canvasPos += screenOffset;

                Candidate currentCandidate = new Candidate
                {
                    provider = provider,
                    world = worldPos,
                    sqrDist = dist * dist,
                    screen = screen,
                    canvasPos = canvasPos
                };

                if (_foundCandidatesThisFrame.Contains(currentCandidate))
                {
                    continue;
                }

                _candidates.Add(currentCandidate);
                _foundCandidatesThisFrame.Add(currentCandidate);
            }

            // Squared distance gives the same order as true distance without a square root.
            _candidates.Sort((a, b) => a.sqrDist.CompareTo(b.sqrDist));

            // Example: 20 candidates keep the nearest 12; 5 candidates keep all 5.
            int take = Mathf.Min(_maxTooltips, _candidates.Count);
            for (int i = 0; i < take; i++)
            {
                var c = _candidates[i];
                // Clamp again NOW using final canvasPos (padding + widget half extents)
                c.canvasPos = ClampToCanvas(c.canvasPos, _edgePadding, _firingSystemHUDReceiverInfoPrefab.RectTransform, _canvasRect);
                _finalCandidates.Add(c);
            }

            // Ensure pool has enough instances; used actives are automatically recycled by pool
            while (_poolActive.Count < _finalCandidates.Count)
            {
                // Each Get appends to _poolActive, so the loop stops once there is one widget per
                // final candidate; surplus widgets are released in Update, not here.
                _pool.Get();
            }
        }

        private void Update()
        {
            if (!_isActive)
            {
                return;
            }

            if (!_mainCamera)
            {
                return;
            }


            // Uses the latest FixedUpdate result, which may come from an earlier frame if no
            // physics step ran this frame; entry i and binding i line up because FixedUpdate grew
            // _poolActive first.
            for (int i = 0; i < _finalCandidates.Count; i++)
            {
                FiringSystemHUDReceiverInfoUIController entry = _poolActive[i];
                Candidate binding = _finalCandidates[i];

                // Position
                entry.RectTransform.anchoredPosition = binding.canvasPos;

                // Scale & alpha by distance (optional)
                float distance = Mathf.Sqrt(binding.sqrDist);
                // Example: at 8.5 units the scale is halfway between _nearScale and _farScale; at
                // 2 units or less it is _nearScale.
                float s = ComputeScale(distance);
                entry.RectTransform.localScale = new Vector3(s, s, s);
                // Scale doubles as alpha, so tooltips fade as they shrink with distance.
                entry.SetAlpha(s);

                // bind name
                entry.Setup(binding.provider);
            }

            // Return unused entries (pool manages activation)
            for (int i = _poolActive.Count - 1; i >= _finalCandidates.Count; --i)
            {
                // Walks backward because each Release removes that widget from _poolActive;
                // widgets past the candidate count are the ones freed.
                _pool.Release(_poolActive[i]);
            }
        }

        /// <summary>
        /// Linear between the two distances: t = (dist - 2) / (15 - 2), so dist 8.5 gives 0.5.
        /// Beyond 15, InverseLerp clamps t to 1 and the far scale holds.
        /// </summary>
        private float ComputeScale(float dist)
        {
            // Clamp to [_nearScaleDistance, _maxDistance]
            if (dist <= _nearScaleDistance) return _nearScale;
            // Guards against an empty or inverted range, where InverseLerp would have no span.
            if (_nearScaleDistance >= _maxDistance) return _nearScale;
            float t = Mathf.InverseLerp(_nearScaleDistance, _maxDistance, dist); // 0..1
            return Mathf.Lerp(_nearScale, _farScale, t);
        }

        /// <summary>
        /// Keeps a tooltip's whole rectangle at least padding units inside the canvas, using the
        /// prefab's size for every tooltip. Example: a canvas rect from -960 to 960, padding 8 and
        /// a 200-wide tooltip at scale 1 allow x from -852 to 852.
        /// </summary>
        private static Vector2 ClampToCanvas(Vector2 desired, float padding, RectTransform sampleChild, RectTransform canvas)
        {
            // Compute half-size of the tooltip in "canvas units" using any child for size.
            Vector2 sizeDelta = sampleChild.sizeDelta;
            Vector2 scale = sampleChild.lossyScale;
            // Component-wise product of size and world scale, halved.
            Vector2 halfBound = sizeDelta * scale * 0.5f;

            float minX = canvas.rect.xMin + padding + halfBound.x;
            float maxX = canvas.rect.xMax - padding - halfBound.x;
            float minY = canvas.rect.yMin + padding + halfBound.y;
            float maxY = canvas.rect.yMax - padding - halfBound.y;

            return new Vector2(
                Mathf.Clamp(desired.x, minX, maxX),
                Mathf.Clamp(desired.y, minY, maxY)
            );
        }

        /// <summary>
        /// Per-receiver data gathered in FixedUpdate; Update reads its canvas position, distance
        /// and provider.
        /// </summary>
        private struct Candidate
        {
            public IFiringSystemReceiver provider;
            public Vector3 world;
            public float sqrDist;
            public Vector3 screen;
            public Vector2 canvasPos;
        }
    }
}
