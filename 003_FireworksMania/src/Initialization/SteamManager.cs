/*
 * Starts the Steam client and links Steam invites and lobbies to Unity Lobby join codes. Start
 * initializes Steam, subscribes to the lobby and friend callbacks, and checks the launch command
 * line for a Steam lobby id and a join code. Each one found is joined by a coroutine that first
 * waits until Steam and Unity authentication are both ready. Joins from rich presence, from
 * entered Steam lobbies and from a launch join code go through TryJoinUnityLobbyAsync, which loads
 * the game as a client or shows a popup and returns to the main menu. A Steam start-up failure
 * sends the player to the UnableToConnect scene.
 */
using Cysharp.Threading.Tasks;
using FireworksMania.Common;
using FireworksMania.Core.Common;
using FireworksMania.UI;
using Steamworks;
using Steamworks.Data;
using System;
using System.Collections;
using Unity.Services.Analytics;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using UnityEngine;

namespace FireworksMania.Initialization
{
    public class SteamManager : MonoBehaviour
    {
        private static SteamManager _instance;
        public static SteamManager Instance => _instance;
        /// <summary>
        /// Reads SteamClient.IsValid live, so it is false before Start has run and after a failed
        /// initialization.
        /// </summary>
        public static bool Initialized => SteamClient.IsValid;

        private const uint SteamAppId = 0; // Steam App ID placeholder
        /// <summary>
        /// Prefix that InviteFriend puts before the join code and that StripJoinCodeCommandLine
        /// removes again, so "JoinCode:ABC123" turns back into "ABC123".
        /// </summary>
        private const string JoinCodeParamKey = "JoinCode:";

        private void Awake()
        {
            // A second instance throws instead of being destroyed, so exactly one SteamManager may
            // ever be created.
            if(_instance != null)
            {
                throw new UnityException("Instance of SteamManager already found - this should not happen, something is wrong!");
            }
            _instance = this;
        }

