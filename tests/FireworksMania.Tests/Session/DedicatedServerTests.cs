/*
 * Starts a dedicated server from a saved host config and checks its transport port, its direct
 * lobby and the lobby's member data. It also checks that a server load of a map that doesn't exist
 * fails without blocking the next scene load. The config is saved and awaited before the
 * DedicatedServerManager is created.
 */
using FireworksMania.Common;
using FireworksMania.Initialization;
using FireworksMania.Persistance;
using Newtonsoft.Json;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using Xunit;

namespace FireworksMania.Tests.Session
{
    public class DedicatedServerTests : SessionTest
    {
        [Fact]
        public void DedicatedServerRunsTheGameOfHostConfigWithADirectLobby()
        {
            StartManagers();
            var config = Config(ConnectionTypes.Direct, maxPlayers: 8);
            config.HostConfig.Name = "Dedicated";
            config.HostConfig.Port = 7788;
            Await(GameHostConfigPersistenceManager.Instance.SaveHostConfigAsync(config).AsTask());

            new GameObject("Dedicated server").AddComponent<DedicatedServerManager>();

            Assert.True(WaitFor(() => SharedNetworkManager.Instance != null && NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer));
            // A dedicated server runs no local client, so Netcode must report it as a server but
            // not as a host.
            Assert.False(NetworkManager.Singleton.IsHost);
            Assert.Equal(7788, NetworkManager.Singleton.GetComponent<UnityTransport>().ConnectionData.Port);
            string code = SharedNetworkManager.Instance.JoinCode;
            var lobby = FindLobby(code);
            Assert.Equal(("Dedicated", 8), (lobby.Name, lobby.MaxPlayers));
            var member = JsonConvert.DeserializeObject<MemberLobbyData>(lobby.Data[MemberLobbyData.MemberLobbyDataKey].Value);
            // The member lobby data must carry the config's connection type and its port, stored
            // as a ushort.
            Assert.Equal((ConnectionTypes.Direct, (ushort)7788), (member.ConnectionType, member.Port));
        }

        [Fact]
        public void ADedicatedServerWhoseMapIsMissingLeavesLaterScenesFreeToLoad()
        {
            StartManagers();
            var config = Config(ConnectionTypes.Direct);
            config.GameConfig.Map = "Nowhere";

            var loading = SceneLoadingManager.Instance.LoadGameAsServerAsync(config).AsTask();
            Assert.True(WaitFor(() => loading.IsCompleted));
            // The main menu is requested right after the failed load; it can only load if the
            // failed map load left scene loading free.
            SceneLoadingManager.Instance.LoadMainMenu();

            Assert.True(loading.IsFaulted);
            Assert.True(WaitFor(() => UnityEngine.SceneManagement.SceneManager.GetSceneByName("MainMenu").isLoaded));
        }
    }
}
