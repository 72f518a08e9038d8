// Stand-in for Unity's post-processing stack (UnityEngine.Rendering.PostProcessing): volumes, profiles and effect settings hold the values set on them; no image effect is applied.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.PostProcessing
{
    public abstract class ParameterOverride
    {
        public bool overrideState;
    }

    [Serializable]
    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;

        public ParameterOverride() { }

        public ParameterOverride(T value) => this.value = value;
    }

    [Serializable]
    public sealed class FloatParameter : ParameterOverride<float>
    {
        public FloatParameter() { }

        public FloatParameter(float value) : base(value) { }
    }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
    }

    public sealed class DepthOfField : PostProcessEffectSettings
    {
        public FloatParameter focusDistance = new FloatParameter(10f);
        public FloatParameter aperture = new FloatParameter(5.6f);
    }

    public sealed class MotionBlur : PostProcessEffectSettings
    {
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = (T)settings.Find(s => s is T);
            return outSetting != null;
        }

        public PostProcessEffectSettings AddSettings(Type type)
        {
            if (settings.Exists(s => s.GetType() == type)) throw new InvalidOperationException("Effect already exists in the stack");
            var effect = (PostProcessEffectSettings)ScriptableObject.CreateInstance(type);
            effect.name = type.Name;
            settings.Add(effect);
            return effect;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        private PostProcessProfile _profile;

        // As in the package, the volume's own profile is a copy of the shared one, made when first read.
        public PostProcessProfile profile
        {
            get
            {
                if (_profile == null)
                {
                    _profile = ScriptableObject.CreateInstance<PostProcessProfile>();
                    if (sharedProfile != null) _profile.settings.AddRange(sharedProfile.settings.Select(s => Instantiate(s)));
                }
                return _profile;
            }
            set => _profile = value;
        }
    }
}
