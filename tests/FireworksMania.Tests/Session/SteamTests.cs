/*
 * Checks two Steam paths that read environment variables. A join code on the Steam command line
 * makes the game join that lobby at start-up. The in-game friends list shows the listed friends
 * and sends one of them an invite carrying the host's join code. Dispose clears both variables so
 * later tests start without them.
 */
using System;
using FireworksMania.Common;
using FireworksMania.UI.Inventory;
using UnityEngine;
using Xunit;

namespace FireworksMania.Tests.Session
{
    public class SteamTests : SessionTest
    {
        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("STEAM_COMMAND_LINE", null);
            Environment.SetEnvironmentVariable("STEAM_FRIENDS", null);
            base.Dispose();
        }

        [Fact]
        public void AGameStartedFromASteamJoinCodeJoinsThatGame()
        {
            // The variable is set before StartManagers, and the test then waits for a connection
            // without driving any join view.
            Environment.SetEnvironmentVariable("STEAM_COMMAND_LINE", "JoinCode:" + JoiningTests.RemoteHost(ConnectionTypes.Direct).LobbyCode);

            StartManagers();

            Assert.True(WaitFor(JoiningTests.IsConnectedClient), string.Join("; ", PopupTexts()));
        }

        [Fact]
        public void TheFriendsListShowsTheSteamFriendsAndInvitesOneToTheGame()
        {
            // Each entry is a Steam id and a name joined by "=", with entries separated by ";".
            Environment.SetEnvironmentVariable("STEAM_FRIENDS", "76561198000000003=Bob;76561198000000002=Alice");
            var item = WithParts(Prefab<FriendListItemUIController>(), "_friendNameText");
            GameObject offline = null;
            SceneLoaded = scene =>
            {
                // The friends list is built when Flat loads, and its offline container is captured
                // for the assertions.
                if (scene == "Flat") Make<FriendsListUIController>(("_friendListItemPrefab", item.gameObject), ("_offlineContainer", offline = new GameObject("Offline")));
            };
            StartManagers();
            StartHost(Config(ConnectionTypes.SteamRelay));
            var friends = offline.GetComponentsInChildren<FriendListItemUIController>();
            // The rows come out sorted by name with an "(Offline)" suffix. The first row is
            // therefore the variable's second entry, and its id is the one the invite must name.
            Assert.Equal(new[] { "Alice (Offline)", "Bob (Offline)" }, Array.ConvertAll(friends, x => GetField<TMPro.TextMeshProUGUI>(x, "_friendNameText").text));

            string invite = null;
            // The ??= assignment keeps the first matching log message. The handler is removed
            // right after Invite, so only a message logged during that call counts.
            Application.LogCallback onLog = (message, _, _) => invite ??= message.StartsWith("Steam: invite") ? message : null;
            Application.logMessageReceived += onLog;
            friends[0].Invite();
            Application.logMessageReceived -= onLog;

            Assert.Equal($"Steam: invite 'JoinCode:{SharedNetworkManager.Instance.JoinCode}' sent to 76561198000000002", invite);
        }
    }
}
