// Stand-in for Unity's UnityEngine.Animations.RotationConstraint: holds its sources and settings; the constraint is not evaluated.
using System.Collections.Generic;

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }

    public sealed class RotationConstraint : Behaviour
    {
        private readonly List<ConstraintSource> _sources = new List<ConstraintSource>();

        public float weight { get; set; } = 1f;
        public Vector3 rotationOffset { get; set; }
        public bool constraintActive { get; set; }
        public bool locked { get; set; }

        public int AddSource(ConstraintSource source)
        {
            _sources.Add(source);
            return _sources.Count - 1;
        }
    }
}
