/*
 * Holds the settings for a game session (mods, map, locked inventory ids, physics and despawn
 * toggles, spawn limits) as a serializable object. Each settings property setter goes through
 * SetField, which assigns only when the value differs, marks the object dirty and raises
 * PropertyChanged. IsDirty is left out of JSON and stays set until ResetIsDirty is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace FireworksMania.Common
{
    [Serializable]
    public class GameConfiguration: INotifyPropertyChanged
    {
        /// <summary>
        /// Collections compare by reference, so changing the list in place neither marks the object
        /// dirty nor notifies; only assigning a different instance does.
        /// </summary>
        public IEnumerable<int> Mods
        { 
            get => _mods;
            set => SetField(ref _mods, value); 
        }
        public string Map 
        { 
            get => _map;
            set => SetField(ref _map, value); 
        }
        public IEnumerable<string> LockedInventoryEntityIds
        { 
            get => _lockedInventoryEntityIds;
            set => SetField(ref _lockedInventoryEntityIds, value); 
        }
        public bool EnableIgnitionForces
        { 
            get => _enableIgnitionForces;
            set => SetField(ref _enableIgnitionForces, value); 
        }
        public bool EnableExplosionPhysicsForces
        { 
            get => _enableExplosionPhysicsForces;
            set => SetField(ref _enableExplosionPhysicsForces, value);
        }
        public bool EnableAutoDespawnUsedFireworks
        { 
            get => _enableAutoDespawnUsedFireworks;
            set => SetField(ref _enableAutoDespawnUsedFireworks, value);
        }
        public bool EnableDestructions
        { 
            get => _enableDestruction;
            set => SetField(ref _enableDestruction, value);
        }
        public int MaxAllowedPlayerSpawnedFireworks 
        { 
            get => _maxAllowedPlayerSpawnedFireworks; 
            set => SetField(ref _maxAllowedPlayerSpawnedFireworks, value); 
        }
        public int MaxAllowedPlayerSpawnedProps 
        { 
            get => _maxAllowedPlayerSpawnedProps; 
            set => SetField(ref _maxAllowedPlayerSpawnedProps, value); 
        }
        public float MinTimeBetweenPlayerSpawnInSeconds
        { 
            get => _minTimeBetweenPlayerSpawnInSeconds; 
            set => SetField(ref _minTimeBetweenPlayerSpawnInSeconds, value); 
        }
        
        /// <summary>
        /// Deserialization assigns through the public setters, so a loaded configuration whose
        /// values differ from the field defaults starts out dirty.
        /// </summary>
        [JsonIgnore]
        public bool IsDirty { get; private set; }

        public GameConfiguration()
        {
        }

        /// <summary>
        /// Raises no event; any later differing assignment sets the flag again.
        /// </summary>
        public void ResetIsDirty() => IsDirty = false;
        
        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// CallerMemberName supplies the calling property's name: setting Map to "Flat" on a new
        /// instance does nothing, while any other string marks the object dirty and raises
        /// PropertyChanged with "Map". The field is assigned before the event so handlers read the
        /// new value.
        /// </summary>
        void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = "") 
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                IsDirty = true;
                OnPropertyChanged(propertyName);
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// These defaults are written directly to the fields, bypassing SetField, so a new instance
        /// starts clean.
        /// </summary>
        private int _maxAllowedPlayerSpawnedFireworks = 10;
        private int _maxAllowedPlayerSpawnedProps = 20;
        private IEnumerable<string> _lockedInventoryEntityIds = new List<string>();
        private bool _enableIgnitionForces = true;
        private bool _enableExplosionPhysicsForces = true;
        private bool _enableAutoDespawnUsedFireworks = true;
        private bool _enableDestruction = true;
        private float _minTimeBetweenPlayerSpawnInSeconds = 0.2f;
        private string _map = "Flat";
        private IEnumerable<int> _mods = new List<int>();
    }
}
