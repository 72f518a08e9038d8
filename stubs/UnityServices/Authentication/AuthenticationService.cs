// Stand-in for Unity.Services.Authentication (a sign-in service): anonymous sign-in at once with a generated player id, kept until the credentials are cleared.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.Services.Authentication
{
    public sealed class AuthenticationService
    {
        private string _cachedPlayerId;

        public static AuthenticationService Instance { get; } = new AuthenticationService();

        public event Action SignedIn;

        public bool IsSignedIn { get; private set; }

        public bool IsAuthorized => IsSignedIn;

        public string PlayerId => IsSignedIn ? _cachedPlayerId : null;

        public Task SignInAnonymouslyAsync()
        {
            // Unlike the service, which fails a sign-in when the player is already signed in, a
            // repeat call here does nothing.
            if (!IsSignedIn)
            {
                _cachedPlayerId ??= Guid.NewGuid().ToString("N");
                IsSignedIn = true;
                Debug.Log($"[Authentication] Signed in anonymously as '{_cachedPlayerId}'");
                SignedIn?.Invoke();
            }
            return Task.CompletedTask;
        }

        public void SignOut(bool clearCredentials = false)
        {
            IsSignedIn = false;
            if (clearCredentials)
            {
                _cachedPlayerId = null;
            }
        }
    }
}
