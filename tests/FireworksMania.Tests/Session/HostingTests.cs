/*
 * Covers hosting through the host view and through the in-game host tab. It checks multiplayer
 * hosting with Unity and Steam lobbies, single-player hosting without a lobby, filling the view
 * from a saved config and choosing mods. It also checks the missing-map popup, rule and weather
 * changes while hosting, clearing fireworks and removing departed players from the lobby after
 * failed fetches. The helpers reach private UI controllers by field name. Refresh waits for a
 * selected map before any setting is read, and Start waits for hosting before checking the
 * player's tools.
 */
using System.IO;
using System.Linq;
using FireworksMania.Common;
using FireworksMania.Core;
using FireworksMania.Persistance;
using FireworksMania.UI.Host;
using Newtonsoft.Json;
using Unity.Netcode;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using UnityEngine;
using Xunit;

namespace FireworksMania.Tests.Session
{
    public class HostingTests : SessionTest
    {
        private static HostSettingsUIController Settings(HostViewUIController view) => GetField<HostSettingsUIController>(view, "_hostSettingsUIController");

        private static MapListUIController Maps(HostViewUIController view) => GetField<MapListUIController>(view, "_mapListUIController");

        private static void Refresh(HostViewUIController view)
        {
            view.Refresh();
            // Waiting for a selected map makes sure the refresh is done before the test reads or
            // changes settings.
            Assert.True(WaitFor(() => Maps(view).SelectedMap != null));
        }

        /// <summary>Hosts from the view; the local player spawns from the start's prefabs with its hands-on tools ready and the tool items put away.</summary>
        private static void Start(HostViewUIController view)
        {
            view.StartHost();
            // If hosting never starts, the failure message lists every popup text shown, joined
            // with "; ".
            Assert.True(WaitFor(IsHosting), string.Join("; ", PopupTexts()));
            EngineLoop.Step();
            var tools = NetworkManager.Singleton.LocalClient.PlayerObject.GetComponentsInChildren<Interactions.Tools.BaseTool>(true);
            // These three tools must be the only enabled ones, in this order; any other enabled
            // tool, such as a tool item, fails the check.
            Assert.Equal(new[] { "UseTool", "PickUpTool", "FlashlightTool" }, tools.Where(x => x.IsEnabled).Select(x => x.GetType().Name));
        }

        private GameHostConfig SavedConfig(string file)
        {
            // Returns null while the file is missing or can't be read, so the WaitFor polls below
            // keep trying.
            try { return JsonConvert.DeserializeObject<GameHostConfig>(File.ReadAllText(Path.Combine(DataPath, file))); }
            catch (IOException) { return null; }
        }

        [Fact]
        public void MultiplayerHostViewStartsAHostWithAUnityAndASteamLobby()
        {
            StartManagers();
            var view = HostView(multiplayer: true);
            Refresh(view);
            Settings(view).LobbyName = "Rockets noob";
            Settings(view).MaxPlayer = 4;
            Start(view);

            Assert.True(CoreSettings.IsMultiplayer);
            string code = SharedNetworkManager.Instance.JoinCode;
            Lobby lobby = FindLobby(code);
            // The lobby name is filtered: "noob" is replaced by four asterisks.
            Assert.Equal(("Rockets ****", 4), (lobby.Name, lobby.MaxPlayers));
            var publicData = JsonConvert.DeserializeObject<PublicLobbyData>(lobby.Data[PublicLobbyData.PublicLobbyDataKey].Value);
            Assert.Equal(("Flat", Application.version), (publicData.Map, publicData.GameVersion));
            // The Steam lobby is read from the host manager's private _steamLobby field and must
            // carry the same join code under "LobbyCode".
            var steamLobby = GetField<Steamworks.Data.Lobby?>(HostNetworkManager.Instance, "_steamLobby").Value;
            Assert.Equal(code, steamLobby.GetData("LobbyCode"));
            // A multiplayer host started from the view saves host.config with the SteamRelay
            // connection type; the save may land later, hence the wait.
            Assert.True(WaitFor(() => SavedConfig("host.config")?.HostConfig.ConnectionType == ConnectionTypes.SteamRelay));
        }

