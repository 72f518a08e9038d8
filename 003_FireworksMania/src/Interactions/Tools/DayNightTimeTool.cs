/*
 * Lets the owning host step a shared day/night speed index up or down with the modifier input, and
 * shows that index as the angle of a watch arm. A new index is written to DayNightTimeManager
 * together with the current Enviro time of day and month. The arm is re-tweened in Awake, whenever
 * the manager raises OnUpdated (subscribed once the tool is network-spawned), and right after a
 * local change. Every frame the Enviro clock is also written to the text as zero-padded hours and
 * minutes. Start disables the component when no EnviroManager instance exists, so Update stops
 * running.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using Enviro;
using FireworksMania.Common;
using FireworksMania.Core.Messaging;
using FireworksMania.Input;
using FireworksMania.ScriptableObjects;
using TMPro;
using UnityEngine;

namespace FireworksMania.Interactions.Tools
{
    public class DayNightTimeTool : BaseTool
    {
        [Header("Models")]
        [SerializeField] private Transform _watchArm;
        
        [Header("UI")]
        [SerializeField] private TMP_Text _text;
        
        [Header("Sounds")]
        [SerializeField, SoundGroup] private string _speedModifySound;

        [Header("Tooltips")] 
        [SerializeField] private TooltipMetadata _modifyDayNightTimeToolTip;
        
        private void Awake()
        {
            if (_watchArm == null)
            {
                Debug.LogError("Missing DayNightTool watch arm reference", this);
            }

            if (_text == null)
            {
                Debug.LogError("Missing TextMeshPro", this);
            }

            UpdateWatchArm();
        }

        private void Start()
        {
            if (EnviroManager.instance == null)
            {
                Debug.LogWarning("Enviro not found - disabling DayNightTime Tool", this);

                enabled = false;
            }
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            
            // Paired with the unsubscribe in OnDestroy, so every instance redraws its arm when the
            // shared state changes, including changes made by the host.
            DayNightTimeManager.Instance.OnUpdated += OnDayNightTimeManager_Updated;
        }

        public override void OnDestroy()
        {
            DayNightTimeManager.Instance.OnUpdated -= OnDayNightTimeManager_Updated;
            
            base.OnDestroy();
        }

        public override void Enable()
        {
            // The tooltip is shown only on the owning player's instance; other instances still run
            // the base enable.
            if (IsOwner)
            {
                _modifyDayNightTimeToolTip.Show();
            }

            base.Enable();
        }
        
        public override void Disable()
        {
            if (IsOwner)
            {
                _modifyDayNightTimeToolTip.Hide();
            }

            base.Disable();
        }

        private void OnDayNightTimeManager_Updated()
        {
            UpdateWatchArm();
        }

        private void Update()
        {
            // Only an instance that is both server and owner may change the speed; every other
            // instance only updates the text and follows OnUpdated for the arm.
            if (IsServer && IsOwner)
            {
                var modifierSpeedInput = InputManager.Instance.Modifier;

                // Only the sign of the modifier is used, so while the input stays non-zero the
                // index moves one step on each frame until it reaches a bound.
                if (modifierSpeedInput != 0)
                {
                    var updateTo = DayNightTimeManager.Instance.State.DayNightTimeSpeedIndex;

                    if (modifierSpeedInput > 0)
                    {
                        updateTo++;
                    }
                    else if (modifierSpeedInput < 0)
                    {
                        updateTo--;
                    }

                    // The range 0 to 7 matches the eight cases in UpdateWatchArm; e.g. index 7
                    // plus a positive input gives 8, which clamps back to 7, equals the current
                    // index, and so sets no state, plays no sound and starts no tween.
                    updateTo = Mathf.Clamp(updateTo, 0, 7);

                    if (DayNightTimeManager.Instance.State.DayNightTimeSpeedIndex != updateTo)
                    {
                        // The new state keeps Enviro's current time and month, so only the speed
                        // index changes meaning.
                        DayNightTimeManager.Instance.SetState(new DayNightTimeToolState()
                        {
                            TimeOfDay = EnviroManager.instance.Time.GetTimeOfDay(),
                            Month = EnviroManager.instance.Time.months,
                            DayNightTimeSpeedIndex = updateTo
                        });

                        UpdateWatchArm();
                        PlayModifySpeedSound();
                    }
                }
            }

            // E.g. hours 7 and minutes 5 give "07:05".
            _text.text = EnviroManager.instance.Time.hours.ToString("D2") + ":" +
                         EnviroManager.instance.Time.minutes.ToString("D2");
        }

        private void UpdateWatchArm()
        {
            // Each step is 30 degrees about local Z, tweened over 0.2 seconds, with angle = (index
            // - 4) * 30: index 0 gives -120, index 4 gives 0, index 7 gives 90. An index outside 0
            // to 7 leaves the arm where it is.
            switch (DayNightTimeManager.Instance.State.DayNightTimeSpeedIndex)
            {
                case 0: 
                {
                    _watchArm.DOLocalRotate(new Vector3(0, 0, -120), 0.2f);
                    break;
                }
                case 1: 
                {
                    _watchArm.DOLocalRotate(new Vector3(0, 0, -90), 0.2f);
                    break;
                }
                case 2: 
                {
                    _watchArm.DOLocalRotate(new Vector3(0, 0, -60), 0.2f);
                    break;
                }
                case 3: 
                {
                    _watchArm.DOLocalRotate(new Vector3(0, 0, -30), 0.2f);
                    break;
                }
                case 4: 
                {
                    _watchArm.DOLocalRotate(new Vector3(0, 0, 0), 0.2f);
                    break;
                }
                case 5: 
                {
                    _watchArm.DOLocalRotate(new Vector3(0, 0, 30), 0.2f);
                    break;
                }
                case 6: 
                {
                    _watchArm.DOLocalRotate(new Vector3(0, 0, 60), 0.2f);
                    break;
                }
                case 7: 
                {
                    _watchArm.DOLocalRotate(new Vector3(0, 0, 90), 0.2f);
                    break;
                }
            }
        }

        private void PlayModifySpeedSound()
        {
            // The sound is requested through a message broadcast at the tool's position rather
            // than played here.
            Messenger.Broadcast(new MessengerEventPlaySoundAtVector3(
                _speedModifySound,
                transform.position
            ));
        }
    }
}
