/*
 * Tests the settings screens against SettingsManager. Each test makes a fresh manager, opens one
 * settings controller with Open and sets its private widgets through GetField. It then checks both
 * the saved setting and where the setting lands: the screen, quality level, post-processing,
 * consent, input or audio mixer. The display and keyboard are shared by the whole process, so the
 * constructor and Dispose reset the display and Dispose releases the keys. Press and ForgetPresses
 * are also used by ConsoleTests.
 */
using System.Collections.Generic;
using Doozy.Runtime.UIManager.Components;
using FireworksMania.Common;
using FireworksMania.Core;
using FireworksMania.Effects;
using FireworksMania.UI.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UnityConsent;
using Xunit;
using InputManager = FireworksMania.Input.InputManager;

namespace FireworksMania.Tests.Startup
{
    public class SettingsTests : GameTest
    {
        private SettingsManager _settings;

        public SettingsTests()
        {
            ResetDisplay();
            // Consent starts from a new, empty ConsentState so no test sees a grant left by an
            // earlier one.
            EndUserConsent.SetConsentState(new ConsentState());
            _settings = new GameObject("SettingsManager").AddComponent<SettingsManager>();
        }

        public override void Dispose()
        {
            base.Dispose();
            ResetDisplay();
            ForgetPresses();
        }

        /// <summary>The display is one per process: back to the stand-in's window.</summary>
        private static void ResetDisplay()
        {
            Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
            // A targetFrameRate of -1 means no explicit limit in Unity, and a vSyncCount of 1
            // syncs to every screen refresh.
            Application.targetFrameRate = -1;
            QualitySettings.vSyncCount = 1;
        }

        /// <summary>
        /// Adds a T to a new object named after the type and steps once, so it has started before
        /// the test touches its fields.
        /// </summary>
        private static T Open<T>() where T : Component
        {
            var screen = new GameObject(typeof(T).Name).AddComponent<T>();
            EngineLoop.Step();
            return screen;
        }

