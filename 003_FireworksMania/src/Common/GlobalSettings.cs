/*
 * Static settings store backed by PlayerPrefs. Every property reads its key on each get, with a
 * default for a key never saved, and writes it on each set. Only the mouse-invert,
 * look-sensitivity and motion-blur setters also raise change events. It also holds the IsAllOk
 * status flag and ActiveGameEvents, which lasts only for the session. GameInitializer.Awake calls
 * ApplyGlobalSettingsToCoreSettings so that CoreSettings holds the saved physics options before
 * other Start methods read them.
 */
using FireworksMania.Assets.FireworksMania.Scripts.Common;
using FireworksMania.Core;
using QFSW.QC;
using System;
using UnityEngine;

namespace FireworksMania.Common
{
    public static class GlobalSettings
    {
        /// <summary>
        /// These are PlayerPrefs keys, so renaming one leaves the earlier saved value unreachable
        /// and the getter falls back to its default.
        /// </summary>
        private static readonly string MouseInvertYEnabledKey = "MouseInvertYEnabledKey";
        private static readonly string MouseSensitivityKey = "MouseSensitivity";
        private static readonly string MasterVolumeKey = "MasterVolume";
        private static readonly string AmbientVolumeKey = "AmbientVolume";
        private static readonly string MotionBlurEnabledKey = "MotionBlurEnabled";
        private static readonly string FrameRateLimitKey = "FrameRateLimit";
        private static readonly string AutoDespawnFireworksKey = "AutoDespawnFireworks";
        private static readonly string EnableExplosionPhysicsForcesKey = "EnableExplosionPhysicsForces";
        private static readonly string EnableIgnitionForcesKey = "EnableIgnitionForces";
        private static readonly string EnableCameraShakeKey = "EnableCameraShake";
        /// <summary>
        /// Changing this key makes the acceptance read as false again, because a missing key
        /// returns 0.
        /// </summary>
        private static readonly string ModTermsOfUseAcceptedKey = "ModTermsOfUseAccepted_2021-12-10";

        /// <summary>
        /// The setters raise these after storing the value and pass the new value on; the ?. call
        /// does nothing when no one has subscribed.
        /// </summary>
        public static Action<bool> OnMouseInvertYEnabledChanged;
        public static Action<float> OnLookSensitivityChanged;
        public static Action<bool> OnMotionBlurEnabledChanged;

        /// <summary>
        /// Starts as true each launch; MyManager overwrites it after its hash check, and
        /// HoustonManager reads whatever value it holds when its own Start runs.
        /// </summary>
        public static bool IsAllOk { get; set; } = true;

        /// <summary>
        /// Call this before the Start of classes that require the data from CoreSettings on their Start
        /// </summary>
        public static void ApplyGlobalSettingsToCoreSettings()
        {
            // This is a one-time copy: later changes to these properties reach CoreSettings only
            // if this method is called again.
            CoreSettings.AutoDespawnFireworks = AutoDespawnFireworks;
            CoreSettings.EnableExplosionPhysicsForces = EnableExplosionPhysicsForces;
            CoreSettings.EnableIgnitionForces = EnableIgnitionForces;
        }

        public static bool MouseInvertYEnabled
        {
            // Only a stored 1 reads as true; a missing key (default 0) or any other integer reads
            // as false.
            get { return PlayerPrefs.GetInt(MouseInvertYEnabledKey, 0) != 1 ? false : true; }
            set
            {
                PlayerPrefs.SetInt(MouseInvertYEnabledKey, value ? 1 : 0);
                OnMouseInvertYEnabledChanged?.Invoke(value);
            }
        }

        public static float LookSensitivity
        {
            get { return PlayerPrefs.GetFloat(MouseSensitivityKey, 1); }
            set
            {
                PlayerPrefs.SetFloat(MouseSensitivityKey, value);
                OnLookSensitivityChanged?.Invoke(value);
            }
        }

        public static int FrameRateLimit
        {
            // Returns -1 when the key has never been saved.
            get { return PlayerPrefs.GetInt(FrameRateLimitKey, -1); }
            set { PlayerPrefs.SetInt(FrameRateLimitKey, value); }
        }

        public static bool AutoDespawnFireworks
        {
            // A missing key reads as true, but any stored integer other than 1, such as 2, reads
            // as false.
            get { return PlayerPrefs.GetInt(AutoDespawnFireworksKey, 1) != 1 ? false : true; } //defaults to true
            set { PlayerPrefs.SetInt(AutoDespawnFireworksKey, value ? 1 : 0); }
        }
        public static bool EnableCameraShake
        {
            get { return PlayerPrefs.GetInt(EnableCameraShakeKey, 1) != 1 ? false : true; } //defaults to true
            set { PlayerPrefs.SetInt(EnableCameraShakeKey, value ? 1 : 0); }
        }
        public static bool EnableExplosionPhysicsForces
        {
            get { return PlayerPrefs.GetInt(EnableExplosionPhysicsForcesKey, 1) != 1 ? false : true; } //defaults to true
            set { PlayerPrefs.SetInt(EnableExplosionPhysicsForcesKey, value ? 1 : 0); }
        }
        public static bool EnableIgnitionForces
        {
            get { return PlayerPrefs.GetInt(EnableIgnitionForcesKey, 1) != 1 ? false : true; } //defaults to true
            set { PlayerPrefs.SetInt(EnableIgnitionForcesKey, value ? 1 : 0); }
        }

        public static float MasterVolume
        {
            get { return PlayerPrefs.GetFloat(MasterVolumeKey, 1); }
            set { PlayerPrefs.SetFloat(MasterVolumeKey, value); }
        }

        public static float AmbientVolume
        {
            get { return PlayerPrefs.GetFloat(AmbientVolumeKey, 1); }
            set { PlayerPrefs.SetFloat(AmbientVolumeKey, value); }
        }

        public static bool MotionBlurEnabled
        {
            get { return PlayerPrefs.GetInt(MotionBlurEnabledKey, 1) != 1 ? false : true; } //defaults to true
            set
            {
                PlayerPrefs.SetInt(MotionBlurEnabledKey, value ? 1 : 0);
                OnMotionBlurEnabledChanged?.Invoke(value);
            }
        }

        public static bool ModTermsOfUseAccepted
        {
            // Convert.ToBoolean treats any nonzero integer as true, so a stored 2 reads as true
            // here, unlike the properties above, where only 1 counts.
            get { return Convert.ToBoolean(PlayerPrefs.GetInt(ModTermsOfUseAcceptedKey, 0)); }
            set { PlayerPrefs.SetInt(ModTermsOfUseAcceptedKey, Convert.ToInt32(value)); }
        }

        /// <summary>
        /// This field is never written to PlayerPrefs, so it resets to None on each launch; the
        /// Command attribute lets Quantum Console get and set it.
        /// </summary>
        [Command(description: "Set or get the current 'GameEvent' or 'Season' in the game. After setting it, restart map to take effect. Note: This setting is reset upon game restart.")]
        public static GameEvents ActiveGameEvents = GameEvents.None;


    }
}