        private void Start()
        {
            try
            {
                // NOTE: SteamClient.Init will throw an exception if something is wrong
                SteamClient.Init(SteamAppId, true);

                if (SteamClient.IsValid)
                {
                    Debug.Log($"Signed into Steam '{SteamClient.Name}' ({SteamClient.SteamId})");
                    // Callbacks are attached only when the client is valid, while OnDestroy
                    // detaches all four in every case.
                    SteamMatchmaking.OnLobbyEntered += SteamMatchmaking_OnLobbyEntered;
                    SteamFriends.OnGameLobbyJoinRequested += SteamFriends_OnGameLobbyJoinRequested;
                    SteamFriends.OnGameOverlayActivated += SteamFriends_OnGameOverlayActivated;
                    SteamFriends.OnGameRichPresenceJoinRequested += SteamFriends_OnGameRichPresenceJoinRequested;

                    // A lobby id and a join code are checked independently, so both joins can be
                    // started from one launch.
                    if (TryGetLobbyToConnectFromCommandLine() is ulong steamLobbyId)
                    {
                        StartCoroutine(JoinLobbyAtLaunchCoroutine(steamLobbyId));
                    }

                    string joinCode = TryGetJoinCodeFromCommandLine();
                    if (!string.IsNullOrEmpty(joinCode))
                    {
                        StartCoroutine(JoinUniyLobbyAtLaunchCoroutine(joinCode));
                    }
                }
                else
                {
                    Debug.LogError("SteamClient is not valid");
                    // Both an invalid client and a thrown exception end in the same fallback
                    // scene.
                    HandleSteamInitializationFailed();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                HandleSteamInitializationFailed();
            }
        }

        private void OnDestroy()
        {
            SteamMatchmaking.OnLobbyEntered -= SteamMatchmaking_OnLobbyEntered;
            SteamFriends.OnGameLobbyJoinRequested -= SteamFriends_OnGameLobbyJoinRequested;
            SteamFriends.OnGameOverlayActivated -= SteamFriends_OnGameOverlayActivated;
            SteamFriends.OnGameRichPresenceJoinRequested -= SteamFriends_OnGameRichPresenceJoinRequested;

            // Shutdown comes after the handlers are removed, so no callback reaches this destroyed
            // object.
            SteamClient.Shutdown();
        }

        private IEnumerator JoinLobbyAtLaunchCoroutine(ulong lobbyId)
        {
            Debug.Log($"Attempt to join Steam Lobby '{lobbyId}' directly from game start. Will join when both Unity and Steam is ready for it");

            // Wait for Unity Services to load
            yield return new WaitUntil(() => SteamClient.IsValid && AuthenticationService.Instance.IsAuthorized && AuthenticationService.Instance.IsSignedIn);

            // Reached only once the WaitUntil condition holds; entering the lobby is then handled
            // by the OnLobbyEntered callback subscribed in Start.
            SteamMatchmaking.JoinLobbyAsync(lobbyId);
        }

        private IEnumerator JoinUniyLobbyAtLaunchCoroutine(string unityJoinCode)
        {
            Debug.Log($"Attempt to join Unity Lobby '{unityJoinCode}' directly from game start. Will join when both Unity and Steam is ready for it");

            // Wait for Unity Services to load
            yield return new WaitUntil(() => SteamClient.IsValid && AuthenticationService.Instance.IsAuthorized && AuthenticationService.Instance.IsSignedIn);

            // ToCoroutine lets the coroutine wait for the whole join attempt, including its error
            // handling.
            yield return TryJoinUnityLobbyAsync(unityJoinCode).ToCoroutine();
        }

        public void InviteFriend(Friend friend)
        {
            // The invite carries the prefixed join code of the current session, which the
            // receiving side strips in SteamFriends_OnGameRichPresenceJoinRequested.
            friend.InviteToGame($"{JoinCodeParamKey}{SharedNetworkManager.Instance.JoinCode}");
        }

        private void SteamFriends_OnGameOverlayActivated(bool active)
        {

        }

        private async void SteamFriends_OnGameRichPresenceJoinRequested(Friend friend, string args)
        {
            Debug.Log($"SteamFriends_OnGameRichPresenceJoinRequested: args = '{args}'");

            if (string.IsNullOrEmpty(args))
            {
                return;
            }

            // For example, "JoinCode:ABC123" gives "ABC123", while "JoinCode:" gives an empty
            // code, and the method returns without trying to join.
            string joinCode = StripJoinCodeCommandLine(args);
            if (string.IsNullOrEmpty(joinCode))
            {
                return;
            }

            await TryJoinUnityLobbyAsync(joinCode);
        }

        private async void SteamFriends_OnGameLobbyJoinRequested(Lobby lobby, SteamId steamId)
        {
            var result = await lobby.Join();
            // On success nothing more happens here; the Unity side of the join continues in
            // SteamMatchmaking_OnLobbyEntered.
            if (result != RoomEnter.Success)
            {
                Debug.LogError($"Unable to join Steam lobby: '{result}'");
                UINotificationManager.Instance.ShowOkModalPopup("Unable to join", $"Unable to join Steam lobby: '{result}'", "Ok");
                SceneLoadingManager.Instance.LoadMainMenu(true);
            }
        }

        private async void SteamMatchmaking_OnLobbyEntered(Lobby lobby)
        {
            Debug.Log($"SteamMatchmaking_OnLobbyEntered: Steam Lobby id '{lobby.Id}'");

            // If i am the owner - I should already be in the lobby on Unity at this point.
            if (lobby.Owner.IsMe)
            {
                return;
            }

            try
            {
                // The Steam lobby data under "Id" and "LobbyCode" links it to a Unity lobby; if
                // that Unity lobby id is already among the joined lobbies, the method stops so the
                // player does not join twice.
                var unityLobbyId = lobby.GetData("Id");
                var unityLobbyJoinCode = lobby.GetData("LobbyCode");
                var joinedLobbies = await LobbyService.Instance.GetJoinedLobbiesAsync();
                Debug.Log($"UnityLobbyId: '{unityLobbyId}', UnityLobbyJoinCode: '{unityLobbyJoinCode}', JoinedUnityLobbies: '{joinedLobbies.ToDelimitedString()}'");
                if (joinedLobbies.Contains(unityLobbyId))
                {
                    return;
                }

                await TryJoinUnityLobbyAsync(unityLobbyJoinCode);
            }
            catch(Exception e)
            {
                // Any failure, including the lobby lookup, ends with a popup and a return to the
                // main menu.
                Debug.LogException(e);
                UINotificationManager.Instance.ShowOkModalPopup("Unable to join", "Something went wrong while trying to join lobby", "Ok");
                SceneLoadingManager.Instance.LoadMainMenu(false);
            }
        }

        /// <summary>
        /// Errors never reach the caller: every failure is logged, shown in a popup and followed by
        /// loading the main menu.
        /// </summary>
        private async UniTask TryJoinUnityLobbyAsync(string unityLobbyJoinCode)
        {
            try
            {
                var lobby = await LobbyService.Instance.JoinLobbyByCodeAsync(unityLobbyJoinCode);
                if (lobby != null)
                {
                    await SceneLoadingManager.Instance.LoadGameAsClientAsync(lobby);

                    // Recorded only after the client load has finished without throwing.
                    AnalyticsService.Instance.RecordEvent(new AnalyticsFriendInviteJoinedEvent());

                    return;
                }

                // A null lobby is turned into an exception so that it takes the same catch path as
                // a failed request.
                throw new ArgumentNullException($"No game found with join code '{unityLobbyJoinCode}'");
            }
            catch(Exception e)
            {
                Debug.LogException(e);
                UINotificationManager.Instance.ShowOkModalPopup("Unable to join", $"Something went wrong while trying to join lobby: '{unityLobbyJoinCode}'", "Ok");
                SceneLoadingManager.Instance.LoadMainMenu(false);
            }
        }

        private void HandleSteamInitializationFailed()
        {
            SceneLoadingManager.Instance.LoadSingleScene("UnableToConnect", false);
        }

        /// <summary>
        /// Looks for "+connect_lobby" in any letter case, followed by an id; for example, the
        /// arguments game.exe, +connect_lobby, 12345 give 12345. Only the first match counts: a
        /// non-numeric or zero value after it ends the search with null.
        /// </summary>
        private ulong? TryGetLobbyToConnectFromCommandLine()
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length >= 2)
            {
                // Stops one short of the end so that args[i + 1] always exists.
                for (int i = 0; i < args.Length - 1; i++)
                {
                    if (args[i].ToLower() == "+connect_lobby")
                    {
                        if (!ulong.TryParse(args[i + 1], out ulong result) || result <= 0)
                        {
                            break;
                        }
                        return result;
                    }
                }
            }

            return null;
        }

        private string TryGetJoinCodeFromCommandLine()
        {
            string commandLine = SteamApps.CommandLine;
            if (string.IsNullOrEmpty(commandLine))
            {
                return null;
            }
            
            return StripJoinCodeCommandLine(commandLine);
        }

        private string StripJoinCodeCommandLine(string commandLine)
        {
            // Every occurrence of the prefix is removed wherever it appears, and text without the
            // prefix passes through unchanged.
            return commandLine.Replace(JoinCodeParamKey, "");
        }
    }
}
