// Stand-in for Enviro 3's sky manager (Enviro.EnviroManager): keeps time of day, month, day/night and weather as state, runs the day cycle when simulated, and raises OnDayTime/OnNightTime/OnWeatherChanged when they change; lighting, sky, audio and reflections only hold their settings.
using System;
using UnityEngine;

namespace Enviro
{
    public class EnviroManager : MonoBehaviour
    {
        public static EnviroManager instance { get; private set; }

        public EnviroTimeModule Time = new EnviroTimeModule();
        public EnviroWeatherModule Weather = new EnviroWeatherModule();
        public EnviroQualityModule Quality = new EnviroQualityModule();
        public EnviroLightingModule Lighting = new EnviroLightingModule();
        public EnviroSkyModule Sky = new EnviroSkyModule();
        public EnviroAudioModule Audio = new EnviroAudioModule();
        public EnviroReflectionsModule Reflections = new EnviroReflectionsModule();

        public event Action OnDayTime;
        public event Action OnNightTime;
        public event Action<EnviroWeatherType> OnWeatherChanged;

        public bool isNight { get; private set; }

        private void Awake()
        {
            instance = this;
            LoadAllModules();
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        private void Update()
        {
            Time.Advance(UnityEngine.Time.deltaTime);
        }

        public void LoadAllModules()
        {
            Time.manager = this;
            Weather.manager = this;
            isNight = Time.IsNightHour();
        }

        internal void RefreshDayNight()
        {
            bool night = Time.IsNightHour();
            if (night == isNight)
            {
                return;
            }

            isNight = night;
            if (night)
            {
                OnNightTime?.Invoke();
            }
            else
            {
                OnDayTime?.Invoke();
            }
        }

        internal void RaiseWeatherChanged(EnviroWeatherType weatherType)
        {
            OnWeatherChanged?.Invoke(weatherType);
        }
    }
}
