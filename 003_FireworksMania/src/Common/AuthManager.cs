/*
 * Persistent singleton that works out who the local player is and packs that into the JSON
 * handshake sent when connecting. The identifier prefers the Steam id when Steam is logged on,
 * then the Unity Authentication player id, then a fixed placeholder. The username comes from Steam
 * or falls back to a label built from that identifier. GetClientPayloadAsJson bundles identifier,
 * Unity player id and username into one compact JSON string.
 */
using Newtonsoft.Json;
using Unity.Services.Authentication;
using UnityEngine;

namespace FireworksMania.Common
{
    public class AuthManager : MonoBehaviour
    {
        private static AuthManager _instance;
        public static AuthManager Instance => _instance;

        private void Awake()
        {
            // A second instance destroys only its own component, not its GameObject, and the first
            // one stays as Instance.
            if (_instance != this && _instance != null)
            {
                Debug.LogWarning("Multiple AuthManager detected in the scene. Only one AuthManager can exist at a time. The duplicate AuthManager will be destroyed.");
                Destroy(this);
                return;
            }

            DontDestroyOnLoad(this);
            _instance = this;
        }

        public string GetClientPayloadAsJson()
        {
            return JsonConvert.SerializeObject(new PlayerConnectionPayload
            {
                UniqueIdentifier = GetPlayerIdentifier(),
                UnityPlayerId = GetUnityPlayerId(),
                Username = GetPlayerUsername()
            }, Formatting.None);
        }

        public string GetPlayerUsername()
        {
            if (Steamworks.SteamClient.IsLoggedOn)
            {
                return Steamworks.SteamClient.Name;
            }

            // Example: with Steam logged off and Unity auth signed in, this name embeds the Unity
            // player id.
            return $"Unknown Player [{GetPlayerIdentifier()}]";
        }

        public string GetPlayerIdentifier()
        {
            if (Steamworks.SteamClient.IsLoggedOn)
            {
                return Steamworks.SteamClient.SteamId.ToString();
            }

            if (AuthenticationService.Instance.IsAuthorized)
            {
                return AuthenticationService.Instance.PlayerId;
            }

            return "UnknownIdentifier";
        }

        public string GetUnityPlayerId()
        {
            if (AuthenticationService.Instance.IsAuthorized)
            {
                return AuthenticationService.Instance.PlayerId;
            }

            return "UnknownUnityPlayerId";
        }
    }
}