        [Fact]
        public void SingleplayerHostViewStartsALocalGameWithoutLobby()
        {
            StartManagers();
            var view = HostView(multiplayer: false);
            Refresh(view);
            Start(view);

            Assert.False(CoreSettings.IsMultiplayer);
            // A single-player game has an empty join code, saves its config with one max player to
            // singleplayer.config and never writes host.config.
            Assert.Equal("", SharedNetworkManager.Instance.JoinCode);
            Assert.True(WaitFor(() => SavedConfig("singleplayer.config")?.HostConfig.MaxPlayers == 1));
            Assert.False(File.Exists(Path.Combine(DataPath, "host.config")));
        }

        [Fact]
        public void HostViewRefreshShowsTheSavedConfig()
        {
            StartManagers();
            var saved = Config(ConnectionTypes.SteamRelay, maxPlayers: 3);
            saved.HostConfig.Name = "Saved game";
            Await(GameHostConfigPersistenceManager.Instance.SaveHostConfigAsync(saved).AsTask());
            var view = HostView(multiplayer: true);

            Refresh(view);

            // After refresh the view selects Flat and shows the saved lobby name and the player
            // limit of 3.
            Assert.Equal("Flat", Maps(view).SelectedMap.GetMapIdentifier());
            Assert.Equal(("Saved game", 3), (Settings(view).LobbyName, Settings(view).MaxPlayer));
        }

        [Fact]
        public void ChosenModsAreHostedWithoutMapMods()
        {
            StartManagers();
            foreach (var (id, tag) in new[] { (7, "fireworks"), (8, "props"), (9, "map") })
            {
                // Each mod is a profile.json in the mod.io cache folder named by its id, with one
                // tag; mod 9 is tagged "map".
                string folder = Path.Combine(ModIO.DataStorage.CACHE_DIRECTORY, "mods", id.ToString());
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "profile.json"), $"{{\"id\":{id},\"name\":\"Mod {id}\",\"visibility\":1,\"tags\":[{{\"name\":\"{tag}\"}}]}}");
                ModIO.LocalUser.SubscribedModIds.Add(id);
            }
            var view = HostView(multiplayer: true);
            var mods = GetField<ModSelectionUIController>(GetField<HostGameSettingsUIController>(view, "_hostGameSettingsUiController"), "_modSelectionUiController");
            Refresh(view);
            // The label reads (0/2): the map-tagged mod 9 isn't counted among the selectable mods,
            // and none is selected yet.
            Assert.True(WaitFor(() => GetField<TMPro.TextMeshProUGUI>(mods, "_modCountLabel").text == "(0/2)"));

            mods.SelectAllSelection();
            Start(view);

