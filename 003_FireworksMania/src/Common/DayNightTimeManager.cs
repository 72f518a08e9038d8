/*
 * Keeps the Enviro sky's time of day, month and day-night speed matched between host and clients.
 * The server holds the state in a NetworkVariable, and each change runs UpdateEnviroSky, which
 * writes it into EnviroManager and raises OnUpdated. At spawn the server seeds the state from its
 * own sky. It then republishes its sky's current time every 30 seconds, so the clients' drifting
 * sky clocks are pulled back. SetState and the SetTimeOfDay console command replace the state, and
 * the static Instance gives other code access.
 */
using Enviro;
using Unity.Netcode;

namespace FireworksMania.Common
{
    [System.Serializable]
    public struct DayNightTimeToolState : INetworkSerializable, System.IEquatable<DayNightTimeToolState>
    {
        /// <summary>
        /// Hours of the day. For example, 18.25 means 18:15.
        /// </summary>
        public float TimeOfDay;
        public int Month;
        /// <summary>
        /// This is an index into GetCycleLengthInMinutes, where 0 stops the clock.
        /// </summary>
        public int DayNightTimeSpeedIndex;

        /// <summary>
        /// The reader and writer branches must handle the fields in the same order, or the values
        /// land in the wrong fields.
        /// </summary>
        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            if (serializer.IsReader)
            {
                var reader = serializer.GetFastBufferReader();
                reader.ReadValueSafe(out TimeOfDay); //current time in hours
                reader.ReadValueSafe(out Month);
                reader.ReadValueSafe(out DayNightTimeSpeedIndex);
            }
            else
            {
                var writer = serializer.GetFastBufferWriter();
                writer.WriteValueSafe(TimeOfDay); //current time in hours
                writer.WriteValueSafe(Month);
                writer.WriteValueSafe(DayNightTimeSpeedIndex);
            }
        }

        public bool Equals(DayNightTimeToolState other)
        {
            // All three fields must match exactly, including an exact float comparison of
            // TimeOfDay.
            return TimeOfDay == other.TimeOfDay &&
                   Month == other.Month &&
                   DayNightTimeSpeedIndex == other.DayNightTimeSpeedIndex;
        }
    }

    public class DayNightTimeManager : NetworkBehaviour
    {
        /// <summary>
        /// This is the ForceSync repeat interval in seconds. GetCycleLengthInMinutes also returns
        /// it for index 2, so changing it changes that cycle length as well.
        /// </summary>
        private const float _forceSyncDeltaTimeInSec = 30.0f; // Syncing the never in sync skybox time with the server every 30sec

        private NetworkVariable<DayNightTimeToolState> _dayNightTimeToolState = new NetworkVariable<DayNightTimeToolState>();
        private static DayNightTimeManager _instance;

        public event System.Action OnUpdated;

        void Awake()
        {
            // Recreate the instance when a new session is started
            if (_instance != null && _instance != this)
            {
                // Awake returns before assigning itself, so _instance keeps pointing at the
                // destroyed manager until OnNetworkSpawn assigns this one.
                Destroy(_instance.gameObject);
                return;
            }

            _instance = this;
        }

        public override void OnNetworkSpawn()
        {
            // Recreate the instance when a new session is started
            if (_instance != null && _instance != this)
            {
                Destroy(_instance.gameObject);
                _instance = null;
            }

            _instance = this;
            base.OnNetworkSpawn();

            // The handler is subscribed before the server's first write, so that initial state
            // also reaches Enviro through UpdateEnviroSky.
            _dayNightTimeToolState.OnValueChanged += (DayNightTimeToolState prevValue, DayNightTimeToolState newValue) => { UpdateEnviroSky(); };

            if (IsServer)
            {
                _dayNightTimeToolState.Value = new DayNightTimeToolState()
                {
                    TimeOfDay = EnviroManager.instance.Time.GetTimeOfDay(),
                    Month = EnviroManager.instance.Time.months,
                    DayNightTimeSpeedIndex = 1, // 2h cycle length
                };

                // The first ForceSync runs 30 seconds after spawn and then repeats every 30
                // seconds, only on the server.
                InvokeRepeating(nameof(ForceSync), _forceSyncDeltaTimeInSec, _forceSyncDeltaTimeInSec);
            }
            else
            {
                // A spawned client already holds the server's state, so it applies that state to
                // the sky once directly.
                UpdateEnviroSky();
            }
        }

        void ForceSync()
        {
            // Time and month are taken from the server's own sky, but the speed index is carried
            // over so a periodic sync never changes the speed.
            SetState(new DayNightTimeToolState()
            {
                TimeOfDay = EnviroManager.instance.Time.GetTimeOfDay(),
                Month = EnviroManager.instance.Time.months,
                DayNightTimeSpeedIndex = _dayNightTimeToolState.Value.DayNightTimeSpeedIndex,
            });
        }

        public void SetState(DayNightTimeToolState state)
        {
            _dayNightTimeToolState.Value = state;
        }

        private void UpdateEnviroSky()
        {
            EnviroManager.instance.Time.SetTimeOfDay(_dayNightTimeToolState.Value.TimeOfDay);
            EnviroManager.instance.Time.months = _dayNightTimeToolState.Value.Month;

            float cycleLengthInMinutes = GetCycleLengthInMinutes(_dayNightTimeToolState.Value.DayNightTimeSpeedIndex);
            // Only index 0 yields 0. In that case the previous cycleLengthInMinutes is left
            // untouched and the clock simply stops at TimeOfDay.
            if (cycleLengthInMinutes == 0)
            {
                // Lock simulation
                EnviroManager.instance.Time.Settings.simulate = false;
            }
            else
            {
                EnviroManager.instance.Time.Settings.cycleLengthInMinutes = cycleLengthInMinutes;
                EnviroManager.instance.Time.Settings.simulate = true;
            }

            OnUpdated?.Invoke();
        }

        float GetCycleLengthInMinutes(int index)
        {
            switch (index)
            {
                // Index 2 returns 30 through the shared constant, and any index outside 0 to 7
                // falls back to 120, the same as index 1.
                case 0: return 0; // Locked
                case 1: return 120;
                case 2: return _forceSyncDeltaTimeInSec;
                case 3: return 15.0f;
                case 4: return 5.0f;
                case 5: return 1.0f;
                case 6: return 0.5f;
                case 7: return 0.2f;
                default: return 120;
            }
        }

        [QFSW.QC.CommandDescription("Set the time of day in hours. (12.5 = 12:30). dayNightTimeSpeedIndex sets how fast time pass by, values from 0 to 7 where 0 means time is not simulated.")]
        [QFSW.QC.Command]
        void SetTimeOfDay(float timeOfDay, int dayNightTimeSpeedIndex = 1)
        {
            // A non-host only gets a warning, and the state is left unchanged.
            if (!NetworkManager.Singleton.IsServer)
            {
                UnityEngine.Debug.LogWarning("Only available for Host");
                return;
            }

            _dayNightTimeToolState.Value = new DayNightTimeToolState()
            {
                TimeOfDay = timeOfDay,
                Month = EnviroManager.instance.Time.months,
                DayNightTimeSpeedIndex = dayNightTimeSpeedIndex,
            };
        }

        public DayNightTimeToolState State => _dayNightTimeToolState.Value;
        public static DayNightTimeManager Instance => _instance;
    }
}
