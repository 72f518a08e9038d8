// Stand-in for Unity's UnityEngine.Physics queries (Ray, RaycastHit): rays, overlaps tested against enabled colliders' world bounds, nearest first, honouring layer masks;
// and the trigger messages the frame loop sends when colliders' world bounds start or stop overlapping.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct Ray
    {
        private Vector3 m_Origin;
        private Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin { get => m_Origin; set => m_Origin = value; }
        public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
        public Vector3 GetPoint(float distance) => m_Origin + m_Direction * distance;
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Collider collider => m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static bool queriesHitTriggers { get; set; } = true;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(ray, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction).ToArray();

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(ray, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastNonAlloc(new Ray(origin, direction), results, maxDistance, layerMask, queryTriggerInteraction);

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(ray, maxDistance, layerMask, queryTriggerInteraction);
            int count = Mathf.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++) results[i] = hits[i];
            return count;
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<Collider> found = Overlap(position, radius, layerMask, queryTriggerInteraction);
            int count = Mathf.Min(found.Count, results.Length);
            for (int i = 0; i < count; i++) results[i] = found[i];
            return count;
        }

        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
        {
            bool hitTriggers = query == QueryTriggerInteraction.Collide || (query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            return Object.FindObjectsByType<Collider>(FindObjectsSortMode.None)
                .Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (hitTriggers || !c.isTrigger));
        }

        private static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider collider in Candidates(layerMask, query))
            {
                if (IntersectFromOutside(collider.bounds, ray, out float distance, out Vector3 normal) && distance <= maxDistance)
                {
                    hits.Add(new RaycastHit { m_Collider = collider, distance = distance, point = ray.GetPoint(distance), normal = normal });
                }
            }
            return hits.OrderBy(h => h.distance).ToList();
        }

        private static List<Collider> Overlap(Vector3 position, float radius, int layerMask, QueryTriggerInteraction query)
        {
            return Candidates(layerMask, query)
                .Select(c => (collider: c, distance: Distance(c.bounds, position)))
                .Where(p => p.distance <= radius)
                .OrderBy(p => p.distance)
                .Select(p => p.collider)
                .ToList();
        }

        private static float Distance(Bounds bounds, Vector3 point) => Vector3.Distance(bounds.ClosestPoint(point), point);

        private static HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();

        // A trigger and another collider, one of them on a Rigidbody, overlap when the first's bounds grown by the second's size reach the second's centre:
        // each side's scripts get OnTriggerEnter with the other's collider when they start, OnTriggerExit when they stop while both are still enabled and active.
        internal static void SendTriggerMessages()
        {
            List<Collider> live = Candidates(AllLayers, QueryTriggerInteraction.Collide).ToList();
            var touching = new HashSet<(Collider, Collider)>(live.SelectMany(a => live.Where(b => a.GetInstanceID() < b.GetInstanceID()
                && (a.isTrigger || b.isTrigger) && (a.attachedRigidbody || b.attachedRigidbody)
                && Distance(new Bounds(a.bounds.center, a.bounds.size + b.bounds.size), b.bounds.center) <= 0f).Select(b => (a, b))));
            foreach (var (a, b) in touching.Except(s_Touching)) Send(a, b, "OnTriggerEnter");
            foreach (var (a, b) in s_Touching.Except(touching).Where(p => live.Contains(p.Item1) && live.Contains(p.Item2))) Send(a, b, "OnTriggerExit");
            s_Touching = touching;
        }

        private static void Send(Collider a, Collider b, string message)
        {
            foreach (MonoBehaviour mb in a.GetComponents<MonoBehaviour>()) EngineLoop.SendMessage(mb, message, b);
            foreach (MonoBehaviour mb in b.GetComponents<MonoBehaviour>()) EngineLoop.SendMessage(mb, message, a);
        }

        // Slab test; a ray that starts inside a collider does not hit it, as in the engine.
        private static bool IntersectFromOutside(Bounds bounds, Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
            int enterAxis = 0;
            Vector3 min = bounds.min, max = bounds.max, o = ray.origin, d = ray.direction;
            for (int axis = 0; axis < 3; axis++)
            {
                float origin = Axis(o, axis), dir = Axis(d, axis), lo = Axis(min, axis), hi = Axis(max, axis);
                if (Mathf.Abs(dir) < 1e-8f)
                {
                    if (origin < lo || origin > hi) return false;
                    continue;
                }
                float t1 = (lo - origin) / dir, t2 = (hi - origin) / dir;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tEnter) { tEnter = t1; enterAxis = axis; }
                if (t2 < tExit) tExit = t2;
                if (tEnter > tExit) return false;
            }
            if (tEnter < 0f) return false;
            distance = tEnter;
            float sign = Axis(d, enterAxis) > 0f ? -1f : 1f;
            normal = new Vector3(enterAxis == 0 ? sign : 0f, enterAxis == 1 ? sign : 0f, enterAxis == 2 ? sign : 0f);
            return true;
        }

        private static float Axis(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;
    }
}
