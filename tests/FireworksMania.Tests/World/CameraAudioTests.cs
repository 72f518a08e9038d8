/*
 * Checks how the camera and audio react to the game. Explosions shake a Cinemachine camera and the
 * shake decays. Depth of field focuses on the nearest collider, and settings switch it off along
 * with motion blur. Game sound definitions become MasterAudio groups, with a distance delay and a
 * handover between listeners. Sound registers each definition as a resource before the managers
 * are made, so the definitions are in place when the managers start.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using FireworksMania.Common;
using FireworksMania.Core.Definitions;
using FireworksMania.Core.Messaging;
using FireworksMania.Effects;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

namespace FireworksMania.Tests.World
{
    public class CameraAudioTests : WorldTest
    {
        [Fact]
        public void ExplosionsShakeTheCameraAndFocusAndMotionBlurFollowTheView()
        {
            var camera = new GameObject("1st person");
            camera.AddComponent<CinemachineCamera>();
            var noise = camera.AddComponent<CinemachineBasicMultiChannelPerlin>();
            camera.AddComponent<CinemachineShake>();
            // A blast 50 units away with force 10 leaves the noise gain at its resting value of 1.
            Messenger.Broadcast(new MessengerEventApplyShakeEffect(new Vector3(0f, 0f, 50f), 10f));
            EngineLoop.Step();
            Assert.Equal(1f, noise.AmplitudeGain);
            Messenger.Broadcast(new MessengerEventApplyShakeEffect(new Vector3(0f, 0f, 2f), 10f));
            EngineLoop.Step();
            // The same force 2 units away pushes the gain to between 7 and 8.
            Assert.InRange(noise.AmplitudeGain, 7f, 8f);
            // After 60 frames the shake has died back to the resting gain.
            EngineLoop.RunFrames(60);
            Assert.Equal(1f, noise.AmplitudeGain);

            var settings = Make<SettingsManager>();
            var volume = camera.AddComponent<PostProcessVolume>();
            volume.profile.AddSettings(typeof(MotionBlur));
            camera.AddComponent<CameraEffectSettingsManager>();
            // The mask ~0 lets the focus hit colliders on every layer.
            var focus = Make<DynamicDepthOfField>(("_volume", volume), ("_layer", (LayerMask)~0), ("_maxDistance", 100f));
            // A default box collider is one unit wide, so its near face at z = 9.5 is the expected
            // focus distance.
            new GameObject("Wall").AddComponent<BoxCollider>().transform.position = new Vector3(0f, 0f, 10f);
            EngineLoop.RunFrames(2);
            volume.profile.TryGetSettings(out DepthOfField depthOfField);
            Assert.Equal(9.5f, depthOfField.focusDistance.value, 3);
            Assert.True(depthOfField.active);
            // Turning both settings off must deactivate depth of field, disable the focus
            // component and deactivate motion blur.
            settings.EnableDynamicDepthOfField = false;
            settings.EnableMotionBlur = false;
            Assert.False(depthOfField.active || focus.enabled || volume.profile.settings.Find(x => x is MotionBlur).active);
        }

        /// <summary>
        /// Builds a sound definition on the given bus with clips named name0, name1 and so on, and
        /// registers it by name under Sounds/.
        /// </summary>
        private static GameSoundDefinition Sound(string name, SoundBusGroups bus, int clips)
        {
            var sound = Asset<GameSoundDefinition>(("_soundBus", bus), ("_audioVariationClips", new List<AudioClip>()));
            // The cast writes into the same list that was set through _audioVariationClips.
            for (var i = 0; i < clips; i++) ((List<AudioClip>)sound.AudioVariationClips).Add(Named(new AudioClip(), name + i));
            Resources.Register("Sounds/" + name, Named(sound, name));
            return sound;
        }

        [Fact]
        public void GameSoundsBecomeSoundGroupsAndFarSoundsAreDelayedToTheListener()
        {
            Sound("boom", SoundBusGroups.WorldSounds, 2);
            Sound("click", SoundBusGroups.UISounds, 1);
            Sound("silent", SoundBusGroups.WorldSounds, 0);
            Make<SettingsManager>();
            Make<MasterAudio>();
            var fallback = new GameObject("Fallback").AddComponent<AudioListener>();
            var manager = Make<MasterAudioManager>(("_fallBackAudioListener", fallback));
            var register = Make<RegisterActiveAudioListener>(("_audioListener", new GameObject("Ears").AddComponent<AudioListener>()));
            EngineLoop.RunFrames(2);

            // The world bus maps to bus index 6 and the UI bus to 3. Every clip becomes a
            // variation, and a definition with no clips gets no group.
            Assert.Equal((6, 2), (MasterAudio.GrabGroup("boom").busIndex, MasterAudio.GrabGroup("boom").clips.Count));
            Assert.Equal(3, MasterAudio.GrabGroup("click").busIndex);
            Assert.Null(MasterAudio.GrabGroup("silent", false));
            // An active registered listener turns the fallback listener off.
            Assert.False(fallback.enabled);

            // At 686 units from the listener the command carries a 2-second delay, which works out
            // to 343 units per second.
            Messenger.Broadcast(new MessengerEventPlaySoundAtVector3("boom", new Vector3(686f, 0f, 0f)));
            var command = GetField<Dictionary<string, ParameterCommand>>(manager, "_realTimeParameterCommandDictionary")["boom"];
            Assert.Equal(2f, command.Elements[0].DelaySound, 3);
            // Removing the registered listener turns the fallback back on after a frame.
            Object.Destroy(register.gameObject);
            EngineLoop.Step();
            Assert.True(fallback.enabled);
        }

        [Fact]
        public void AListenerRegisteredAgainHearsAgain()
        {
            Make<SettingsManager>();
            Make<MasterAudio>();
            var fallback = new GameObject("Fallback").AddComponent<AudioListener>();
            Make<MasterAudioManager>(("_fallBackAudioListener", fallback));
            var ears = new GameObject("Ears").AddComponent<AudioListener>();
            var other = new GameObject("Other ears").AddComponent<AudioListener>();

            // Registers ears, then other, then ears again; each registration takes over, so only
            // the last one stays enabled.
            foreach (var listener in new[] { ears, other, ears })
            {
                Make<RegisterActiveAudioListener>(("_audioListener", listener));
                EngineLoop.Step();
            }

            Assert.Equal((true, false, false), (ears.enabled, other.enabled, fallback.enabled));
        }
    }
}
