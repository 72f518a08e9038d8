/*
 * Plays jump, landing and footstep sounds for a player by broadcasting sound events at its
 * position. Running, jumping and crouching live in owner-writable network variables exposed as
 * properties, so each peer reads the same state. On each peer, Update turns jump-flag changes into
 * jump or land sounds, and FixedUpdate emits a step when the object has moved and enough time has
 * passed for the current gait. The step sound is chosen by casting a ray down and matching the hit
 * collider's physics material name.
 */
using System.Collections.Generic;
using System.Linq;
using FireworksMania.Core.Definitions;
using FireworksMania.Core.Messaging;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Common
{
    public class PlayerFootstepController : NetworkBehaviour
    {
        [Header("Sounds")]
        [SerializeField] private SurfaceFootstepSound[] _footstepSounds;
        [SerializeField] private GameSoundDefinition _fallbackStepSound;
        [SerializeField] private GameSoundDefinition _jumpSound;
        [SerializeField] private GameSoundDefinition _landSound;

        /// <summary>
        /// Seconds between steps for each gait; running wins over crouching when both flags are
        /// set.
        /// </summary>
        private float _timeBetwenStepsCrouch = .7f;
        private float _timeBetwenStepsWalk = .4f;
        private float _timeBetwenStepsRun = .25f;

        private Vector3 _prevPosition;
        private float _timeSinceLastStep;
        /// <summary>
        /// Minimum movement per physics tick that counts as walking; smaller drift never starts a
        /// step.
        /// </summary>
        private float _minMoveDistanceForStep = .005f;
        private float _maxCastDistance = 3f;
        private string _groundLayer = "Default";

        private bool _prevIsJumping;
        
        /// <summary>
        /// Reused buffer for RaycastNonAlloc; at most five hits are read, and the results are not
        /// sorted by distance.
        /// </summary>
        private readonly RaycastHit[] _raycastHitBuffer = new RaycastHit[5];

        private NetworkVariable<bool> _isRunning = new(writePerm: NetworkVariableWritePermission.Owner);
        private NetworkVariable<bool> _isJumping = new(writePerm: NetworkVariableWritePermission.Owner);
        private NetworkVariable<bool> _isCrouching = new(writePerm: NetworkVariableWritePermission.Owner);

        /// <summary>
        /// Keyed by material name and built in Start; ToDictionary throws if two entries share a
        /// material name.
        /// </summary>
        private Dictionary<string, GameSoundDefinition> _materialToGameSoundDictionary;

        private void Start()
        {
            _prevPosition = transform.position;

            _materialToGameSoundDictionary = _footstepSounds.ToDictionary(
                x => x.Material.name, 
                x => x.SoundDefinition);
        }

        private void Update()
        {
            UpdateJumpLand();
        }

        private void FixedUpdate()
        {
            UpdateFootsteps();
        }

        private void UpdateJumpLand()
        {
            // Acts only when IsJumping changes; the stored value is updated at the end, so each
            // edge plays one sound.
            if (IsJumping == _prevIsJumping)
            {
                return;
            }

            if (IsJumping && !_prevIsJumping)
            {
                // The rising edge plays the jump sound and the falling edge plays the land sound,
                // both at the current position without following the player.
                Messenger.Broadcast(
                    new MessengerEventPlaySoundAtVector3(
                        _jumpSound.name, 
                        transform.position, 
                        followTargetTransform: false));
            }
            else if(!IsJumping && _prevIsJumping)
            {
                Messenger.Broadcast(
                    new MessengerEventPlaySoundAtVector3(
                        _landSound.name,
                        transform.position,
                        followTargetTransform: false));
            }

            _prevIsJumping = IsJumping;
        }

        private void UpdateFootsteps()
        {
            // Inside FixedUpdate, Time.deltaTime is the fixed timestep. The timer also keeps
            // running during jumps, so the first step after landing can fire on the first tick
            // that moves.
            _timeSinceLastStep += Time.deltaTime;

            if (IsJumping)
            {
                return;
            }

            // Example: walking with a 0.4 s gap and a 0.02 s fixed step, a step fires at most
            // every 20 ticks, and only on a tick where the object moved more than 0.005 units
            // since the previous tick.
            if ((transform.position - _prevPosition).magnitude > _minMoveDistanceForStep &&
                _timeSinceLastStep >= GetCurrentTimeBetwenSteps())
            {
                _timeSinceLastStep = 0;

                var soundDefinition = FindSurfaceGameSoundDefinition();
                if (soundDefinition != null)
                {
                    Messenger.Broadcast(
                        new MessengerEventPlaySoundAtVector3(
                            soundDefinition.name,
                            transform.position,
                            followTargetTransform: false));
                }
            }

            // Movement is measured tick to tick, not since the last step; during a jump the early
            // return leaves this unchanged.
            _prevPosition = transform.position;
        }

        private float GetCurrentTimeBetwenSteps()
        {
            if (IsRunning)
            {
                return _timeBetwenStepsRun;
            }

            if (IsCrouching)
            {
                return _timeBetwenStepsCrouch;
            }

            return _timeBetwenStepsWalk;
        }

        private GameSoundDefinition FindSurfaceGameSoundDefinition()
        {
            Debug.DrawRay(transform.position + Vector3.up, Vector3.down, Color.red);

            // The ray starts one unit above the position and reaches three units down, so ground
            // up to two units below can be hit. Only the "Default" layer counts, and triggers are
            // ignored.
            var raycastHitsAmount = Physics.RaycastNonAlloc(
                new Ray(transform.position + Vector3.up, Vector3.down),
                _raycastHitBuffer, 
                _maxCastDistance, 
                LayerMask.GetMask(_groundLayer), 
                QueryTriggerInteraction.Ignore);

            // Returns the first hit whose physics material name is mapped. Hits without a material
            // or with an unmapped one are passed over, and the fallback is returned when none
            // matches or nothing is hit.
            for (int i = 0; i < raycastHitsAmount; i++)
            {
                var raycastHit = _raycastHitBuffer[i];

                if (raycastHit.collider?.sharedMaterial != null && 
                    _materialToGameSoundDictionary
                        .TryGetValue(raycastHit.collider.sharedMaterial.name, out var soundDefinition))
                {
                    return soundDefinition;
                }
            }

            return _fallbackStepSound;
        }

        /// <summary>
        /// The setters write owner-permission network variables, so only the owning peer may assign
        /// them.
        /// </summary>
        public bool IsRunning { get => _isRunning.Value; set => _isRunning.Value = value; }
        public bool IsJumping { get => _isJumping.Value; set => _isJumping.Value = value; }
        public bool IsCrouching { get => _isCrouching.Value; set => _isCrouching.Value = value; }
    }
}
