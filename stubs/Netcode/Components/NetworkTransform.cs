// Stand-in for Netcode's transform and rigidbody sync components: in-process there is nothing to sync; Teleport moves the transform.
using UnityEngine;

namespace Unity.Netcode.Components
{
    public class NetworkTransform : NetworkBehaviour
    {
        public bool SyncScaleX = true;
        public bool SyncScaleY = true;
        public bool SyncScaleZ = true;

        public void Teleport(Vector3 newPosition, Quaternion newRotation, Vector3 newScale)
        {
            transform.position = newPosition;
            transform.rotation = newRotation;
            transform.localScale = newScale;
        }

        /// <summary>Whether the server, not the owner, moves the transform.</summary>
        protected virtual bool OnIsServerAuthoritative() => true;
    }

    public class NetworkRigidbody : NetworkBehaviour
    {
    }
}
