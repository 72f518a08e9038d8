/*
 * Mirrors the Enviro sky system's day/night state and wind speed into two NetworkVariables and
 * maps the game's quality setting onto Enviro's quality presets. On the server, Enviro's day,
 * night and weather events write those variables, and Refresh re-reads Enviro at spawn and after
 * each scene load. On every peer, a night change is broadcast as a day/night message and a wind
 * change is written back into Enviro's target weather override. Awake and Start subscribe before
 * OnNetworkSpawn, which requires an Enviro instance in the scene.
 */
using System;
using Enviro;
using FireworksMania.Core.Common;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Common;

public class EnviroSkyManager : NetworkBehaviour, IEnviroSkyManager
{
    /// <summary>
    /// -1 means no quality has been applied yet, so the first check differs from any non-negative
    /// QualityLevel.
    /// </summary>
    private int _qualitySettingsIndex = -1;

    private void Awake()
    {
        Messenger.AddListener<MessengerEventLoadSceneCompleted>(OnLoadSceneCompleted);
    }

    private void Start()
    {
        SettingsManager.Instance.OnSettingChanged += SettingsManagerOnSettingChanged;
        // A null property name is treated as "all settings", so this call applies the current
        // quality once at startup.
        SettingsManagerOnSettingChanged(new OnSettingChangedArgs(SettingsManager.Instance, null));
    }

    /// <inheritdoc />
    public override void OnNetworkSpawn()
    {
        if (EnviroManager.instance.OrNull() == null)
        {
            throw new UnityException("An EnviroSky instance in the scene is needed to function.");
        }

        // Only the server subscribes, because NetworkVariables are server-written by default and
        // these handlers write them.
        if (IsServer)
        {
            EnviroManager.instance.OnDayTime += Instance_OnDayTime;
            EnviroManager.instance.OnNightTime += Instance_OnNightTime;

            // for weather system
            EnviroManager.instance.OnWeatherChanged += Instance_OnWeatherChanged;
        }

        // Runs on every peer and broadcasts the inverted value, so the message carries true for
        // day.
        _isNight.OnValueChanged += (previousValue, isNight) =>
        {
            Messenger.Broadcast(new MessengerEventDayNightChanged(false == isNight));
        };

        // Runs on every peer, including the server that set the value, keeping each local Enviro
        // wind in line with the synced one.
        _windSpeed.OnValueChanged += (previousValue, newValue) =>
        {
            EnviroManager.instance.Weather.targetWeatherType.environmentOverride.windSpeed = newValue;
        };

        // Refresh writes only on the server; clients keep the values received from it.
        Refresh();
        ApplyEnviroSkyQualitySettings();

        base.OnNetworkSpawn();
    }

    /// <inheritdoc />
    public override void OnDestroy()
    {
        if (EnviroManager.instance != null)
        {
            EnviroManager.instance.OnDayTime -= Instance_OnDayTime;
            EnviroManager.instance.OnNightTime -= Instance_OnNightTime;
            EnviroManager.instance.OnWeatherChanged -= Instance_OnWeatherChanged;
        }

        SettingsManager.Instance.OnSettingChanged -= SettingsManagerOnSettingChanged;
        Messenger.RemoveListener<MessengerEventLoadSceneCompleted>(OnLoadSceneCompleted);
        base.OnDestroy();
    }

    private void SettingsManagerOnSettingChanged(OnSettingChangedArgs args)
    {
        // Reacts to a QualityLevel change or a null name, the all-settings case.
        if (args.PropertyName is nameof(SettingsManager.QualityLevel) or null)
        {
            // Skips reapplying when the level matches the one last applied.
            if (_qualitySettingsIndex != args.SettingsManager.QualityLevel)
            {
                ApplyEnviroSkyQualitySettings();
            }
        }
    }

    private void ApplyEnviroSkyQualitySettings()
    {
        if (EnviroManager.instance != null)
        {
            _qualitySettingsIndex = SettingsManager.Instance.QualityLevel;
            // The level is clamped to Enviro's preset list, e.g. level 5 with 3 presets gives
            // index 2, and -1 gives 0.
            int index = Math.Clamp(_qualitySettingsIndex, 0, EnviroManager.instance.Quality.Settings.Qualities.Count - 1);
            EnviroManager.instance.Quality.Settings.defaultQuality = EnviroManager.instance.Quality.Settings.Qualities[index];
        }
    }

    private void Refresh()
    {
        if (EnviroManager.instance != null && IsServer)
        {
            _windSpeed.Value = EnviroManager.instance.Weather.targetWeatherType.environmentOverride.windSpeed;
            _isNight.Value = EnviroManager.instance.isNight;
        }
    }

    public bool IsNight => _isNight.Value;

    public float Windspeed
    {
        get => _windSpeed.Value;
        set
        {
            // Writes from clients are silently ignored rather than rejected.
            if (IsServer == false)
            {
                return;
            }

            _windSpeed.Value = value;
        }
    }

    private void OnLoadSceneCompleted(MessengerEventLoadSceneCompleted arg)
    {
        Refresh();
    }

    private void Instance_OnNightTime()
    {
        _isNight.Value = true;
    }

    private void Instance_OnDayTime()
    {
        _isNight.Value = false;
    }

    // for weather system
    private void Instance_OnWeatherChanged(EnviroWeatherType weatherType)
    {
        // Weather changed, update windspeed
        _windSpeed.Value = weatherType.environmentOverride.windSpeed;
        // Day/night is re-read here as well, so a weather change also resyncs it.
        _isNight.Value = EnviroManager.instance.isNight;
    }

    private readonly NetworkVariable<float> _windSpeed = new();
    /// <summary>
    /// Clients see night until the server's first write arrives, and wind speed starts at 0.
    /// </summary>
    private readonly NetworkVariable<bool> _isNight = new(true);
}
