// Stand-in for Unity's animation types (Animator, Avatar, RuntimeAnimatorController, AnimationCurve, Keyframe, Gradient): plain holders of the values set on them; nothing is animated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public struct HumanBone
    {
        public string humanName { get; set; }
        public string boneName { get; set; }
    }

    public struct HumanDescription
    {
        public HumanBone[] human;
    }

    public class Avatar : Object
    {
        public HumanDescription humanDescription { get; set; } = new HumanDescription { human = new HumanBone[0] };
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }

        public void SetFloat(string name, float value) => _parameters[name] = value;
        public void SetBool(string name, bool value) => _parameters[name] = value;

        // Rebinds the animated properties in the engine; here the parameters are kept.
        public void Rebind() { }
    }

    [Serializable]
    public struct Keyframe
    {
        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }

        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    [Serializable]
    public class AnimationCurve
    {
        private readonly Keyframe[] _keys;

        public AnimationCurve(params Keyframe[] keys) => _keys = keys ?? new Keyframe[0];

        // Gives the key equal in and out tangents: the mean of the slopes to its neighbours, scaled down by weight.
        public void SmoothTangents(int index, float weight)
        {
            Keyframe key = _keys[index];
            float inSlope = index > 0 ? Slope(_keys[index - 1], key) : 0f;
            float outSlope = index < _keys.Length - 1 ? Slope(key, _keys[index + 1]) : 0f;
            int count = (index > 0 ? 1 : 0) + (index < _keys.Length - 1 ? 1 : 0);
            float tangent = count == 0 ? 0f : (inSlope + outSlope) / count * (1f - Mathf.Clamp01(weight));
            key.inTangent = tangent;
            key.outTangent = tangent;
            _keys[index] = key;
        }

        private static float Slope(Keyframe a, Keyframe b) => b.time == a.time ? 0f : (b.value - a.value) / (b.time - a.time);
    }

    [Serializable]
    public class Gradient
    {
    }
}
