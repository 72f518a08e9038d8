/*
 * Draws a thin vertical line from a chosen target down to the first surface in the collision
 * layers beneath it, with a small sphere marking the contact point. ShowMarkerFor sets the target
 * and shows both visuals, ResetMarker hides them, and Update re-traces the line every frame while
 * a target is set.
 */
using FireworksMania.Core.Utilities;
using UnityEngine;

namespace FireworksMania.Interactions
{
    [RequireComponent(typeof(LineRenderer))]
    public class PlacementMarker : MonoBehaviour
    {
        [Header("General")]
        [SerializeField]
        private Material _lineMaterial;

        [SerializeField]
        private LayerMask _collisionLayers;

        private LineRenderer _line;
        private GameObject _cursor;
        private Transform _targetTransform;

        public bool HaveTarget => _targetTransform != null;

        private void Awake()
        {
            _line = GetComponent<LineRenderer>();

            _line.positionCount = 2;
            _line.startWidth = 0.01f;
            _line.endWidth = 0.01f;
            _line.material = _lineMaterial;

            _line.enabled = false;

            _cursor = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            _cursor.transform.localScale = new Vector3(0.08f, 0.08f, 0.08f);

            _cursor.transform.SetParent(transform);
            _cursor.GetComponent<MeshRenderer>().material = _lineMaterial;

            // Removing the sphere's collider keeps the cursor out of physics and out of this
            // marker's own downward raycasts.
            Destroy(_cursor.GetComponent<Collider>());
        }

        private void Update()
        {
            if (HaveTarget)
            {
                // Used when nothing is hit within 10 units, so the line falls to world height zero
                // below the target.
                var endPosition = new Vector3(_targetTransform.position.x, 0, _targetTransform.position.z);

                var hitColliders =
                    Physics.RaycastAll(
                    _targetTransform.position,
                    Vector3.down,
                    10,
                    _collisionLayers);
                // RaycastAll returns hits in no set order, so they are sorted nearest first before
                // picking the first surface.
                System.Array.Sort(hitColliders, (x, y) => x.distance.CompareTo(y.distance));

                for (int i = 0; i < hitColliders.Length; i++)
                {
                    // Skips the target's own collider so the line ends on what lies beneath it.
                    if (hitColliders[i].transform != _targetTransform)
                    {
                        endPosition = hitColliders[i].point;
                        break;
                    }
                }

                _line.SetPosition(0, _targetTransform.position);
                _line.SetPosition(1, endPosition);

                _cursor.transform.position = endPosition;
            }
        }

        public void ShowMarkerFor(Transform target)
        {
            _targetTransform = target;
            _cursor.SetActive(true);
            _line.enabled = true;
        }

        public void ResetMarker()
        {
            _targetTransform = null;
            _cursor.SetActive(false);
            _line.enabled = false;
        }
    }
}
