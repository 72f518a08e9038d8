/*
 * Checks the sounds requested from MasterAudio when the torch lights a rocket's fuse. The test
 * registers a fuse-burning sound definition as a resource and names the torch and fuse sounds
 * through their private fields. It holds the primary button until the rocket ignites, then
 * inspects the played and stopped lists on the MasterAudio instance.
 */
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using FireworksMania.Core.Behaviors.Fireworks;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Definitions;
using FireworksMania.Interactions.Tools;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace FireworksMania.Tests.Tools
{
    public class SoundTests : ToolsTest
    {
        [Fact]
        public void TheTorchAndTheFuseItLightsAskForTheirSounds()
        {
            var burning = Asset<GameSoundDefinition>(("_audioVariationClips", new List<AudioClip> { new AudioClip() }));
            burning.name = "fuse burning";
            Resources.Register("Sounds/fuse burning", burning);    // a world sound: played through its muffling command
            var player = Player();
            Make<MasterAudio>();
            // MasterAudioManager gets a separate listener object as its fallback listener.
            Make<MasterAudioManager>(("_fallBackAudioListener", new GameObject("Listener").AddComponent<AudioListener>()));
            var torch = Tool<TorchTool>(player);
            SetField(torch, "_torchOnSound", "torch on");
            var prefab = RocketPrefab();
            SetField(prefab.GetComponentInChildren<Fuse>(), "_fuseBurningSound", "fuse burning");
            var rocket = Place<BaseFireworkBehavior>(prefab, Eye + Vector3.forward * 1.5f);
            var fuse = rocket.GetComponentInChildren<Fuse>().transform;
            // Key 1 selects the torch slot.
            Tap(Keyboard.current[Key.Digit1]);

            Primary.SetPressed(true);
            Assert.True(EngineLoop.RunUntil(() => rocket.IsIgnited, 120));
            // Releasing the button and stepping once lets the torch turn off, so its sound appears
            // among the stopped ones.
            Primary.SetPressed(false);
            EngineLoop.Step();

            var audio = MasterAudio.Instance;
            // The torch sound is played following the torch's own transform.
            Assert.Contains(("torch on", torch.transform), audio.playedSounds.Select(x => (x.group, x.follows)));
            Assert.Contains(("torch on", torch.transform), audio.stoppedSounds);
            var (_, position, follows, delay) = audio.playedSounds.Single(x => x.group == "fuse burning");
            // The fuse sound is placed at the fuse's position, with no transform to follow.
            Assert.Equal((fuse.position, (Transform)null), (position, follows));
            // The delay is the distance from the origin divided by 343 m/s. A fuse near (0, 1.6,
            // 1.5) is about 2.19 m away, which gives about 6.4 ms.
            Assert.Equal(fuse.position.magnitude / 343f, delay, 4);
        }
    }
}
