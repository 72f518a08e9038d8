/*
 * Checks the game's start-up path. The global managers it creates survive a scene change, with a
 * single ModManager and the console closed. Settings saved in one run are applied by the next
 * start. The legacy mod cache is wiped on the first start but not on later ones. StartGame repeats
 * the start's steps, and EngineLoop.Reset between two calls acts as quitting and relaunching.
 */
using System.Collections.Generic;
using System.IO;
using FireworksMania.Common;
using FireworksMania.Core;
using FireworksMania.Initialization;
using FireworksMania.UI;
using ModIO;
using QFSW.QC;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Xunit;
using InputManager = FireworksMania.Input.InputManager;
using ModManager = FireworksMania.Modding.ModManager;

namespace FireworksMania.Tests.Startup
{
    public class BootstrapTests : GameTest
    {
        /// <summary>What the start does before its frame loop: its prefab table, the BeforeSceneLoad methods (by class name), the first scene.</summary>
        internal static void StartGame()
        {
            RegisterStartPrefabs();
            Bootstrapper.LoadMain();
            MainLoader.LoadMain();
            SceneManager.LoadScene("Splash", LoadSceneMode.Single);
            EngineLoop.Step();
        }

        [Fact]
        public void StartCreatesTheGlobalManagersThatOutliveSceneLoads()
        {
            StartGame();
            // A single-mode load unloads Splash, so only objects kept across loads can still
            // answer.
            SceneManager.LoadScene("MainMenu", LoadSceneMode.Single);
            EngineLoop.RunFrames(2);

            Assert.All(new Object[]
            {
                UINotificationManager.Instance, BadWordManager.Instance, SettingsManager.Instance, BannedPlayersManager.Instance,
                SteamManager.Instance, SceneLoadingManager.Instance, InputManager.Instance, ModManager.Instance
            }, manager => Assert.True(manager != null));
            // Exactly one ModManager means the start left no second copy behind after the reload.
            Assert.Single(Object.FindObjectsOfType<ModManager>());
            Assert.False(QuantumConsole.Instance.IsActive);
        }

        [Fact]
        public void SettingsSavedInOneRunApplyAtTheNextStart()
        {
            StartGame();
            var saved = SettingsManager.Instance;
            (saved.EnableVSync, saved.FrameRateLimit, saved.EnableCameraShake, saved.MasterVolume, saved.AmbientVolume) = (false, 48, false, 10f, 0f);
            saved.ApplyDisplaySettings();

            // Reset ends the first run, so the second StartGame must pick the settings up from
            // what the first one saved.
            EngineLoop.Reset();
            StartGame();
            EngineLoop.RunFrames(2);

            var mixer = GetField<Dictionary<string, float>>(GetField<AudioMixer>(SettingsManager.Instance, "_masterAudioMixer"), "_parameters");
            Assert.Equal((0, 48, false), (QualitySettings.vSyncCount, Application.targetFrameRate, CoreSettings.EnableCameraShake));
            // Volumes 10 and 0 must reach the mixer as -20 and -80 decibels.
            Assert.Equal((-20f, -80f), (mixer["MasterVolume"], mixer["AmbientVolume"]));
            // The frame-rate limit is engine-wide, so it is put back to the default of -1 for
            // later tests.
            Application.targetFrameRate = -1;
        }

        [Fact]
        public void LegacyModCacheIsClearedOnlyOnce()
        {
            // The "123" folder is an installed mod left from before. It and the cache folder must
            // be gone after the first start, which records that the clearing is done.
            string legacyMod = Directory.CreateDirectory(Path.Combine(DataStorage.INSTALLATION_DIRECTORY, "123")).FullName;
            Directory.CreateDirectory(DataStorage.CACHE_DIRECTORY);

            StartGame();

            Assert.False(Directory.Exists(legacyMod));
            Assert.False(Directory.Exists(DataStorage.CACHE_DIRECTORY));
            Assert.True(SettingsManager.Instance.HaveClearedModCache2024_12_6);

            // Next launch: mods subscribed since then stay.
            EngineLoop.Reset();
            // The second start finds the flag saved by the first and leaves the newly installed
            // mod alone.
            string newMod = Directory.CreateDirectory(Path.Combine(DataStorage.INSTALLATION_DIRECTORY, "456")).FullName;
            StartGame();
            Assert.True(Directory.Exists(newMod));
        }
    }
}
