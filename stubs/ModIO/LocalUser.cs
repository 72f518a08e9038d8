// Stand-in for mod.io's ModIO.LocalUser: the local user's subscribed, enabled and queued mod ids, saved as JSON in the active user's file; no mod.io sign-in.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace ModIO
{
    public enum AuthenticationState
    {
        NoToken,
        RejectedToken,
        ValidToken
    }

    public static class LocalUser
    {
        private static UserData _data;

        private static UserData Data
        {
            get
            {
                if (_data == null)
                {
                    Load();
                }
                return _data;
            }
        }

        public static List<int> SubscribedModIds => Data.SubscribedModIds;

        public static List<int> EnabledModIds => Data.EnabledModIds;

        public static List<int> QueuedSubscribes => Data.QueuedSubscribes;

        public static List<int> QueuedUnsubscribes => Data.QueuedUnsubscribes;

        /// <summary>
        /// Always NoToken in this stub, since it has no sign-in; the mod.io plug-in reports the
        /// state of the user's stored OAuth token.
        /// </summary>
        public static AuthenticationState AuthenticationState => AuthenticationState.NoToken;

        public static void Save(Action onComplete = null)
        {
            string file = UserDataStorage.ActiveUserFile;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, JsonConvert.SerializeObject(Data, Formatting.Indented));
            }
            catch (Exception e)
            {
                Debug.LogError($"[mod.io] Unable to save the local user to '{file}': {e.Message}");
            }
            onComplete?.Invoke();
        }

        internal static void Load()
        {
            string file = UserDataStorage.ActiveUserFile;
            try
            {
                _data = File.Exists(file) ? JsonConvert.DeserializeObject<UserData>(File.ReadAllText(file)) : null;
            }
            catch (Exception e)
            {
                Debug.LogError($"[mod.io] Unable to read the local user from '{file}': {e.Message}");
                _data = null;
            }
            _data ??= new UserData();
        }

        private sealed class UserData
        {
            public List<int> SubscribedModIds = new List<int>();
            public List<int> EnabledModIds = new List<int>();
            public List<int> QueuedSubscribes = new List<int>();
            public List<int> QueuedUnsubscribes = new List<int>();
        }
    }
}