        [Fact]
        public void DisplaySettingsAreAppliedAndKeptForTheNextStart()
        {
            var display = Open<SettingsDisplayUIController>();
            // Resolution value 1 gives 1600 x 900 and mode value 2 gives Windowed, as the
            // assertion below checks.
            GetField<TMP_Dropdown>(display, "_resolutionDropDown").value = 1;
            GetField<TMP_Dropdown>(display, "_fullscreenModeDropDown").value = 2;
            GetField<UIToggle>(display, "_vsyncToggle").isOn = false;
            GetField<UISlider>(display, "_fpsLimitSlider").value = 30;
            display.ApplyDisplayChanges();

            Assert.Equal((1600, 900, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
            Assert.Equal((30, 0), (Application.targetFrameRate, QualitySettings.vSyncCount));

            // After EngineLoop.Reset and ResetDisplay only saved data remains. A new
            // SettingsManager then brings back 1600 x 900 windowed and the 30 limit on its own,
            // which shows the choices were kept.
            EngineLoop.Reset();
            ResetDisplay();
            new GameObject("SettingsManager").AddComponent<SettingsManager>();
            EngineLoop.Step();
            Assert.Equal((1600, 900, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
            Assert.Equal(30, Application.targetFrameRate);
        }

        [Fact]
        public void ApplyingWithVSyncOnKeepsTheFrameRateLimit()
        {
            // The saved limit is 30, yet with VSync on the applied target is 60. Applying a new
            // resolution must not overwrite the saved 30 with that 60, and once VSync is off the
            // 30 takes effect.
            _settings.FrameRateLimit = 30;
            var display = Open<SettingsDisplayUIController>();
            Assert.Equal(60, Application.targetFrameRate);      // VSync caps at the display's refresh rate

            GetField<TMP_Dropdown>(display, "_resolutionDropDown").value = 1;
            display.ApplyDisplayChanges();
            Assert.Equal(30, _settings.FrameRateLimit);

            GetField<UIToggle>(display, "_vsyncToggle").isOn = false;
            display.ApplyDisplayChanges();
            Assert.Equal(30, Application.targetFrameRate);
        }

        [Fact]
        public void GraphicsChoicesAreSavedAndReachTheirEffects()
        {
            var volume = new GameObject("Camera").AddComponent<PostProcessVolume>();
            volume.sharedProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
            // The profile gets a MotionBlur entry so CameraEffectSettingsManager has an effect to
            // switch.
            volume.sharedProfile.settings.Add(ScriptableObject.CreateInstance<MotionBlur>());
            volume.gameObject.AddComponent<CameraEffectSettingsManager>();
            var graphics = Open<SettingsGraphicsUIController>();

            GetField<UIToggle>(graphics, "_motionBlurToggle").isOn = false;
            GetField<UIToggle>(graphics, "_cameraShakeToggle").isOn = false;
            GetField<TMP_Dropdown>(graphics, "_qualityDropDown").value = 1;

            Assert.False(_settings.EnableMotionBlur);
            Assert.True(volume.profile.TryGetSettings(out MotionBlur motionBlur));
            Assert.False(motionBlur.active);
            Assert.False(_settings.EnableCameraShake);
            // Camera shake is checked in both SettingsManager and CoreSettings, so the toggle has
            // to update both.
            Assert.False(CoreSettings.EnableCameraShake);
            // Quality index 1 must set both the saved level and Unity's current quality level to
            // 1.
            Assert.Equal((1, 1), (_settings.QualityLevel, QualitySettings.GetQualityLevel()));
        }

        [Fact]
        public void GameSettingsAndAnalyticsConsentAreSaved()
        {
            var game = Open<SettingsGameUIController>();
            GetField<UISlider>(game, "_fovSlider").value = 90;
            GetField<UISlider>(game, "_flashlightIntensitySlider").value = 50;
            var consent = GetField<UIToggle>(game, "_unityAnalyticsConsentToggle");
            // The toggle is turned on and then off to check both directions of AnalyticsIntent.
            consent.isOn = true;

            Assert.Equal((90f, 50f), (_settings.FieldOfView, _settings.FlashlightIntensity));
            Assert.Equal(ConsentStatus.Granted, EndUserConsent.GetConsentState().AnalyticsIntent);
            consent.isOn = false;
            Assert.Equal(ConsentStatus.Denied, EndUserConsent.GetConsentState().AnalyticsIntent);
        }

        [Fact]
        public void MouseSettingsReachTheInput()
        {
            var input = new GameObject("InputManager").AddComponent<InputManager>();
            var controls = Open<SettingsControlsUIController>();
            var sensitivity = GetField<UISlider>(controls, "_mouseSensitivitySlider");
            // 1.26 ends as 1.3 in both the slider and the setting, so the value is snapped to a
            // tenth.
            sensitivity.value = 1.26f;
            GetField<UIToggle>(controls, "_mouseInvertYToggle").isOn = true;

            Assert.Equal((1.3f, 1.3f), (sensitivity.value, _settings.MouseSensitivity));
            // Inverting Y gives the input manager a Y modifier of -1.
            Assert.Equal(-1f, input.MouseInvertYModifier);
        }

        [Fact]
        public void SavedRebindsApplyUntilTheControlsAreReset()
        {
            // The saved rebind moves Player/Console to F10. It is set before the InputManager
            // exists, so the manager is made with it.
            _settings.InputRebinds = "{\"bindings\":[{\"action\":\"Player/Console\",\"index\":0,\"path\":\"<Keyboard>/f10\"}]}";
            var input = new GameObject("InputManager").AddComponent<InputManager>();
            int toggles = 0;
            input.OnConsoleToggled += () => toggles++;

            Press(Key.F10);
            Assert.Equal(1, toggles);

            // After the reset, F10 no longer toggles and Backquote does, so the count only reaches
            // 2 and the saved rebinds become an empty string.
            Open<SettingsControlsUIController>().ResetControlBindings();
            Press(Key.F10);
            Press(Key.Backquote);
            Assert.Equal(2, toggles);
            Assert.Equal("", _settings.InputRebinds);
        }

        /// <summary>
        /// Presses and releases a key, running two frames after each change so the game reacts
        /// before the next one.
        /// </summary>
        internal static void Press(Key key)
        {
            Keyboard.current[key].SetPressed(true);
            EngineLoop.RunFrames(2);
            Keyboard.current[key].SetPressed(false);
            EngineLoop.RunFrames(2);
        }

        /// <summary>The keyboard outlives the world: released again at frame 0, so the next test's frames do not see these presses.</summary>
        internal static void ForgetPresses()
        {
            // Only F10 and Backquote are released, the two keys these tests press.
            Keyboard.current[Key.F10].SetPressed(false);
            Keyboard.current[Key.Backquote].SetPressed(false);
        }

        /// <summary>
        /// Each row gives a percent, the expected decibels for the master, default and explosion
        /// parameters, and the expected voice decibels. The first three fit 20 * log10(percent /
        /// 100) with a floor of -80: 100 gives 0, 10 gives 20 * log10(0.1) = -20, and 0 gives -80.
        /// Voice is expected at 10, -71 and -80.
        /// </summary>
        [Theory]
        [InlineData(100f, 0f, 10f)]
        [InlineData(10f, -20f, -71f)]
        [InlineData(0f, -80f, -80f)]
        public void VolumesAreSetOnTheMixerInDecibels(float percent, float decibels, float voiceDecibels)
        {
            EngineLoop.Step();
            _settings.MasterVolume = percent;
            _settings.SFXVolume = percent;
            _settings.VoiceOutputVolume = percent;

            // The mixer's values are read from its private _parameters dictionary and compared to
            // three decimal places.
            var mixer = GetField<Dictionary<string, float>>(GetField<AudioMixer>(_settings, "_masterAudioMixer"), "_parameters");
            Assert.Equal(decibels, mixer["MasterVolume"], 3);
            Assert.Equal(decibels, mixer["DefaultVolume"], 3);
            Assert.Equal(decibels, mixer["ExplosionVolume"], 3);
            Assert.Equal(voiceDecibels, mixer["VoiceVolume"], 3);
            // The setting itself keeps the percent, not the decibels.
            Assert.Equal(percent, _settings.MasterVolume);
        }
    }
}