            // After selecting all, only 7 and 8 are hosted and enabled; the map mod is left out.
            Assert.Equal(new[] { 7, 8 }, HostNetworkManager.Instance.Config.GameConfig.Mods.OrderBy(x => x));
            Assert.Equal(new[] { 7, 8 }, ModIO.LocalUser.EnabledModIds.OrderBy(x => x));
        }

        [Fact]
        public void StartingWithoutAMapAsksForOne()
        {
            StartManagers();
            HostView(multiplayer: true).StartHost();
            // Starting with no map selected must show the popup and create no HostNetworkManager;
            // five frames are run so the popup can appear.
            EngineLoop.RunFrames(5);

            Assert.Contains("Please select a map", PopupTexts());
            Assert.True(HostNetworkManager.Instance == null);
        }

        [Theory]
        [InlineData(ConnectionTypes.Singleplayer, "singleplayer.config")]
        [InlineData(ConnectionTypes.SteamRelay, "host.config")]
        public void ChangedRulesAreSavedWhileHosting(ConnectionTypes type, string file)
        {
            StartManagers();
            StartHost(Config(type));

            // The rule is changed directly on the running config; the file matching the connection
            // type must then be saved with the new value.
            HostNetworkManager.Instance.Config.GameConfig.MaxAllowedPlayerSpawnedProps = 7;

            Assert.True(WaitFor(() => SavedConfig(file)?.GameConfig.MaxAllowedPlayerSpawnedProps == 7));
        }
    
        /// <summary>Hosts a multiplayer game whose in-game UI (in the map scene) holds the host tab.</summary>
        private HostTabUIController HostWithHostTab()
        {
            HostTabUIController tab = null;
            // SceneLoaded is set before StartHost so the tab is built when the Flat scene loads;
            // tab stays null if that scene never loads.
            SceneLoaded = scene =>
            {
                if (scene == "Flat")
                {
                    tab = Make<HostTabUIController>(("_hostGameSettingsUiController", GameSettings()),
                        ("_bannedPlayerItemPrefab", Prefab<UI.Inventory.BannedPlayerListItemUIController>().gameObject),
                        ("_bannedPlayerItemContainer", new GameObject("Banned players")), ("_weatherDropdown", Make<TMPro.TMP_Dropdown>()));
                }
            };
            StartManagers();
            StartHost(Config(ConnectionTypes.SteamRelay));
            return tab;
        }

        [Fact]
        public void HostTabChangesTheRulesOfTheRunningGame()
        {
            var tab = HostWithHostTab();
            var rules = GetField<HostGameSettingsUIController>(tab, "_hostGameSettingsUiController");
            // Destruction starts enabled; turning it off in the tab's settings must update both
            // the host config and the global CoreSettings.
            Assert.True(rules.EnableDestruction);

            rules.EnableDestruction = false;

            Assert.False(HostNetworkManager.Instance.Config.GameConfig.EnableDestructions);
            Assert.False(CoreSettings.EnableDestruction);
        }

        [Fact]
        public void HostTabChangesTheWeather()
        {
            var tab = HostWithHostTab();

            // The dropdown value is the WeatherPresetType cast to int, so choosing Rainy's index
            // must set the weather manager to Rainy.
            GetField<TMPro.TMP_Dropdown>(tab, "_weatherDropdown").value = (int)Core.Definitions.WeatherPresetType.Rainy;

            Assert.Equal(Core.Definitions.WeatherPresetType.Rainy, WeatherManager.Instance.Weather);
        }

        [Fact]
        public void HostTabClearsAllFireworksOnYes()
        {
            var tab = HostWithHostTab();
            var firework = new GameObject("Firework", typeof(NetworkObject));
            firework.transform.SetParent(FireworksManager.Instance.transform);
            firework.GetComponent<NetworkObject>().Spawn();

            // The firework was spawned on the network under FireworksManager. Clicking the popup's
            // first button and then one step must destroy it.
            tab.ClearFireworks();
            var popup = Object.FindObjectOfType<Doozy.Runtime.UIManager.Containers.UIPopup>();
            popup.buttons[0].Click();
            EngineLoop.Step();

            // Unity's overloaded == reports a destroyed object as null, which is why the assert
            // uses it rather than Assert.Null.
            Assert.True(firework == null);
        }

        [Fact]
        public void PlayersWhoLeftAreStillRemovedFromTheLobbyAfterAFailedLobbyFetch()
        {
            StartManagers();
            StartHost(Config(ConnectionTypes.SteamRelay));
            var lobby = GetField<System.Collections.IList>(LobbyService.Instance, "_lobbies").Cast<Lobby>().Single(x => x.LobbyCode == SharedNetworkManager.Instance.JoinCode);
            string lobbyId = lobby.Id;
            lobby.Id = "unreachable"; // the lobby service fails to find the lobby for 30 seconds, two of the fetches made every 15 seconds
            // The added player was last updated five minutes ago, so the host's lobby check should
            // treat it as having left.
            lobby.Players.Add(new Unity.Services.Lobbies.Models.Player { Id = "left", LastUpdated = System.DateTime.UtcNow.AddMinutes(-5) });
            // Thirty one-second steps, with short real sleeps, pass 30 seconds of game time while
            // the lobby id can't be found.
            for (int i = 0; i < 30; i++) { EngineLoop.Step(1f); System.Threading.Thread.Sleep(20); }
            // Restoring the id lets the next fetch find the lobby; the host must then remove the
            // departed player within 10 seconds of real time.
            lobby.Id = lobbyId;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (lobby.Players.Any(x => x.Id == "left") && clock.Elapsed.TotalSeconds < 10) { EngineLoop.Step(1f); System.Threading.Thread.Sleep(10); }

            Assert.DoesNotContain(lobby.Players, x => x.Id == "left");
        }
    }
}
