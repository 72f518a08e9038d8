/*
 * Holds a map's scene name, display name and thumbnails, the network prefabs its scene uses, and
 * six groups of environment overrides. Each group is a serializable nested class of Optional
 * fields, so each value can be left unset in the inspector. Code reading them must check HasValue
 * first, since Value throws InvalidOperationException when unset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace FireworksMania.Core.Definitions
{
    /// <summary>
    /// A playable map: its scene, how it is shown in the map list, the network prefabs its scene
    /// needs, and the environment settings it overrides when loaded.
    /// </summary>
    [CreateAssetMenu(fileName = "New Map Definition", menuName = "Fireworks Mania/Map Definition")]
    public class MapDefinition : ScriptableObject
    {
        [SerializeField] private string _mapName;
        [SerializeField] private string _sceneName;
        [SerializeField] private List<Sprite> _thumbnails;
        [SerializeField] private List<GameObject> _networkObjectPrefabs;

        /// <summary>
        /// Header only groups the following fields in the inspector; it does not change how they
        /// are stored.
        /// </summary>
        [Header("Overrides")]
        [SerializeField] private MapGameSettings _gameSettings;
        [SerializeField] private MapLightingSettings _lightingSettings;
        [SerializeField] private MapSkySettings _skySettings;
        [SerializeField] private MapAudioSettings _audioSettings;
        [SerializeField] private MapTimeSettings _timeSettings;
        [SerializeField] private MapWeatherSettings _weatherSettings;

        public string MapName => _mapName;
        public string SceneName => _sceneName;
        public IEnumerable<Sprite> Thumbnails => _thumbnails;
        /// <summary>
        /// Returns the serialized list itself rather than a read-only view, so a caller that
        /// changes it changes this asset's list.
        /// </summary>
        public List<GameObject> NetworkObjectPrefabs => _networkObjectPrefabs;

        public MapGameSettings GameSettings => _gameSettings;
        public MapLightingSettings LightingSettings => _lightingSettings;
        public MapSkySettings SkySettings => _skySettings;
        public MapAudioSettings AudioSettings => _audioSettings;
        public MapTimeSettings TimeSettings => _timeSettings;
        public MapWeatherSettings WeatherSettings => _weatherSettings;

        /// <summary>
        /// Marked Serializable so Unity stores and shows the group inside the asset; the other
        /// groups below follow the same pattern.
        /// </summary>
        [Serializable]
        public class MapGameSettings
        {
            public Optional<float> ObjectCatcherDepth;
        }

        [Serializable]
        public class MapLightingSettings
        {
            public Optional<AnimationCurve> AmbientIntensityCurve;
            public Optional<Gradient> AmbientSkyColorGradient;
            public Optional<AnimationCurve> SunIntensityCurve;
            public Optional<AnimationCurve> MoonIntensityCurve;
            public Optional<AmbientMode> AmbientMode;
        }

        [Serializable]
        public class MapSkySettings
        {
            public Optional<AnimationCurve> IntensityCurve;
            public Optional<float> Intensity;
        }

        [Serializable]
        public class MapAudioSettings
        {
            public Optional<AudioClip> AmbientDayClip;
            public Optional<AnimationCurve> AmbientDayVolumeCurve;
            public Optional<AudioClip> AmbientNightClip;
            public Optional<AnimationCurve> AmbientNightVolumeCurve;
        }

        [Serializable]
        public class MapTimeSettings
        {
            public Optional<float> StartTimeOfDay;
            public Optional<int> startMonth;
        }

        [Serializable]
        public class MapWeatherSettings
        {
            /// <summary>
            /// When unset, the map does not override the start weather.
            /// </summary>
            public Optional<WeatherPresetType> StartWeather;
        }
    }
}
