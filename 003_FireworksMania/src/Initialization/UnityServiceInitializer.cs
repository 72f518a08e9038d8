/*
 * Initializes Unity Services with the production environment and the serialized Bellelia settings,
 * signs the player in anonymously, then initializes BelleliaService. A failure at any of these
 * steps is logged and shown in a popup. Once Unity Services are initialized, it also schedules a
 * check every 15 seconds, starting 15 seconds in, that signs in again when the player is signed
 * out or no longer authorized.
 */
using Cysharp.Threading.Tasks;
using FireworksMania.Common;
using FireworksMania.Core.Utilities;
using FireworksMania.UI;
using System;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Core.Environments;
using Unity.Services.Lobbies;
using Unity.Services.Bellelia;
using UnityEngine;

namespace FireworksMania.Initialization
{
    public class UnityServiceInitializer : MonoBehaviour
    {
        [Header("Bellelia")]
        [SerializeField] private string _belleliaIssuer;
        [SerializeField] private string _belleliaDomain;
        [SerializeField] private string _belleliaServer;

        private async void Start()
        {
            Preconditions.CheckNotNull(_belleliaIssuer, this);
            Preconditions.CheckNotNull(_belleliaDomain, this);
            Preconditions.CheckNotNull(_belleliaServer, this);

            try
            {
                InitializationOptions initializationOptions = new InitializationOptions();
                initializationOptions.SetEnvironmentName("production");
                initializationOptions.SetBelleliaCredentials(_belleliaServer, _belleliaDomain, _belleliaIssuer, "");
                await UnityServices.InitializeAsync(initializationOptions);

                // Attached before the first SignIn, so that sign-in is also logged.
                AuthenticationService.Instance.SignedIn += () =>
                {
                    Debug.Log($"Signed into Unity Services '{AuthenticationService.Instance.PlayerId}'");
                };

                // Scheduled before the first sign-in is awaited, so the periodic check stays
                // scheduled even if that sign-in throws.
                InvokeRepeating(nameof(CheckSignInStatus), 15f, 15f);

                await SignIn();

                // Runs only after the anonymous sign-in has completed without throwing.
                await BelleliaService.Instance.InitializeAsync();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                UINotificationManager.Instance.ShowOkModalPopup("Sign into Unity Services error", e.Message, "Ok");
            }
        }

        /// <summary>
        /// Signed out leads to a fresh sign-in; signed in but not authorized leads to a sign-out
        /// and then a sign-in; otherwise nothing is done.
        /// </summary>
        private async UniTask CheckSignInStatus()
        {
            if (!AuthenticationService.Instance.IsSignedIn)
            {
                await SignIn();
            }
            else if (!AuthenticationService.Instance.IsAuthorized)
            {
                Debug.LogWarning("Player not authorized... signing out and will attempt signin again");
                AuthenticationService.Instance.SignOut(false);
                await SignIn();
            }
        }

        private async UniTask SignIn()
        {
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
        }
    }
}
