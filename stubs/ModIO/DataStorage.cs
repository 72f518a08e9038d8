// Stand-in for mod.io's ModIO.DataStorage and ModIO.UserDataStorage: their folders under Application.persistentDataPath.
using System;
using System.IO;
using UnityEngine;

namespace ModIO
{
    public static class DataStorage
    {
        public static string CACHE_DIRECTORY => Path.Combine(Application.persistentDataPath, "modio", "cache");

        public static string INSTALLATION_DIRECTORY => Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "modio", "mods")).FullName;
    }

    public static class UserDataStorage
    {
        public static string USER_DIRECTORY => Path.Combine(Application.persistentDataPath, "modio", "users");

        private static string _activeUserId;

        internal static string ActiveUserFile => Path.Combine(USER_DIRECTORY, (string.IsNullOrEmpty(_activeUserId) ? "default" : _activeUserId) + ".json");

        public static void SetActiveUser<T>(T platformUserId, Action<bool> onComplete)
        {
            _activeUserId = platformUserId?.ToString();
            LocalUser.Load();
            onComplete?.Invoke(true);
        }
    }
}
