/*
 * Stores the URL of a mod server and guards its operations, each of which first calls ValidateUrl.
 */
using System.Collections;
using System.Collections.Generic;
using UMod.Shared;
using UMod.Scripting;
using UMod.Settings;

namespace UMod
{
    internal static class ModServer
    {
        private static string url = "";
        public static string Url
        {
            get
            {
                return url;
            }
            set
            {
                url = value;
            }
        }
        /// <summary>
        /// Turns ValidateUrl's exception into false, so a null or empty Url reports false.
        /// </summary>
        public static bool IsSetup
        {
            get
            {
                try
                {
                    ValidateUrl();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static bool IsModInstalled(string name, string version = "")
        {
            ValidateUrl();
            return false;
        }
        public static IModInfo GetInstalledMod(string name)
        {
            ValidateUrl();
            return null;
        }
        public static IEnumerable<string> GetInstalledModNames()
        {
            ValidateUrl();
            return null;
        }
        public static IEnumerable<IModInfo> GetInstalledMods()
        {
            ValidateUrl();
            return null;
        }

        public static void DownloadAndInstall(string name)
        {
            ValidateUrl();
        }

        /// <summary>
        /// Throws InvalidModServerException for a null or empty url; any other string is accepted
        /// without further checks.
        /// </summary>
        private static void ValidateUrl()
        {
            if (string.IsNullOrEmpty(url))
                throw new InvalidModServerException("The mod server has not been initialized, Make sure you set the url using the 'Url' property");
        }
    }
}
