using FireworksMania.Common;
using FireworksMania.Input;
using FireworksMania.UI;
using FireworksMania.UI.Play;
using QFSW.QC;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace FireworksMania.Tests.Startup
{
    public class ConsoleTests : GameTest
    {
        private readonly QuantumConsole _console;

        public ConsoleTests()
        {
            _console = new GameObject("QuantumConsoleManager").AddComponent<QuantumConsole>();
        }

        public override void Dispose()
        {
            base.Dispose();
            SettingsTests.ForgetPresses();
        }

        [Fact]
        public void ConsoleKeyOpensTheConsoleForTypingAndClosesIt()
        {
            var input = new GameObject("InputManager").AddComponent<InputManager>();
            _console.gameObject.AddComponent<ConsoleUIController>();
            EngineLoop.Step();

            SettingsTests.Press(Key.Backquote);
            Assert.True(_console.IsActive);
            Assert.Equal(InputContext.TextInputGeneral, input.CurrentContext);

            SettingsTests.Press(Key.Backquote);
            Assert.False(_console.IsActive);
            Assert.Equal(InputContext.GamePlay, input.CurrentContext);
        }

        [Fact]
        public void TypedCommandSetsThePlayerWalkSpeed()
        {
            var character = new GameObject("Player").AddComponent<FMCharacterController>();

            _console.InvokeCommand("PlayerWalkSpeed 7");

            Assert.Equal(7f, character.WalkStableMoveSpeed);
            Assert.Equal(7f, _console.InvokeCommand("PlayerWalkSpeed"));
        }

        [Fact]
        public void RespawnFromTheGameMenuPutsThePlayerBackAtItsSpawn()
        {
            var playerPrefab = EngineLoop.CreatePrefab("Player");
            playerPrefab.AddComponent<NetworkObject>();
            var character = playerPrefab.AddComponent<FMCharacterController>();
            SetField(playerPrefab.AddComponent<PlayerRespawnController>(), "_characterController", character);
            var network = new GameObject("NetworkManager");
            network.AddComponent<UnityTransport>();
            network.AddComponent<NetworkManager>().NetworkConfig.PlayerPrefab = playerPrefab;
            NetworkManager.Singleton.StartHost();
            var sharedPrefab = EngineLoop.CreatePrefab("SharedNetworkManager");
            sharedPrefab.AddComponent<NetworkObject>();
            sharedPrefab.AddComponent<SharedNetworkManager>();
            Object.Instantiate(sharedPrefab);

            var player = NetworkManager.Singleton.LocalClient.PlayerObject.transform;
            Vector3 spawn = player.position;
            player.position = spawn + new Vector3(30f, 5f, 0f);
            new GameObject("GameMenu").AddComponent<GameMenuUIController>().RespawnPlayer();

            Assert.Equal(spawn, player.position);
        }

        [Fact]
        public void BetaModIoMarkersShowUnlessTheDefaultApiKeyIsSet()
        {
            var betaMarker = new GameObject("BetaLabel").AddComponent<EnableOnBetaModIoBehavior>().gameObject;
            EngineLoop.Step();

            // The stand-in's mod.io settings hold no API key, which is not the default one.
            Assert.Equal(ConsoleCommands.ModIoEnvironmentEnum.Beta, _console.InvokeCommand("ModIoEnvironment"));
            Assert.True(betaMarker.activeSelf);
        }
    }
}
