/*
 * Tests that a joining player reaches another player's hosted game through the server list or a
 * lobby code. They also check that the join is refused on a game-version mismatch or before the
 * mod terms are accepted, and that the player returns to the main menu on leaving or being
 * disconnected. RemoteHost sets up that other game: it publishes a lobby under a separately
 * signed-in anonymous identity and starts a NetworkManager of its own. Each test then drives the
 * real join views and polls IsConnectedClient or the loaded scenes through WaitFor. Popup texts
 * serve both as expected output and as the failure message when a connection never arrives.
 */
using System.Collections.Generic;
using System.Linq;
using Doozy.Runtime.UIManager.Components;
using FireworksMania.Common;
using FireworksMania.UI.Join;
using ModIO;
using Newtonsoft.Json;
using Steamworks;
using TMPro;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace FireworksMania.Tests.Session
{
    public class JoiningTests : SessionTest
    {
        /// <summary>Another player's game: its host's lobby and listening host (kept off NetworkManager.Singleton, the joiner's).</summary>
        internal static Lobby RemoteHost(ConnectionTypes type, string version = null) => RemoteHost(type, out _, version);

        /// <summary>Private unless browsed, so the lobbies of these tests stay out of others' server lists.</summary>
        private static Lobby RemoteHost(ConnectionTypes type, out NetworkManager remoteHost, string version = null, bool isPublic = false)
        {
            // SignOut(true) clears the stored credentials. Signing in anew before creating the
            // lobby, and again afterwards, makes the lobby's owner and the joiner different
            // anonymous players.
            var auth = AuthenticationService.Instance;
            auth.SignOut(true);
            auth.SignInAnonymouslyAsync();
            // The member data is what a joiner reads once inside the lobby: how to connect, plus
            // mod 42, which the join tests later expect among the local user's subscribed or
            // enabled mods.
            var member = new MemberLobbyData { ConnectionType = type, ModIds = new List<int> { 42 }, IP = "remote-host", Port = 7777 };
            // Only a Steam relay game gets a Steam lobby, with six slots and its game server set
            // to this client's Steam id. Its id goes into the member data.
            if (type == ConnectionTypes.SteamRelay)
            {
                var steamLobby = SteamMatchmaking.CreateLobbyAsync(6).Result.Value;
                steamLobby.SetGameServer(SteamClient.SteamId);
                member.SteamLobbyId = steamLobby.Id.Value;
            }
            // A null version falls back to the running game's version, so only a caller passing a
            // version, such as "0.0.1", creates a host whose version can differ.
            var publicData = new PublicLobbyData { Name = "Remote " + type, GameVersion = version ?? Application.version };
            // The game version is stored twice: inside the public JSON, and as its own public
            // value indexed as S1, which lobby queries can filter on. The member data is readable
            // only by lobby members.
            Lobby lobby = LobbyService.Instance.CreateLobbyAsync(publicData.Name, 6, new CreateLobbyOptions
            {
                IsPrivate = !isPublic,
                Data = new Dictionary<string, DataObject>
                {
                    { PublicLobbyData.PublicLobbyDataKey, new DataObject(DataObject.VisibilityOptions.Public, JsonConvert.SerializeObject(publicData)) },
                    { PublicLobbyData.PublicLobbyGameVersionDataKey, new DataObject(DataObject.VisibilityOptions.Public, publicData.GameVersion, DataObject.IndexOptions.S1) },
                    { MemberLobbyData.MemberLobbyDataKey, new DataObject(DataObject.VisibilityOptions.Member, JsonConvert.SerializeObject(member)) }
                }
            }).Result;
            auth.SignOut(true);
            auth.SignInAnonymouslyAsync();

            // DontDestroyOnLoad keeps the remote host alive through the joiner's scene changes
            // into the map and back to the main menu.
            var host = new GameObject("Remote host");
            host.SetActive(false);
            Object.DontDestroyOnLoad(host);
            remoteHost = host.AddComponent<NetworkManager>();
            remoteHost.StartHost();
            return lobby;
        }

        /// <summary>
        /// Netcode gives the host client id 0, so a nonzero local id means the joiner was given an
        /// id by a server. An unloaded Loading scene means the join's scene changes are over.
        /// </summary>
        internal static bool IsConnectedClient() => ClientNetworkManager.Instance != null && NetworkManager.Singleton != null
            && NetworkManager.Singleton.IsClient && NetworkManager.Singleton.LocalClientId != 0 && !SceneManager.GetSceneByName("Loading").isLoaded;

        /// <summary>
        /// Builds a join-by-code view whose input field already holds the code, so JoinViaJoinCode
        /// reads it as if the player had typed it.
        /// </summary>
        private static JoinViaCodeViewUIController JoinViaCodeView(string code)
        {
            var input = Make<TMP_InputField>();
            input.text = code;
            return Make<JoinViaCodeViewUIController>(("_joinCodeInputField", input));
        }

        [Fact]
        public void BrowsingPublicGamesAndJoiningOneConnectsToItsHost()
        {
            StartManagers();
            // Only this test makes its lobby public, since it finds the game through the server
            // list.
            Lobby lobby = RemoteHost(ConnectionTypes.SteamRelay, out _, isPublic: true);
            var template = EngineLoop.CreatePrefab("HostListItem");
            template.AddComponent<UIToggle>();
            var hostList = Make<HostListUIController>(("_itemTemplate", template.AddComponent<HostListItem>()),
                ("_itemContainer", Make<UIToggleGroup>().transform));
            var details = Make<HostDetailsUIController>();
            var view = Make<ServerViewUIController>(("_hostList", hostList), ("_hostDetails", details));
            EngineLoop.Step();

            view.RefreshServerList();
            HostListItem item = null;
            // The list can hold other public games, so the row is matched on its shown server
            // name. WaitFor polls because rows appear only after the lobby query returns.
            Assert.True(WaitFor(() => (item = Object.FindObjectsOfType<HostListItem>()
                .FirstOrDefault(x => GetField<TextMeshProUGUI>(x, "_serverNameText").text == lobby.Name)) != null));
            item.SelectServerLobby();
            // Selecting the row must make the details panel's join button usable before joining is
            // tried.
            Assert.True(GetField<UIButton>(details, "_joinButton").interactable);
            view.JoinSelectedServer();

            Assert.True(WaitFor(IsConnectedClient), string.Join("; ", PopupTexts()));
            // Besides being connected, the joiner must have loaded Flat and subscribed to mod 42,
            // which came from the lobby's member data.
            Assert.True(SceneManager.GetSceneByName("Flat").isLoaded);
            Assert.Contains(42, LocalUser.SubscribedModIds);
        }

        [Fact]
        public void JoiningByCodeConnectsToTheHost()
        {
            StartManagers();
            Lobby lobby = RemoteHost(ConnectionTypes.Direct);

            JoinViaCodeView(lobby.LobbyCode).JoinViaJoinCode();

            Assert.True(WaitFor(IsConnectedClient), string.Join("; ", PopupTexts()));
            // Here the host's mod 42 is checked among the enabled mods rather than the subscribed
            // ones.
            Assert.Contains(42, LocalUser.EnabledModIds);
        }

        [Fact]
        public void JoiningAGameOfAnotherVersionIsRefused()
        {
            StartManagers();
            // The host reports version 0.0.1, which must differ from the joiner's
            // Application.version for the refusal to occur.
            Lobby lobby = RemoteHost(ConnectionTypes.Direct, version: "0.0.1");

            JoinViaCodeView(lobby.LobbyCode).JoinViaJoinCode();

            // A refused join ends in the main menu with a popup naming the host's version, and no
            // ClientNetworkManager is left behind.
            Assert.True(WaitFor(() => SceneManager.GetSceneByName("MainMenu").isLoaded));
            Assert.Contains(PopupTexts(), x => x.Contains("Host game version '0.0.1'"));
            Assert.True(ClientNetworkManager.Instance == null);
        }

        [Fact]
        public void JoiningByCodeAsksForTheModTermsFirstAndShowsAnUnknownCode()
        {
            StartManagers(termsAccepted: false);
            // The remote host is real, so the first attempt can fail only on the unaccepted terms,
            // not on the code.
            var view = JoinViaCodeView(RemoteHost(ConnectionTypes.Direct).LobbyCode);

            view.JoinViaJoinCode();
            Assert.NotEmpty(PopupTexts());
            // The terms prompt comes before any lobby join, so the joiner is in no lobby yet.
            Assert.Empty(LobbyService.Instance.GetJoinedLobbiesAsync().Result);

            SettingsManager.Instance.ModTermsOfUseAccepted = true;
            // The code NOGAME is expected to match no lobby; after five frames a popup must quote
            // it.
            GetField<TMP_InputField>(view, "_joinCodeInputField").text = "NOGAME";
            view.JoinViaJoinCode();
            EngineLoop.RunFrames(5);
            Assert.Contains(PopupTexts(), x => x.Contains("NOGAME"));
        }

        [Fact]
        public void LeavingTheGameDisconnectsFromTheHost()
        {
            StartManagers();
            Lobby lobby = RemoteHost(ConnectionTypes.Direct, out NetworkManager remoteHost);
            JoinViaCodeView(lobby.LobbyCode).JoinViaJoinCode();
            Assert.True(WaitFor(IsConnectedClient));

            new GameObject("Game menu").AddComponent<UI.Play.GameMenuUIController>().ExitGame();

            Assert.True(WaitFor(() => SceneManager.GetSceneByName("MainMenu").isLoaded));
            // A Netcode host counts itself among its connected clients, so a single entry means
            // the joiner is gone. The joiner's own NetworkManager must be destroyed as well.
            Assert.Single(remoteHost.ConnectedClientsList);
            Assert.True(NetworkManager.Singleton == null);
        }
    
        [Fact]
        public void BeingDisconnectedByTheHostShowsWhyAndReturnsToTheMenu()
        {
            StartManagers();
            Lobby lobby = RemoteHost(ConnectionTypes.Direct, out NetworkManager remoteHost);
            JoinViaCodeView(lobby.LobbyCode).JoinViaJoinCode();
            Assert.True(WaitFor(IsConnectedClient));

            // The reason string, trailing space included, must appear unchanged among the popup
            // texts once the main menu is back.
            remoteHost.DisconnectClient(NetworkManager.Singleton.LocalClientId, "You have been kicked ");

            Assert.True(WaitFor(() => SceneManager.GetSceneByName("MainMenu").isLoaded));
            Assert.Contains("You have been kicked ", PopupTexts());
        }
    }
}
