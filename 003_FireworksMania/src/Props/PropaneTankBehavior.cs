/*
 * A networked propane tank that adds up ignition force from Ignite calls. Once that force uses up
 * its threshold, the server launches the tank on its thruster or lets it explode straight away,
 * then removes it. Clients forward ignition to the server through an RPC. The server alone writes
 * the ignited and model-visible flags, which sync to every peer. Awake caches the rigidbody and a
 * token tied to this object's destruction, which the launch sequence uses.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Utilities;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Props
{
    [RequireComponent(typeof(Rigidbody))]
    public class PropaneTankBehavior : NetworkBehaviour, IIgnitable
    {
        [Header("General")]
        [SerializeField] private Transform _igitionPosition;
        [SerializeField] private GameObject _model;
        [SerializeField] private Thruster _thruster;
        [SerializeField] private ExplosionBehavior _explosion;

        [Header("Propane Settings")]
        [SerializeField] private float _ignitionThreshold = 5000f;
        /// <summary>
        /// If the remaining threshold is at or below this value, LaunchAsync skips the thruster and
        /// explodes at once.
        /// </summary>
        private float _ignitionThresholdForExplosion = -500f;

        private Rigidbody _rigidbody;
        private NetworkVariable<bool> _isIgnited = new NetworkVariable<bool>(writePerm: NetworkVariableWritePermission.Server);
        /// <summary>
        /// Server-written visibility flag; every peer mirrors it onto _model.
        /// </summary>
        private NetworkVariable<bool> _isModelShown = new NetworkVariable<bool>(true, writePerm: NetworkVariableWritePermission.Server);
        
        private CancellationToken _cancellationToken;

        private void Awake()
        {
            if (_igitionPosition == null)
            {
                Debug.LogError($"Missing Ignition position", this);
            }
            
            if (_thruster == null)
            {
                Debug.LogError($"Missing Thruster - this is not gonna fly!", this);
            }
            
            if (_explosion == null)
            {
                Debug.LogError($"Missing IExplosion", this);
            }

            _rigidbody = GetComponent<Rigidbody>();
            if(_rigidbody == null)
            {
                Debug.LogError($"Missing Rigidbody", this);
            }

            _cancellationToken = this.GetCancellationTokenOnDestroy();
        }

        private void Start()
        {
            _thruster.Setup(_rigidbody);
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            
            // Reacts to later changes on each peer; the next line applies the value already
            // present at spawn.
            _isModelShown.OnValueChanged += (prevValue, newValue) =>
            {
                _model.SetActive(newValue);
            };
            _model.SetActive(_isModelShown.Value);
        }
        
        public Transform IgnitePositionTransform => _igitionPosition;
        public bool Enabled => enabled;
        public bool IsIgnited => _isIgnited.Value;

        public void IgniteInstant()
        {
            // Subtracts exactly the remaining threshold, leaving 0: enough to ignite (≤ 0), yet
            // above -500, so the tank flies before exploding.
            Ignite(_ignitionThreshold);
        }
        public void Ignite(float ignitionForce)
        {
            if (!_isIgnited.Value)
            {
                // Each peer keeps its own running total, and LaunchAsync reads the server's copy.
                // Example: with a threshold of 5000, hits of 3000 and 3000 leave -1000 after the
                // second hit, which ignites.
                _ignitionThreshold -= ignitionForce;
                
                if (_ignitionThreshold <= 0)
                {
                    if(IsServer)
                    {
                        RequestIgniteServerOnly();
                    }
                    else
                    {
                        RequestIgniteServerRpc();
                    }
                }
            }
        }

        /// <summary>
        /// RequireOwnership = false lets any client request ignition, not only the owner.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void RequestIgniteServerRpc()
        {
            RequestIgniteServerOnly();
        }
        
        private void RequestIgniteServerOnly()
        {
            if (!IsServer)
            {
                Debug.LogError($"Unable to call RequestIgniteServerOnly if not IsServer");
                return;
            }
            
            // Checked again here because several requests can reach the server before the flag is
            // set.
            if (!_isIgnited.Value)
            {
                _isIgnited.Value = true;
                // Runs without awaiting; cancellation caused by destroying the object is swallowed
                // instead of thrown.
                LaunchAsync(_cancellationToken)
                    .SuppressCancellationThrow()
                    .Forget();
            }
        }

        private async UniTask LaunchAsync(CancellationToken token)
        {
            if (!IsServer)
            {
                return;
            }
            
            token.ThrowIfCancellationRequested();

            // Hands the tank to physics so that thrust and gravity move it.
            _rigidbody.isKinematic = false;
            _rigidbody.useGravity = true;

            // Example: a single 6000 hit on 5000 leaves -1000, below -500, so there is no thrust
            // and the tank blows up where it is.
            if (_ignitionThreshold > _ignitionThresholdForExplosion)
            {
                _thruster.TurnOn();
                await UniTask.WaitWhile(() => _thruster.IsThrusting, cancellationToken: token);   
            }
            
            // Freezes the body in place for the explosion.
            _rigidbody.isKinematic = true;
            
            // Hides the model on all peers through the network variable.
            _isModelShown.Value = false;

            _explosion.Explode();
            
            await UniTask.WaitWhile(() => _explosion.IsExploding, cancellationToken: token); // cancelled if this destroyed!

            // Reached only once the explosion reports it has finished.
            gameObject.DestroyOrDespawn();
        }
    }
}
