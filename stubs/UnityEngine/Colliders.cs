// Stand-in for Unity's UnityEngine.Collider family: shapes that give the physics queries their world bounds; nothing is simulated.
namespace UnityEngine
{
    public class PhysicsMaterial : Object
    {
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicsMaterial sharedMaterial { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // World-space axis-aligned bounds; a plain collider is a unit box around its transform.
        public virtual Bounds bounds => WorldBox(Vector3.zero, Vector3.one);

        protected Bounds WorldBox(Vector3 center, Vector3 size)
        {
            Vector3 s = transform.lossyScale;
            Quaternion r = transform.rotation;
            Vector3 ax = r * new Vector3(size.x * s.x * 0.5f, 0f, 0f);
            Vector3 ay = r * new Vector3(0f, size.y * s.y * 0.5f, 0f);
            Vector3 az = r * new Vector3(0f, 0f, size.z * s.z * 0.5f);
            var extents = new Vector3(
                Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
            return new Bounds(transform.TransformPoint(center), extents * 2f);
        }

        protected float MaxScale()
        {
            Vector3 s = transform.lossyScale;
            return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => WorldBox(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * (2f * radius * MaxScale()));
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        /// <summary>
        /// Unity fits the bounds to the capsule itself and scales its radius by the larger
        /// cross-axis scale; this stub bounds the scaled, rotated box, so a tilted or unevenly
        /// scaled capsule gets larger or differently shaped bounds than in Unity.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                float length = Mathf.Max(height, 2f * radius);
                float width = 2f * radius;
                return WorldBox(center, new Vector3(direction == 0 ? length : width, direction == 1 ? length : width, direction == 2 ? length : width));
            }
        }
    }

    public class WheelCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * (2f * radius * MaxScale()));

        // The wheel is not simulated: its pose is the collider's own.
        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            // Unity moves this point along the suspension and adds steer and spin to the rotation.
            pos = transform.TransformPoint(center);
            quat = transform.rotation;
        }
    }
}
