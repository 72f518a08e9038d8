/*
 * Draws a curved beam with a LineRenderer from a movable start point to an impact effect pinned on
 * a target. StartBeam parents a hit effect under the target at the raycast point and shows the
 * line one frame later. The caller then supplies start and bend points through UpdateBeam.
 * LateUpdate rebuilds a quadratic curve each frame, ending at the effect's current position, and
 * scrolls the line's texture. StopBeam hides the line and moves the effect back under this object,
 * hidden.
 */
using System.Collections;
using UnityEngine;
namespace FireworksMania.Interactions
{
    [RequireComponent(typeof(LineRenderer))]
    public class Laserbeam : MonoBehaviour
    {
        private readonly int MainTex = Shader.PropertyToID("_MainTex");
        [Header("Line Renderer Settings")]
        [Space(5f)]
        [SerializeField] private Vector2 _uvAnimationRate = new Vector2(1f, 0f);
        private Vector2 _uvOffset = Vector2.zero;
        /// <summary>
        /// Number of points on the curve; the last one is always set to the end point, so with 1
        /// only that point is written.
        /// </summary>
        [SerializeField] private int _arcResolution = 12;
        private Vector3[] _inputPoints;
        private LineRenderer _lineRenderer;
        [Tooltip("Effect that is shown where the laser/beam hits the target")]
        [SerializeField] private GameObject _attachEffectPrefab;
        private Transform _attachEffect;
        private Transform _attachEffectOriginalParent;
        private Vector3 _startPoint;
        private Vector3 _midPoint;
        private void Awake()
        {
            _lineRenderer = GetComponent<LineRenderer>();
            if (_lineRenderer == null)
            {
                Debug.LogError("Laserbeam is missing a LineRenderer components!", this);
                return;
            }
            // Sized once here; UpdateArcPoints writes exactly _arcResolution entries into it.
            _inputPoints = new Vector3[_arcResolution];
            _lineRenderer.enabled = false;
            EnsureAttachEffectExists();
            _attachEffect.gameObject.SetActive(false);
            // Default start until the first UpdateBeam call; the bend point stays at the origin
            // until then.
            _startPoint = transform.position;
        }
        private void EnsureAttachEffectExists()
        {
            if (_attachEffect == null)
            {
                _attachEffect = Instantiate(_attachEffectPrefab, Vector3.zero, Quaternion.identity, transform).transform;
                _attachEffectOriginalParent = _attachEffect.parent;
            }
        }
        public void StartBeam(GameObject targetGameObject, RaycastHit hitInfo)
        {
            if (targetGameObject != null)
            {
                EnsureAttachEffectExists();
                StartLineRenderer(targetGameObject, hitInfo);
            }
        }
        public Transform AttachedEffectTransform => _attachEffect.transform;
        public void UpdateBeam(Vector3 startPosition, Vector3 midPostition)
        {
            _startPoint = startPosition;
            _midPoint = midPostition;
        }
        public void StopBeam()
        {
            StopLineRenderer();
        }
        private void LateUpdate()
        {
            if (!_lineRenderer.enabled)
            {
                return;
            }
            // While the beam runs, the effect is a child of the target, so destroying the target
            // also destroys the effect and ends the beam here.
            if (_attachEffect == null)
            {
                StopLineRenderer();
                return;
            }
            // LateUpdate runs after Update, so points passed to UpdateBeam this frame are used;
            // the end follows the effect, which moves with the target it is parented to.
            UpdateArcPoints(_startPoint, _midPoint, _attachEffect.transform.position);
            _uvOffset -= _uvAnimationRate * Time.deltaTime;
            _lineRenderer.material.SetTextureOffset(MainTex, _uvOffset);
            _lineRenderer.SetPositions(_inputPoints);
        }
        private void StartLineRenderer(GameObject targetGameObject, RaycastHit hitInfo)
        {
            _lineRenderer.positionCount = _arcResolution;
            _attachEffect.transform.SetParent(targetGameObject.transform);
            // Converts the world hit point into the target's local space, so the effect stays on
            // that spot as the target moves.
            _attachEffect.transform.localPosition = targetGameObject.transform.InverseTransformPoint(hitInfo.point);
            _attachEffect.transform.localScale = Vector3.one;
            // Turns the effect so its up axis matches the surface normal at the hit.
            _attachEffect.transform.rotation = Quaternion.FromToRotation(Vector3.up, hitInfo.normal);
            _attachEffect.gameObject.SetActive(true);
            StartCoroutine(DelayFrame());
        }
        private IEnumerator DelayFrame()
        {
            // Waits one frame and computes the arc before enabling, so the first frame the line is
            // drawn already holds the current curve.
            yield return null;
            UpdateArcPoints(_startPoint, _midPoint, _attachEffect.transform.position);
            _lineRenderer.enabled = true;
        }
        private void StopLineRenderer()
        {
            _lineRenderer.enabled = false;
            // Collapses all points to the origin before positionCount drops to 0, leaving no old
            // curve behind for the next StartBeam.
            UpdateArcPoints(Vector3.zero, Vector3.zero, Vector3.zero);
            _lineRenderer.SetPositions(_inputPoints);
            if (_attachEffect != null && _attachEffectOriginalParent != null)
            {
                _attachEffect.transform.SetParent(_attachEffectOriginalParent);
                _attachEffect.transform.localPosition = Vector3.zero;
                _attachEffect.gameObject.SetActive(false);
            }
            _lineRenderer.positionCount = 0;
        }
        private void UpdateArcPoints(Vector3 a, Vector3 b, Vector3 c)
        {
            // Pulls the control point 60% of the way from a toward b, which flattens the bend; a =
            // (0,0,0) and b = (10,0,0) give (6,0,0).
            b = Vector3.Lerp(a, b, 0.6f);
            for (var i = 0; i < _arcResolution - 1; i++)
            {
                // Quadratic Bezier from nested lerps; with 12 points t runs 0, 1/11 … 10/11, so
                // point 0 equals a and the final point is written as c below.
                var t = (float)i / (_arcResolution - 1);
                _inputPoints[i] = Vector3.Lerp(Vector3.Lerp(a, b, t), Vector3.Lerp(b, c, t), t);
            }
            _inputPoints[_arcResolution - 1] = c;
        }
    }
}
