// Stand-in for Unity's UnityEngine.Rigidbody (engine physics body): holds velocity; AddForce and AddExplosionForce change it; nothing is simulated.
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool freezeRotation { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 centerOfMass { get; set; }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>
        /// Unity collects forces and applies them at the next physics step, so velocity read
        /// straight after AddForce is unchanged there. This stub changes linearVelocity at once,
        /// scaling Force and Acceleration by Time.deltaTime.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: linearVelocity += force * (Time.deltaTime / mass); break;
                case ForceMode.Acceleration: linearVelocity += force * Time.deltaTime; break;
                case ForceMode.Impulse: linearVelocity += force / mass; break;
                case ForceMode.VelocityChange: linearVelocity += force; break;
            }
        }

        // Pushes away from the explosion (moved down by upwardsModifier), falling off linearly to zero at explosionRadius.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 center = position;
            Vector3 origin = explosionPosition - new Vector3(0f, upwardsModifier, 0f);
            float distance = Vector3.Distance(center, explosionPosition);
            if (explosionRadius > 0f && distance > explosionRadius) return;
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            Vector3 direction = (center - origin).normalized;
            if (direction == Vector3.zero) direction = Vector3.up;
            AddForce(direction * (explosionForce * falloff), mode);
        }
    }
}
