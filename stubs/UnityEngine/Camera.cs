// Stand-in for Unity's UnityEngine.Camera: a perspective projection over the screen size, for the points and rays the code asks for; nothing is drawn.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        /// <summary>
        /// Pixel size is always the full screen here, whereas Unity uses the camera's own pixel
        /// rectangle, which shrinks when the camera's viewport rect covers less than the screen.
        /// </summary>
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;

        // Camera-space offset of a viewport point at depth 1.
        private Vector3 ViewportDirection(Vector3 viewport)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3((viewport.x * 2f - 1f) * tan * aspect, (viewport.y * 2f - 1f) * tan, 1f);
        }

        public Ray ViewportPointToRay(Vector3 pos)
        {
            Vector3 direction = transform.rotation * ViewportDirection(pos);
            return new Ray(transform.position + direction * nearClipPlane, direction);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position) => transform.position + transform.rotation * (ViewportDirection(position) * position.z);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (Mathf.Abs(local.z) < 1e-6f) return new Vector3(pixelWidth * 0.5f, pixelHeight * 0.5f, local.z);
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float vx = (local.x / (local.z * tan * aspect) + 1f) * 0.5f;
            float vy = (local.y / (local.z * tan) + 1f) * 0.5f;
            return new Vector3(vx * pixelWidth, vy * pixelHeight, local.z);
        }
    }
}
