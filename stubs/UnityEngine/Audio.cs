// Stand-in for Unity's audio components and clips (AudioSource, AudioClip, AudioListener, AudioLowPassFilter): hold the values set on them and the play state over time; no sound is made.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public enum AudioSourceCurveType { CustomRolloff, SpatialBlend, ReverbZoneMix, Spread }

    public class AudioBehaviour : Behaviour
    {
    }

    public sealed class AudioClip : Object
    {
        public int frequency => 44100;
        public int samples => 0;
        public float length => (float)samples / frequency;

        // Copies the clip's samples from offsetSamples on; a blank clip is silence.
        public bool GetData(float[] data, int offsetSamples)
        {
            System.Array.Clear(data, 0, data.Length);
            return true;
        }
    }

    public sealed class AudioSource : AudioBehaviour
    {
        private readonly Dictionary<AudioSourceCurveType, AnimationCurve> _curves = new Dictionary<AudioSourceCurveType, AnimationCurve>();
        private bool _playing;
        private float _startTime;

        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) => _curves[type] = curve;

        // Playing from Play until Stop, or until the clip ends when not looping.
        public bool isPlaying => _playing && clip != null && (loop || Time.time - _startTime < clip.length);

        public int timeSamples => isPlaying && clip.samples > 0 ? (int)((Time.time - _startTime) * clip.frequency) % clip.samples : 0;

        public void Play()
        {
            _playing = true;
            _startTime = Time.time;
        }

        public void Stop() => _playing = false;
    }

    public sealed class AudioListener : AudioBehaviour
    {
    }

    public sealed class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }
}
