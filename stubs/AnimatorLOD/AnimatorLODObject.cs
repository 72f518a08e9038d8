// Stand-in for DevDunk's animator level-of-detail component (DevDunk.AnimatorLOD.AnimatorLODObject): holds the animator, transform and renderers it is told to track.
using UnityEngine;

namespace DevDunk.AnimatorLOD
{
    public class AnimatorLODObject : MonoBehaviour
    {
        public SkinnedMeshRenderer[] SkinnedMeshRenderers = new SkinnedMeshRenderer[0];
        public Animator TrackedAnimatorComponent;
        public Transform TrackedTransform;
    }
}
