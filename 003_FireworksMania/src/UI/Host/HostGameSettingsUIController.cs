/*
 * Holds the host's game settings as bindable properties that raise PropertyChanged only when a
 * value actually changes, so listeners can react to each edit. The mod selection is not stored
 * here: ModIds and Refresh pass straight through to the serialized mod selection controller.
 */
using System.Collections.Generic;
using System.ComponentModel;
using FireworksMania.Core.Utilities;
using UnityEngine;

namespace FireworksMania.UI.Host
{
    /// <summary>
    ///     Controls the UI for the game settings of the host.
    /// </summary>
    public class HostGameSettingsUIController : MonoBehaviour, INotifyPropertyChanged
    {
        [SerializeField] private ModSelectionUIController _modSelectionUiController;

        /// <summary>
        /// Starts at -1, so the first assignment of any other value, 0 included, raises
        /// PropertyChanged.
        /// </summary>
        private int _maxAllowedSpawnProps = -1;
        private int _maxAllowedSpawnFireworks = -1;
        /// <summary>
        /// These flags start false, so a first assignment of false raises no event.
        /// </summary>
        private bool _enableExplosionForces;
        private bool _enableIgnitionForces;
        private bool _enableAutoDespawnUsedFireworks;
        private bool _enableDestruction;

        public int MaxAllowedSpawnProps
        {
            get => _maxAllowedSpawnProps;
            set => SetField(ref _maxAllowedSpawnProps, value);
        }

        public int MaxAllowedSpawnFireworks
        {
            get => _maxAllowedSpawnFireworks;
            set => SetField(ref _maxAllowedSpawnFireworks, value);
        }

        public bool EnableExplosionForces
        {
            get => _enableExplosionForces;
            set => SetField(ref _enableExplosionForces, value);
        }

        public bool EnableIgnitionForces
        {
            get => _enableIgnitionForces;
            set => SetField(ref _enableIgnitionForces, value);
        }

        public bool EnableAutoDespawnUsedFireworks
        {
            get => _enableAutoDespawnUsedFireworks;
            set => SetField(ref _enableAutoDespawnUsedFireworks, value);
        }

        public bool EnableDestruction
        {
            get => _enableDestruction;
            set => SetField(ref _enableDestruction, value);
        }

        /// <summary>
        /// Reads and writes go to the mod selection controller and bypass SetField, so changing
        /// ModIds raises no PropertyChanged here.
        /// </summary>
        public IEnumerable<int> ModIds
        {
            get => _modSelectionUiController.SelectedModIds;
            set => _modSelectionUiController.SelectedModIds = value;
        }

        public void Refresh()
        {
            _modSelectionUiController.Refresh();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Awake()
        {
            _modSelectionUiController.CheckNotNull(this);
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, for example
        /// "EnableDestruction" from that setter; a value equal under the default comparer leaves
        /// the field untouched and raises nothing.
        /// </summary>
        private void SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
