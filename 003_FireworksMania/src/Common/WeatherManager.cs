/*
 * Keeps the session weather in a server-written NetworkVariable and applies it to the Enviro sky
 * on each peer. _appliedWeather records what this peer last applied. Before spawning it is also
 * what the Weather getter returns. At spawn the server seeds the network value from
 * _appliedWeather, and clients apply the synced value. After that, every change reaches
 * SetEnviroSkyWeather through the OnValueChanged handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enviro;
using FireworksMania.Core.Definitions;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Common
{
    /// <summary>
    /// The weather of the session. The host sets it and every peer applies it to its sky; a weather
    /// preset is the Enviro weather type at the same index.
    /// </summary>
    public class WeatherManager : NetworkBehaviour
    {
        /// <summary>
        /// The most recent Awake wins; OnDestroy clears it only when it still points at the
        /// destroyed object.
        /// </summary>
        private static WeatherManager _instance;

        private readonly NetworkVariable<WeatherPresetType> _weather = new NetworkVariable<WeatherPresetType>(WeatherPresetType.Clear);
        /// <summary>
        /// Holds the weather a map sets before the network spawn, so the server can publish it at
        /// spawn.
        /// </summary>
        private WeatherPresetType _appliedWeather = WeatherPresetType.Clear;

        public static WeatherManager Instance => _instance;

        public IEnumerable<WeatherPresetType> WeatherPresets => Enum.GetValues(typeof(WeatherPresetType)).Cast<WeatherPresetType>();

        public WeatherPresetType Weather
        {
            get => IsSpawned ? _weather.Value : _appliedWeather;
            set
            {
                // Writes from clients are dropped silently; only the server changes the shared
                // weather.
                if (!IsServer)
                {
                    return;
                }

                _weather.Value = value;
            }
        }

        private void Awake()
        {
            _instance = this;
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            _weather.OnValueChanged += OnWeatherValueChanged;

            // The server starts from the weather the map set up; clients apply the host's.
            if (IsServer)
            {
                _weather.Value = _appliedWeather;
            }
            else
            {
                // Clients apply the synced value directly once, since the handler covers later
                // changes.
                SetEnviroSkyWeather(_weather.Value);
            }
        }

        public override void OnNetworkDespawn()
        {
            _weather.OnValueChanged -= OnWeatherValueChanged;
            base.OnNetworkDespawn();
        }

        public override void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }

            base.OnDestroy();
        }

        public void SetEnviroSkyWeather(WeatherPresetType weather)
        {
            // Recorded before the Enviro check, so Weather still reports the value when there is
            // no sky.
            _appliedWeather = weather;

            if (EnviroManager.instance == null)
            {
                return;
            }

            var weatherTypes = EnviroManager.instance.Weather.Settings.weatherTypes;
            var index = (int)weather;
            // The enum's numeric value is the index, so a preset with value 2 picks
            // weatherTypes[2]. A value with no matching entry logs a warning and leaves the sky as
            // it is.
            if (index < 0 || index >= weatherTypes.Count)
            {
                Debug.LogWarning($"No Enviro weather type for weather '{weather}'", this);
                return;
            }

            EnviroManager.instance.Weather.ChangeWeather(weatherTypes[index]);
        }

        private void OnWeatherValueChanged(WeatherPresetType previousValue, WeatherPresetType newValue)
        {
            SetEnviroSkyWeather(newValue);
        }
    }
}
