/*
 * Maps load error and load status enum values to fixed English messages kept in two static tables.
 */
using UMod.Shared;
using System.Collections.Generic;

namespace UMod
{
    internal static class ModStatus
    {
        /// <summary>
        /// Covers the ModLoadError values listed here, and GetMessageForStatus returns an empty
        /// message for any value not in the table.
        /// </summary>
        private static readonly Dictionary<ModLoadError, string> errorMessages = new Dictionary<ModLoadError, string>()
        {
            { ModLoadError.NoError, "No error, Everyting is fine" },
            { ModLoadError.UnknownError, "An unknow error occurred, Check the log for any other errors" },
            { ModLoadError.LocalStreamingFailed, "The host failed to download the mod from the local file system" },
            { ModLoadError.RemoteStreamingFailed, "The host failed to download the mod from the remote server" },
            { ModLoadError.InvalidMod, "The specified mod could not be loaded because it is invalid or corrupt" },
            { ModLoadError.InvalidPath, "The specified path is invalid and does not point to a valid mod" },
            { ModLoadError.ModNotFound, "The specified path could not be found" },
            { ModLoadError.MissingResources, "The mod package is incomplete and is missing the required resource file" },
            { ModLoadError.MissingReferences, "One or more referenced mods could not be loaded" },
            { ModLoadError.UModVersionIncompatibility, "The host cannot load the specified mod because it was created with a newer version of the uMod build engine" },
            { ModLoadError.UnityVersionIncompatibility, "The host cannot load the specified mod because it was created with a different Unity version" },
            { ModLoadError.UModGameIncompatibility, "The specified mod is not loadable because it targets a different game" },
            { ModLoadError.SecurityError, "The specified mod could not be loaded because it breaches the security policy imposed by the host" }
        };
        private static readonly Dictionary<ModLoadStatus, string> statusMessages = new Dictionary<ModLoadStatus, string>()
        {
            { ModLoadStatus.NotLoaded, "No loading is occuring" },
            { ModLoadStatus.DownloadingInProgress, "Files are being downloaded from a remote server" },
            { ModLoadStatus.LoadingInProgress, "The load request is in progress." },
            { ModLoadStatus.LoadingComplete, "Loading has finished" }
        };

        /// <summary>
        /// Scans the pairs one by one comparing keys instead of indexing the dictionary, and
        /// returns an empty string when no key matches instead of throwing.
        /// </summary>
        public static string GetMessageForStatus(ModLoadError status)
        {
            foreach(var pair in errorMessages)
            {
                if (pair.Key == status)
                    return pair.Value;
            }
            return "";
        }
        /// <summary>
        /// Same lookup over the status table: LoadingComplete gives "Loading has finished", and a
        /// status not in the table gives an empty string.
        /// </summary>
        public static string GetMessageForStatus(ModLoadStatus status)
        {
            foreach (var pair in statusMessages)
            {
                if (pair.Key == status)
                    return pair.Value;
            }
            return "";
        }
    }
}
