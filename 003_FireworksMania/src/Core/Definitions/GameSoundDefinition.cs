using System.Collections.Generic;
using UnityEngine;

namespace FireworksMania.Core.Definitions
{
    /// <summary>
    /// A sound group, played by the asset's name: one clip is picked from the variations, on the
    /// given bus, with the given volume, distances, pitch range and fades.
    /// </summary>
    [CreateAssetMenu(fileName = "New Game Sound Definition", menuName = "Fireworks Mania/Game Sound Definition")]
    public class GameSoundDefinition : ScriptableObject
    {
        [SerializeField] private List<AudioClip> _audioVariationClips;
        [SerializeField] private SoundBusGroups _soundBus = SoundBusGroups.WorldSounds;
        [SerializeField] private float _volume = 1f;
        [SerializeField] private bool _loop;
        [SerializeField] private float _minDistance = 1f;
        [SerializeField] private float _maxDistance = 500f;
        [SerializeField] private float _randomPitchMin;
        [SerializeField] private float _randomPitchMax;
        [SerializeField] private float _fadeInTime;
        [SerializeField] private float _fadeOutTime;

        public IEnumerable<AudioClip> AudioVariationClips => _audioVariationClips;
        public SoundBusGroups SoundBus => _soundBus;
        public float Volume => _volume;
        public bool Loop => _loop;
        public float MinDistance => _minDistance;
        public float MaxDistance => _maxDistance;
        public float RandomPitchMin => _randomPitchMin;
        public float RandomPitchMax => _randomPitchMax;
        public float FadeInTime => _fadeInTime;
        public float FadeOutTime => _fadeOutTime;
    }
}
