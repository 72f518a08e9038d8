/*
 * Logs an analytics event with Url, then opens it in the Steam overlay browser when the overlay is
 * enabled, or with the system's default handler otherwise.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.Analytics;

namespace FireworksMania.UI
{
    public class GotoUrlButton : MonoBehaviour
    {
        public string Url;

        public void GotoUrl()
        {
            Analytics.CustomEvent("UrlOpened", new Dictionary<string, object> { { "Url", Url } });

            if (SteamUtils.IsOverlayEnabled)
            {
                SteamFriends.OpenWebOverlay(Url, true);
            }
            else
            {
                Application.OpenURL(Url);
            }
        }
    }
}
