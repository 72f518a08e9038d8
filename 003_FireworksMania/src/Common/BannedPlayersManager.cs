/*
 * Keeps the banned players in memory, backed by a JSON file in the app's persistent data folder,
 * and reloads them whenever that file changes on disk. Bans are keyed by unique identifier. Adding
 * or removing a ban writes the whole list back to the file, while loading clears the map, refills
 * it from the file and raises OnBannedPlayersChanged. File-watcher events go through a deferred
 * invoker set as the watcher's synchronizing object, and that invoker's queue is processed in
 * FixedUpdate.
 */
using FireworksMania.Persistance;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace FireworksMania.Common
{
    public class BannedPlayersManager : MonoBehaviour
    {
        public static BannedPlayersManager Instance => _instance;
        public event Action OnBannedPlayersChanged;

        /// <summary>
        /// Keys compare case-insensitively, so ids that differ only in letter case count as the
        /// same player.
        /// </summary>
        private readonly Dictionary<string, BannedClientData> _bannedClientsData = new(StringComparer.OrdinalIgnoreCase);
        private readonly IPersistenceService _persistenceService = new PersistenceService();

        private string _bannedPlayersFilePath;

        private FileSystemWatcher _fileWatcher;
        private DeferredSynchronizeInvoke _syncInvoke;
        private static BannedPlayersManager _instance;

        private void Awake()
        {
            if (_instance != null)
            {
                throw new UnityException("BannedPlayersManager already exists - only once you ever be created per game");
            }

            _instance = this;

            DontDestroyOnLoad(gameObject);

            _syncInvoke = new DeferredSynchronizeInvoke();
            _bannedPlayersFilePath = Application.persistentDataPath + "/Banned_clients.json";

            // Loading before the watcher starts means the first read does not depend on any file
            // event.
            LoadBannedPlayers();
            SetupFileWatcher();
        }

        private void OnDestroy()
        {
            if (_fileWatcher != null)
            {
                _fileWatcher.Changed -= OnChangedHandler;
                _fileWatcher.Renamed -= OnRenamedHandler;
                _fileWatcher.Dispose();
            }
        }

        private void FixedUpdate()
        {
            _syncInvoke?.ProcessQueue();
        }

        private void LoadBannedPlayers()
        {
            // Clearing first makes a reload mirror the file exactly, so bans deleted by an
            // external edit disappear; with no file the map stays empty.
            _bannedClientsData.Clear();
            if (File.Exists(_bannedPlayersFilePath))
            {
                var bannedClientsData = _persistenceService.LoadFromFile<List<BannedClientData>>(_bannedPlayersFilePath);
                foreach (var bannedClientData in bannedClientsData)
                {
                    // TryAdd keeps the first entry when the file lists the same identifier twice
                    // and ignores the later ones.
                    _bannedClientsData.TryAdd(bannedClientData.UniqueIdentifier, bannedClientData);
                }
            }

            // Raised even when the file is absent, so listeners also see the cleared state.
            OnBannedPlayersChanged?.Invoke();
        }

        private void SaveBannedPlayers()
        {
            // Writes a snapshot of every entry; the watcher observes this same file, so this write
            // can also lead to a reload.
            _persistenceService.SaveToFile<List<BannedClientData>>(_bannedClientsData.Values.ToList(), _bannedPlayersFilePath);
        }

        private void SetupFileWatcher()
        {
            var directory = Path.GetDirectoryName(_bannedPlayersFilePath);
            var fileName = Path.GetFileName(_bannedPlayersFilePath);

            _fileWatcher = new FileSystemWatcher(directory, fileName);
            // Watching name, size and write time covers in-place edits as well as a file renamed
            // over the watched one.
            _fileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite;
            _fileWatcher.Changed += OnChangedHandler;
            _fileWatcher.Renamed += OnRenamedHandler;
            _fileWatcher.EnableRaisingEvents = true;
            _fileWatcher.SynchronizingObject = _syncInvoke;
        }

        private void OnRenamedHandler(object sender, RenamedEventArgs e)
        {
            // in case the file was overwritten still, make sure we can still read it for the next session
            LoadBannedPlayers();
        }

        private void OnChangedHandler(object sender, FileSystemEventArgs e)
        {
            // reload the file in case something changes it on the fly, so it can be fixed by an external editor
            LoadBannedPlayers();
        }

        public void AddBannedPlayer(BannedClientData bannedPlayerData)
        {
            // Entries with a blank identifier are dropped silently; an id already present is
            // neither overwritten nor saved again.
            if (string.IsNullOrWhiteSpace(bannedPlayerData.UniqueIdentifier))
            {
                return;
            }

            if (_bannedClientsData.TryAdd(bannedPlayerData.UniqueIdentifier, bannedPlayerData))
            {
                SaveBannedPlayers();
            }
        }

        public void RemoveBannedPlayer(string uniquePlayerIdentifier)
        {
            if (string.IsNullOrWhiteSpace(uniquePlayerIdentifier))
            {
                return;
            }

            // The id is trimmed before lookup, so surrounding spaces do not block removal.
            if (_bannedClientsData.Remove(uniquePlayerIdentifier.Trim()))
            {
                SaveBannedPlayers();
            }
        }

        /// <summary>
        /// Blank ids are never reported as banned, and bannedData is null whenever false is
        /// returned.
        /// </summary>
        public bool IsPlayerBanned(string uniquePlayerIdentifier, out BannedClientData bannedData)
        {
            bannedData = null;
            if (string.IsNullOrWhiteSpace(uniquePlayerIdentifier))
            {
                return false;
            }

            if (_bannedClientsData.TryGetValue(uniquePlayerIdentifier, out BannedClientData clientData))
            {
                bannedData = clientData;
                return true;
            }

            return false;
        }

        public IEnumerable<BannedClientData> GetAllBannedPlayers()
        {
            return _bannedClientsData.Values.ToList(); // Create a copy to avoid concurrent modification exceptions
        }
    }
}
