/*
 * Plays a hosted game with extra clients and in-game UI. It covers kicking, banning, unbanning and
 * connection approval, the masked join code, console host messages and respawn. It also covers
 * ending the session, chat filtering, push-to-talk and friend invites. HostGame starts the
 * managers and a SteamRelay host. Join starts a separate NetworkManager on its own object for each
 * joining player. UI controllers are built with Make and WithParts and usually given a step before
 * use.
 */
using System.IO;
using System.Linq;
using System.Text;
using Doozy.Runtime.UIManager.Components;
using Doozy.Runtime.UIManager.Containers;
using FireworksMania.UI.Chat;
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using FireworksMania.UI.Inventory;
using Newtonsoft.Json;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace FireworksMania.Tests.Session
{
    public class InGameTests : SessionTest
    {
        private static void HostGame(int maxPlayers = 6)
        {
            StartManagers();
            StartHost(Config(ConnectionTypes.SteamRelay, maxPlayers));
        }

        /// <summary>Another player's game connecting to the host (kept off NetworkManager.Singleton, which is the host's).</summary>
        private static NetworkManager Join(string id, bool withPayload = true)
        {
            var game = new GameObject(id + "'s game");
            // The component is added while the object is inactive, so Unity runs neither its Awake
            // nor its OnEnable. DontDestroyOnLoad keeps it through the host's scene loads.
            game.SetActive(false);
            Object.DontDestroyOnLoad(game);
            var networkManager = game.AddComponent<NetworkManager>();
            if (withPayload)
            {
                // The payload is the JSON of a PlayerConnectionPayload as ASCII bytes; a client
                // without it is refused by the host's approval, as the approval test checks.
                networkManager.NetworkConfig.ConnectionData = Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(
                    new PlayerConnectionPayload { UniqueIdentifier = id, UnityPlayerId = "unity-" + id, Username = id + " name" }));
            }
            networkManager.StartClient();
            // Two frames give the host time to approve or refuse, since callers read IsClient and
            // DisconnectReason right after.
            EngineLoop.RunFrames(2);
            return networkManager;
        }

        private static PlayerListUIController PlayerList()
        {
            var item = WithParts(Prefab<PlayerListItemUIController>(), "_playerNameText", "_kickPlayerButton");
            var list = Make<PlayerListUIController>(("_playerListItemPrefab", item.gameObject), ("_playerListContainer", new GameObject("Players")));
            EngineLoop.Step();
            return list;
        }

        private static GameObject Kick(PlayerListItemUIController item) => GetField<UIButton>(item, "_kickPlayerButton").gameObject;

        private static PlayerListItemUIController[] PlayerItems(PlayerListUIController list) =>
            GetField<GameObject>(list, "_playerListContainer").GetComponentsInChildren<PlayerListItemUIController>();

        [Fact]
        public void KickingAPlayerDisconnectsIt()
        {
            HostGame();
            var list = PlayerList();
            var anna = Join("anna");

            var items = PlayerItems(list);
            // The first item is the host, whose kick button is hidden; the second is the joined
            // player, whose kick button is shown.
            Assert.Equal((false, true), (Kick(items[0]).activeSelf, Kick(items[1]).activeSelf));

            items[1].RequestPlayerKick();

            Assert.False(anna.IsClient);
            Assert.StartsWith("You have been kicked", anna.DisconnectReason);
            Assert.Single(SharedNetworkManager.Instance.ConnectedPlayers);
            // Netcode's server client id is 0, so this targets the host itself, which must stay
            // hosting and show the refusal popup.
            HostNetworkManager.Instance.KickPlayer(0);
            Assert.True(NetworkManager.Singleton.IsHost);
            Assert.Contains("Unable to kick the host", PopupTexts());
        }

        [Fact]
        public void BannedPlayerIsDisconnectedAndRefusedAfterwards()
        {
            HostGame();
            var list = PlayerList();
            var anna = Join("anna");

            // The player's item is found by its shown name, which is the payload's Username, the
            // id plus " name".
            PlayerItems(list).Single(x => GetField<TextMeshProUGUI>(x, "_playerNameText").text == "anna name").RequestPlayerBan();
            var popup = Object.FindObjectOfType<UIPopup>();
            // An input field for the ban reason is added under the popup before its first button
            // confirms the ban.
            new GameObject("Reason", typeof(TMP_InputField)).transform.SetParent(popup.transform);
            popup.GetComponentInChildren<TMP_InputField>().text = "griefing";
            popup.buttons[0].Click();

            // The ban is saved to Banned_clients.json. The client being banned gets "You have been
            // banned (reason)", while a later join is refused with the bare reason.
            Assert.Equal("You have been banned (griefing)", anna.DisconnectReason);
            Assert.Contains("anna", File.ReadAllText(Path.Combine(DataPath, "Banned_clients.json")));
            anna = Join("anna");
            Assert.False(anna.IsClient);
            Assert.Equal("griefing", anna.DisconnectReason);
        }

        [Fact]
        public void ApprovalRefusesAPlayerWithoutPayloadAndWhenTheGameIsFull()
        {
            HostGame(maxPlayers: 2);

            // With two max players, the host and one client fill the game. The join without a
            // payload is refused without taking the slot, so the next join gets in and the third
            // is told "Game is full".
            var noPayload = Join("nobody", withPayload: false);
            var anna = Join("anna");
            var ben = Join("ben");

            Assert.False(noPayload.IsClient);
            Assert.True(anna.IsClient);
            Assert.Equal((false, "Game is full"), (ben.IsClient, ben.DisconnectReason));
        }
    
        [Fact]
        public void UnbanningFromTheHostTabLetsThePlayerJoinAgain()
        {
            Directory.CreateDirectory(DataPath);
            // The ban file is written before the host starts, so the loaded ban list holds the one
            // entry the tab shows.
            File.WriteAllText(Path.Combine(DataPath, "Banned_clients.json"), "[{\"UniqueIdentifier\":\"anna\",\"Username\":\"anna name\"}]");
            HostGame();
            var item = WithParts(Prefab<BannedPlayerListItemUIController>(), "_playerNameText");
            var tab = Make<UI.Host.HostTabUIController>(("_hostGameSettingsUiController", GameSettings()), ("_bannedPlayerItemPrefab", item.gameObject),
                ("_bannedPlayerItemContainer", new GameObject("Banned players")), ("_weatherDropdown", Make<TMP_Dropdown>()));
            EngineLoop.Step();
            var container = GetField<GameObject>(tab, "_bannedPlayerItemContainer");

            // Confirming the unban popup must remove the list item and let the same id join again.
            container.GetComponentInChildren<BannedPlayerListItemUIController>().RequestUnban();
            Object.FindObjectOfType<UIPopup>().buttons[0].Click();

            Assert.True(WaitFor(() => container.transform.childCount == 0));
            Assert.True(Join("anna").IsClient);
        }

        [Fact]
        public void JoinCodeIsHiddenUntilViewedAndCopies()
        {
            HostGame();
            var joinCode = Make<UI.Join.JoinCodeUIController>();
            var label = GetField<TMP_Text>(joinCode, "_joinCodeText");
            string code = SharedNetworkManager.Instance.JoinCode;
            // The label masks the code with six dots until ViewJoinCode is called.
            Assert.Equal("Joincode: ••••••", label.text);

            joinCode.ViewJoinCode();
            EngineLoop.RunFrames(2, 1f);
            joinCode.CopyJoinCodeToClipboard();

            Assert.Equal("Joincode: " + code, label.text);
            Assert.Equal(code, GUIUtility.systemCopyBuffer);
            Assert.Contains("Joincode Copied", PopupTexts());
        }

        [Fact]
        public void HostMessageFromTheConsoleIsShownToAll()
        {
            HostGame();

            // The console command takes the message as one quoted argument; it must appear as a
            // popup on the host.
            QFSW.QC.QuantumConsole.Instance.InvokeCommand("HostMessage \"Finale at midnight\"");

            Assert.Contains("Finale at midnight", PopupTexts());
        }

        [Fact]
        public void RespawnFromTheGameMenuPutsThePlayerBackAtItsSpawn()
        {
            HostGame();
            var player = NetworkManager.Singleton.LocalClient.PlayerObject.transform;
            // The player is moved far from its spawn; respawning must put it back at Vector3.zero.
            player.position = new Vector3(5, -80, 5);

            new GameObject("Game menu").AddComponent<UI.Play.GameMenuUIController>().RespawnPlayer();

            Assert.Equal(Vector3.zero, player.position);
        }

        [Fact]
        public void EndingTheSessionAsHostDisconnectsEveryoneAndDeletesTheLobby()
        {
            HostGame();
            string code = SharedNetworkManager.Instance.JoinCode;
            var anna = Join("anna");

            new GameObject("Game menu").AddComponent<UI.Play.GameMenuUIController>().ExitGame();

            Assert.True(WaitFor(() => UnityEngine.SceneManagement.SceneManager.GetSceneByName("MainMenu").isLoaded));
            // The connected client sees "Server shutdown", the host's NetworkManager is destroyed
            // and no lobby with the old join code remains.
            Assert.Equal("Server shutdown", anna.DisconnectReason);
            Assert.True(NetworkManager.Singleton == null);
            Assert.Null(FindLobby(code));
        }
    
        /// <summary>
        /// Holds a key for two frames and, unless release is false, lets it go for two more, so the
        /// input system sees both the press and the release.
        /// </summary>
        private static void Press(Key key, bool release = true)
        {
            Keyboard.current[key].SetPressed(true);
            EngineLoop.RunFrames(2);
            if (!release) return;
            Keyboard.current[key].SetPressed(false);
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void ChatMessagesAreSentFilteredAndShownInTheChatWindow()
        {
            ChatUIController chat = null;
            // The chat UI is built when the Flat scene loads during HostGame and is handed to the
            // play UIManager, with two player colours.
            SceneLoaded = scene =>
            {
                if (scene != "Flat") return;
                var message = WithParts(Prefab<ChatMessageUIController>(), "_timeText", "_senderText", "_messageText");
                chat = Make<ChatUIController>(("_chatMessagePrefab", message), ("_chatMessageParent", new GameObject("Messages")),
                    ("_messageInputField", Make<TMP_InputField>()), ("_playerColors", new[] { Color.cyan, Color.magenta }));
                Make<UI.Play.UIManager>(("_chatUIController", chat));
            };
            HostGame();
            // The Enter presses only start once the voice manager reports it is ready to chat.
            Assert.True(WaitFor(() => BelleliaVoiceManager.Instance.IsReadyToChat));

            // Enter is pressed once before the text is set and once after; the message shown last
            // must have "noob" replaced by four asterisks.
            Press(Key.Enter);
            GetField<TMP_InputField>(chat, "_messageInputField").text = "you noob";
            Press(Key.Enter);

            var messages = GetField<GameObject>(chat, "_chatMessageParent").GetComponentsInChildren<ChatMessageUIController>();
            Assert.Equal("you ****", GetField<TMP_Text>(messages.Last(), "_messageText").text);
        }

        [Fact]
        public void PushToTalkOpensTheMicWhileHeld()
        {
            HostGame();
            var micImage = Make<UI.MicUIController>();
            EngineLoop.Step();
            var mic = GetField<UnityEngine.UI.Image>(micImage, "_micImage").gameObject;

            // While V is held the mic must be unmuted and its image shown; two frames after V is
            // released it must be muted and hidden again.
            Press(Key.V, release: false);
            Assert.Equal((false, true), (BelleliaVoiceManager.Instance.IsMicMuted, mic.activeSelf));
            Keyboard.current[Key.V].SetPressed(false);
            EngineLoop.RunFrames(2);
            Assert.Equal((true, false), (BelleliaVoiceManager.Instance.IsMicMuted, mic.activeSelf));
        }

        [Fact]
        public void InvitingAFriendSendsTheJoinCode()
        {
            HostGame();
            var friend = Make<FriendListItemUIController>();
            friend.Setup(new Steamworks.Friend(76561190000000001));
            string sent = null;
            // The log callback keeps the latest log line containing "invite", and the join code is
            // checked in that line.
            Application.LogCallback steamLog = (line, _, _) => sent = line.Contains("invite") ? line : sent;
            Application.logMessageReceived += steamLog;

            friend.Invite();
            Application.logMessageReceived -= steamLog;

            Assert.Contains("JoinCode:" + SharedNetworkManager.Instance.JoinCode, sent);
        }

        [Fact]
        public void ABanFileNamingAPlayerTwiceInOtherCaseKeepsEveryBan()
        {
            Directory.CreateDirectory(DataPath);
            // The file names one id twice in different case plus a third id with a reason. The
            // third ban must still hold, so that player is refused with "spam".
            File.WriteAllText(Path.Combine(DataPath, "Banned_clients.json"),
                "[{\"UniqueIdentifier\":\"anna\"},{\"UniqueIdentifier\":\"ANNA\"},{\"UniqueIdentifier\":\"ben\",\"Reason\":\"spam\"}]");
            HostGame();

            var ben = Join("ben");

            Assert.Equal((false, "spam"), (ben.IsClient, ben.DisconnectReason));
        }
    }
}
