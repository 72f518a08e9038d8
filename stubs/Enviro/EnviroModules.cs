// Stand-in for Enviro 3's modules (time, weather, quality, lighting, sky, audio, reflections) and their settings: they hold the values set on them; time and weather report their changes to the EnviroManager.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Enviro
{
    [Serializable]
    public class EnviroTimeModule
    {
        // Night lasts from this hour until the morning hour.
        public const float NightStartHour = 18f;
        public const float MorningHour = 6f;

        [NonSerialized] internal EnviroManager manager;
        [SerializeField] private float _timeOfDay = 12f;

        public EnviroTimeSettings Settings = new EnviroTimeSettings();
        public int months = 1;

        public int hours => (int)_timeOfDay;
        public int minutes => (int)((_timeOfDay - hours) * 60f);

        public float GetTimeOfDay()
        {
            return _timeOfDay;
        }

        public void SetTimeOfDay(float timeOfDay)
        {
            _timeOfDay = Mathf.Repeat(timeOfDay, 24f);
            UpdateModule();
        }

        public void UpdateModule()
        {
            if (manager)
            {
                manager.RefreshDayNight();
            }
        }

        internal bool IsNightHour()
        {
            return _timeOfDay >= NightStartHour || _timeOfDay < MorningHour;
        }

        // A simulated day of 24 hours lasts cycleLengthInMinutes of game time.
        internal void Advance(float deltaTime)
        {
            if (Settings.simulate && Settings.cycleLengthInMinutes > 0f)
            {
                SetTimeOfDay(_timeOfDay + deltaTime / (Settings.cycleLengthInMinutes * 60f) * 24f);
            }
        }
    }

    [Serializable]
    public class EnviroTimeSettings
    {
        public bool simulate;
        public float cycleLengthInMinutes = 10f;
    }

    [Serializable]
    public class EnviroWeatherModule
    {
        [NonSerialized] internal EnviroManager manager;

        public EnviroWeatherSettings Settings = new EnviroWeatherSettings();
        public EnviroWeatherType targetWeatherType;

        public EnviroWeatherModule()
        {
            targetWeatherType = Settings.weatherTypes[0];
        }

        /// <summary>
        /// Here the new weather takes effect and is reported at once, while Enviro blends from the
        /// current weather toward the target over a transition.
        /// </summary>
        public void ChangeWeather(EnviroWeatherType weatherType)
        {
            if (weatherType == null || weatherType == targetWeatherType)
            {
                return;
            }

            targetWeatherType = weatherType;
            if (manager)
            {
                manager.RaiseWeatherChanged(weatherType);
            }
        }

        public void UpdateModule()
        {
        }
    }

    [Serializable]
    public class EnviroWeatherSettings
    {
        public List<EnviroWeatherType> weatherTypes = new List<EnviroWeatherType> { new EnviroWeatherType { name = "Clear Sky" } };
    }

    [Serializable]
    public class EnviroWeatherType
    {
        public string name = string.Empty;
        public EnviroWeatherEnvironmentOverride environmentOverride = new EnviroWeatherEnvironmentOverride();
        public EnviroWeatherFogOverride fogOverride = new EnviroWeatherFogOverride();
    }

    [Serializable]
    public class EnviroWeatherEnvironmentOverride
    {
        public float windSpeed;
        public float windTurbulence;
        public float windDirectionX;
        public float windDirectionY;
    }

    [Serializable]
    public class EnviroWeatherFogOverride
    {
        public float fogDensity;
        public float fogDensity2;
    }

    [Serializable]
    public class EnviroQualityModule
    {
        public EnviroQualitySettings Settings = new EnviroQualitySettings();
    }

    [Serializable]
    public class EnviroQualitySettings
    {
        public List<EnviroQuality> Qualities = new List<EnviroQuality>
        {
            new EnviroQuality { name = "Low" },
            new EnviroQuality { name = "Medium" },
            new EnviroQuality { name = "High" }
        };

        public EnviroQuality defaultQuality;
    }

    [Serializable]
    public class EnviroQuality
    {
        public string name = string.Empty;
    }

    [Serializable]
    public class EnviroLightingModule
    {
        public EnviroLightingSettings Settings = new EnviroLightingSettings();

        public void ApplyLightingChanges()
        {
        }
    }

    [Serializable]
    public class EnviroLightingSettings
    {
        public AnimationCurve sunIntensityCurve = new AnimationCurve();
        public AnimationCurve moonIntensityCurve = new AnimationCurve();
        public AnimationCurve ambientIntensityCurve = new AnimationCurve();
        public Gradient ambientSkyColorGradient = new Gradient();
        public AmbientMode ambientMode = AmbientMode.Skybox;
    }

    [Serializable]
    public class EnviroSkyModule
    {
        public EnviroSkySettings Settings = new EnviroSkySettings();

        public void SetupSkybox()
        {
        }
    }

    [Serializable]
    public class EnviroSkySettings
    {
        public AnimationCurve intensityCurve = new AnimationCurve();
        public float intensity = 1f;
    }

    [Serializable]
    public class EnviroAudioModule
    {
        public EnviroAudioSettings Settings = new EnviroAudioSettings();

        public void CreateAudio()
        {
        }
    }

    [Serializable]
    public class EnviroAudioSettings
    {
        // Slot 0 plays by day, slot 1 by night.
        public List<EnviroAudioClipSettings> ambientClips = new List<EnviroAudioClipSettings> { new EnviroAudioClipSettings(), new EnviroAudioClipSettings() };
    }

    [Serializable]
    public class EnviroAudioClipSettings
    {
        public AudioClip audioClip;
        public AnimationCurve volumeCurve = new AnimationCurve();
    }

    [Serializable]
    public class EnviroReflectionsModule
    {
        /// <summary>
        /// Renders nothing in this stub and ignores both flags, unlike Enviro, which renders its
        /// global reflection probe here.
        /// </summary>
        public void RenderGlobalReflectionProbe(bool forced, bool custom)
        {
        }
    }
}
