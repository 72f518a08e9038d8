/*
 * Holds the player's settings as a single scene-wide instance, storing each one in PlayerPrefs
 * under "Setting_" plus the name of the property that reads or writes it. Every setter raises
 * OnSettingChanged with that name, and some also apply the value at once: volumes go to the audio
 * mixer, quality level to QualitySettings and camera shake to CoreSettings. Awake enforces the
 * single instance, builds the deduplicated resolution list and mirrors camera shake; Start then
 * applies quality, display and volume settings. Display-related setters only store their values,
 * so callers must invoke ApplyDisplaySettings afterwards.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using FireworksMania.Assets.FireworksMania.Scripts.Common;
using FireworksMania.Core;
using FireworksMania.Core.Utilities;
using FireworksMania.Core.Utilities.SingletonScripts;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Audio;

namespace FireworksMania.Common
{
    /// <summary>
    /// Payload of OnSettingChanged; PropertyName is the setter's property name captured by
    /// CallerMemberName, such as "MasterVolume".
    /// </summary>
    public struct OnSettingChangedArgs
    {
        public OnSettingChangedArgs(SettingsManager settingsManager, [CanBeNull] string propertyName = null)
        {
            SettingsManager = settingsManager;
            PropertyName = propertyName;
        }

        public SettingsManager SettingsManager { get; set; }

        [CanBeNull]
        public string PropertyName { get; set; }
    }
    
    public class SettingsManager : MonoBehaviour
    {
        public const byte MAX_MODULE_INDEX = 12;
        public const byte MAX_CUE_INDEX = 36;

        public const GameEvents ActiveGameEvents = GameEvents.None;

        [Header("Audio")]
        [SerializeField] private AudioMixer _masterAudioMixer;
        
        /// <summary>
        /// MasterVolume and AmbientVolume pass these mixer names as their PlayerPrefs key names;
        /// because each equals its property name, the key stays "Setting_MasterVolume" either way.
        /// </summary>
        private const string MasterVolumeMixerParameterName = "MasterVolume";
        private const string AmbientVolumeMixerParameterName = "AmbientVolume";
        private const string VoiceVolumeMixerParameterName = "VoiceVolume";
        private const string DefaultVolumeMixerParameterName = "DefaultVolume";
        private const string ExplosionVolumeMixerParameterName = "ExplosionVolume";
        
        private static SettingsManager _instance;
        private const  string          Settingsprefix = "Setting_";
        
        /// <summary>
        /// Width and height pairs only, widest first; ResolutionIndex indexes this array.
        /// </summary>
        private Resolution[] _supportedResolutions;

        public static SettingsManager Instance => _instance;

        public event Action<OnSettingChangedArgs> OnSettingChanged;

        private void Awake()
        {
            // A second instance throws instead of replacing the first; _instance is assigned only
            // here.
            if (Instance != null)
            {
                throw new UnityException("SettingsManager instance already exists - that should never happen there should only ever be one");
            }

            _instance = this;

            // Must happen before Start, whose ApplyDisplaySettings indexes _supportedResolutions.
            InitializeSupportedResolutions();
            
            ApplyGlobalSettingsToCoreSettings();
        }
        
        private void Start()
        {
            _masterAudioMixer.CheckNotNull(this);

            ApplyQualitySettings();
            ApplyDisplaySettings();
            ApplyVolumeSettings();
        }
        
        private void OnDestroy()
        {
        }

        private void ApplyGlobalSettingsToCoreSettings()
        {
            CoreSettings.EnableCameraShake = EnableCameraShake;
        }

        private void InitializeSupportedResolutions()
        {
            // Copying only width and height drops the refresh rate, so Distinct merges modes that
            // differ only by rate: 1920x1080 at 60 Hz and at 144 Hz become one entry.
            // OrderByDescending is stable, so equal widths keep their Screen.resolutions order.
            _supportedResolutions = Screen.resolutions.Select(x => new Resolution { width = x.width, height = x.height }).Distinct().OrderByDescending(x => x.width).ToArray();
        }
        
        /// <summary>
        /// Public because the display setters below only persist values; call this after changing
        /// ResolutionIndex, FullScreenMode, FrameRateLimit or EnableVSync.
        /// </summary>
        public void ApplyDisplaySettings()
        {
            ApplyResolutionAndFullscreenMode();
            ApplyVSyncAndFpsLimit();
        }

        private void ApplyVolumeSettings()
        {
            SetVolumeOnAudioMixer(MasterVolume, MasterVolumeMixerParameterName);
            SetVolumeOnAudioMixer(AmbientVolume, AmbientVolumeMixerParameterName);
            SetLinearVolumeOnAudioMixer(VoiceOutputVolume, VoiceVolumeMixerParameterName);
            // One SFX setting drives two mixer groups, and voice alone uses the linear mapping.
            SetVolumeOnAudioMixer(SFXVolume, DefaultVolumeMixerParameterName);
            SetVolumeOnAudioMixer(SFXVolume, ExplosionVolumeMixerParameterName);
        }

        private void ApplyQualitySettings()
        {
            QualitySettings.SetQualityLevel(QualityLevel);
            // Each Unity quality level carries its own vSync count, so the player's VSync and
            // frame cap are reapplied after switching levels.
            ApplyVSyncAndFpsLimit();
        }

        private void ApplyVSyncAndFpsLimit()
        {
            // With VSync on, the frame rate is capped at the display's refresh rate with
            // vSyncCount 0 rather than hardware vsync; 59.94 Hz rounds to 60 and 143.5 to 144.
            if (EnableVSync == true)
            {
                try
                {
                    var mainWindowDisplayInfo = Screen.mainWindowDisplayInfo;
                    Application.targetFrameRate = (int)Math.Round(mainWindowDisplayInfo.refreshRate.value, MidpointRounding.AwayFromZero);
                    QualitySettings.vSyncCount = 0;
                }
                catch
                {
                    // Fallback: real vsync on every frame, and -1 for the platform's default frame
                    // rate.
                    QualitySettings.vSyncCount = 1;
                    Application.targetFrameRate = -1;
                    Debug.LogWarning("Unable to get main window display info for vsync, falling back to normal vsync");
                }
            }
            else
            {
                // vSyncCount must be 0 here because Unity ignores targetFrameRate while vSync is
                // active.
                QualitySettings.vSyncCount = 0;
                Application.targetFrameRate = FrameRateLimit;
            }
        }
        
        private void ApplyResolutionAndFullscreenMode()
        {
            // ResolutionIndex defaults to 0, the widest mode; an out-of-range stored index leaves
            // the resolution unchanged and only logs an error.
            if (ResolutionIndex >= 0 && ResolutionIndex < _supportedResolutions.Count())
            {
                var resolution = _supportedResolutions[ResolutionIndex];
            
                Screen.SetResolution(resolution.width, resolution.height, FullScreenMode);
                
                // Screen.SetResolution takes effect after the call returns, so the log waits one
                // second to report the applied values.
                Invoke(nameof(LogAppliedResolution), 1);
            }
            else
            {
                Debug.LogError(string.Format("Unable to apply graphics settings '{0}', FullscreenMode = '{1}', FrameRateLimit = '{2}' due to resolution not found in supported resolutions", Screen.currentResolution, Screen.fullScreenMode, FrameRateLimit));
            }
        }

        private void LogAppliedResolution()
        {
            Debug.Log(string.Format("Applied graphics settings '{0}', FullscreenMode = '{1}', FrameRateLimit = '{2}', VsyncCount = '{3}', EnableVSync = '{4}' Quality = '{5}', TargetFrameRate = '{6}'",
                Screen.currentResolution, 
                Screen.fullScreenMode, 
                FrameRateLimit, 
                QualitySettings.vSyncCount,
                EnableVSync,
                QualitySettings.GetQualityLevel(),
                Application.targetFrameRate
            ));
        }
        
        public Resolution[] GetSupportedResolutions()
        {
            return _supportedResolutions;
        }

        /// <summary>
        /// Finds the entry matching the current window size; a miss also returns 0, the widest
        /// mode, so callers can't tell the two apart.
        /// </summary>
        public int GetCurrentResolutionIndex()
        {
            for (int i = 0; i < _supportedResolutions.Count(); i++)
            {
                var resolution = _supportedResolutions[i];
                if (resolution.width == Screen.width && resolution.height == Screen.height)
                {
                    return i;
                }
                
            }
            
            return 0;
        }

        private void SetVolumeOnAudioMixer(float volumeAsPercentageFloat, string mixerName)
        {
            // Log10(0) is negative infinity, so silence is set directly to -80 dB, the same floor
            // the linear mapping uses.
            if (volumeAsPercentageFloat == 0)
            {
                _masterAudioMixer.SetFloat(mixerName, -80);
                return;
            }

            // Converts percent to decibels: 100 gives 0 dB, 50 about -6 dB and 10 gives -20 dB.
            _masterAudioMixer.SetFloat(mixerName, Mathf.Log10(volumeAsPercentageFloat / 100) * 20);
        }

        private void SetLinearVolumeOnAudioMixer(float volumeAsPercentageFloat, string mixerName)
        {
            // A straight line from -80 dB at 0 to +10 dB at 100; the default of 90 gives +1 dB,
            // and about 88.9 gives 0 dB.
            _masterAudioMixer.SetFloat(mixerName, -80 + (volumeAsPercentageFloat / 100 * 90));
        }
        
        #region Properties
        
        public int AudioWeightAmount
        {
            get => GetIntProperty(10);
            // Clamped to 1 to 100 only on write; a read returns the stored value or the default of
            // 10.
            set => SetIntProperty(Math.Clamp(value, 1, 100));
        }

        public int QualityLevel
        {
            get => GetIntProperty(3);
            set
            {
                SetIntProperty(value);
                // Unlike the graphics properties below, quality is applied immediately on set.
                ApplyQualitySettings();
            }
        }

        public bool EnableCameraShake
        {
            get => GetBoolProperty(true);
            set
            {
                SetBoolProperty(value);
                // Mirrored into CoreSettings here and in Awake, so the core side sees the value
                // without reading PlayerPrefs.
                CoreSettings.EnableCameraShake = value;
            }
        }
        
        public bool EnableMenuVideoBackground
        {
            get => GetBoolProperty(true);
            set => SetBoolProperty(value);
        }
        
        public bool EnableMotionBlur
        {
            get => GetBoolProperty(true);
            set => SetBoolProperty(value);
        }

        public bool EnableDynamicDepthOfField
        {
            get => GetBoolProperty(true);
            set => SetBoolProperty(value);
        }
        
        public bool MouseInvertY
        {
            get => GetBoolProperty(false);
            set => SetBoolProperty(value);
        }
        
        public float MouseSensitivity
        {
            get => GetFloatProperty(1);
            set => SetFloatProperty(value);
        }

        public float FieldOfView
        {
            get => GetFloatProperty(70);
            set => SetFloatProperty(value);
        }

        public float FuseConnectionVisibilityDistance
        {
            get => GetFloatProperty(10);
            set => SetFloatProperty(value);
        }

        public float FlashlightIntensity
        {
            get => GetFloatProperty(25);
            set => SetFloatProperty(value);
        }
            
        public float MasterVolume
        {
            get => GetFloatProperty(100, MasterVolumeMixerParameterName);
            set
            {
                SetFloatProperty(value, MasterVolumeMixerParameterName);
                // Stores the value, then pushes it to the mixer, so the change is audible at once.
                SetVolumeOnAudioMixer(value, MasterVolumeMixerParameterName);
            }
        }
        
        public float AmbientVolume
        {
            get => GetFloatProperty(100, AmbientVolumeMixerParameterName);
            set
            {
                SetFloatProperty(value, AmbientVolumeMixerParameterName);
                SetVolumeOnAudioMixer(value, AmbientVolumeMixerParameterName);
            }
        }
        
        public float VoiceOutputVolume
        {
            // Clamped to 0 to 100 only on read; the setter stores the raw value.
            get => Math.Clamp(GetFloatProperty(90f), 0, 100);
            set
            {
                SetFloatProperty(value);
                SetLinearVolumeOnAudioMixer(value, VoiceVolumeMixerParameterName);
            }
        }

        public float SFXVolume
        {
            get => GetFloatProperty(100);
            set
            {
                SetFloatProperty(value);
                SetVolumeOnAudioMixer(value, DefaultVolumeMixerParameterName);
                SetVolumeOnAudioMixer(value, ExplosionVolumeMixerParameterName);
            }
        }
        
        public bool HaveClearedModCache2024_12_6
        {
            get => GetBoolProperty();
            set => SetBoolProperty(value);
        }

        #region Graphics

        public int FrameRateLimit
        {
            get => GetIntProperty(60);
            set => SetIntProperty(value);
        }
        
        public bool EnableVSync
        {
            get => GetBoolProperty(true);
            set => SetBoolProperty(value);
        }
        
        public FullScreenMode FullScreenMode
        {
            // Stored as the enum's int value; the default is exclusive full screen.
            get => (FullScreenMode)GetIntProperty((int)FullScreenMode.ExclusiveFullScreen);
            set => SetIntProperty((int)value);
        }

        public int ResolutionIndex
        {
            // Defaults to 0, the widest supported mode.
            get => GetIntProperty();
            set => SetIntProperty(value);
        }
        
        #endregion Graphics

        #region Audio

        public int VoiceInputVolume
        {
            get => GetIntProperty();
            set => SetIntProperty(value);
        }

        public bool VoicePushToTalk
        {
            get => GetBoolProperty(true);
            set => SetBoolProperty(value);
        }
        
        public bool EnableEchoCancellation
        {
            get => GetBoolProperty(true);
            set => SetBoolProperty(value);
        }

        #endregion Audio
        
        public string LastUsedCharacterDefinitionId
        {
            get => GetStringProperty();
            set => SetStringProperty(value);
        }

        /// <summary>
        /// Gets or sets the name of the input device currently in use such as keyboard or gamepad. Best effort but may not always be accurate.
        /// </summary>
        public string InputDeviceName
        {
            get => GetStringProperty();
            set => SetStringProperty(value);
        }
        
        /// <summary>
        /// Gets or sets the input rebinds for user customized bindings as json string.
        /// </summary>
        public string InputRebinds
        {
            get => GetStringProperty();
            set => SetStringProperty(value);
        }
        
        public bool ModTermsOfUseAccepted
        {
            get { return GetBoolProperty(false); }
            set { SetBoolProperty(value); }
        }
        
        #endregion //Properties

        #region PlayerPrefs helper

        /// <summary>
        /// Booleans are stored as 0 or 1. The key comes from the calling property, so renaming a
        /// property changes its key, and earlier saved values fall back to the default.
        /// </summary>
        private void SetBoolProperty(bool value, [CallerMemberName] string propertyName = null)
        {
            PlayerPrefs.SetInt(Settingsprefix + propertyName, Convert.ToInt32(value));
            OnSettingChanged?.Invoke(new OnSettingChangedArgs(this, propertyName));
        }

        private bool GetBoolProperty(bool defaultValue = false, [CallerMemberName] string propertyName = null)
        {
            // Any nonzero stored int reads back as true.
            return Convert.ToBoolean(PlayerPrefs.GetInt(Settingsprefix + propertyName, Convert.ToInt32(defaultValue)));
        }

        /// <summary>
        /// Every setter raises OnSettingChanged even when the value is unchanged; getters never
        /// raise it.
        /// </summary>
        private void SetIntProperty(int value, [CallerMemberName] string propertyName = null)
        {
            PlayerPrefs.SetInt(Settingsprefix + propertyName, value);
            OnSettingChanged?.Invoke(new OnSettingChangedArgs(this, propertyName));
        }

        private int GetIntProperty(int defaultValue = 0, [CallerMemberName] string propertyName = null)
        {
            return PlayerPrefs.GetInt(Settingsprefix + propertyName, defaultValue);
        }

        private void SetFloatProperty(float value, [CallerMemberName] string propertyName = null)
        {
            PlayerPrefs.SetFloat(Settingsprefix + propertyName, value);
            OnSettingChanged?.Invoke(new OnSettingChangedArgs(this, propertyName));
        }

        private float GetFloatProperty(float defaultValue = 0.0f, [CallerMemberName] string propertyName = null)
        {
            return PlayerPrefs.GetFloat(Settingsprefix + propertyName, defaultValue);
        }

        private void SetStringProperty(string value, [CallerMemberName] string propertyName = null)
        {
            PlayerPrefs.SetString(Settingsprefix + propertyName, value);
            OnSettingChanged?.Invoke(new OnSettingChangedArgs(this, propertyName));
        }

        private string GetStringProperty(string defaultValue = "", [CallerMemberName] string propertyName = null)
        {
            return PlayerPrefs.GetString(Settingsprefix + propertyName, defaultValue);
        }

        #endregion PlayerPrefs helper
        
        private void CleanUserConsent()
        {
            // Goes through Instance, so OnSettingChanged fires with PropertyName
            // "ModTermsOfUseAccepted".
            SettingsManager.Instance.ModTermsOfUseAccepted = false;
            // it should be also noted that we need to clean off the unity consent state as well, otherwise the client will still think it has consent to do analytics
            UnityEngine.UnityConsent.EndUserConsent.SetConsentState(new UnityEngine.UnityConsent.ConsentState
            {
                AnalyticsIntent = UnityEngine.UnityConsent.ConsentStatus.Denied,
                AdsIntent = UnityEngine.UnityConsent.ConsentStatus.Denied
            });
        }
        
    }
}
