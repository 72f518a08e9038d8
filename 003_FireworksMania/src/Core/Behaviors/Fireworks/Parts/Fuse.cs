/*
 * Ignite adds force to a running total kept on each peer. Once the total reaches the threshold,
 * the server sets the ignited network variable and starts a coroutine that marks the fuse used
 * after the fuse time, while a client asks the server by RPC instead. The two value-change
 * handlers run wherever the variables change and drive the effect, the burning sound and the
 * public events. The events therefore follow network state rather than the local Ignite call.
 */
using System;
using System.Collections;
using FireworksMania.Core.Attributes;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Netcode;
using FireworksMania.Core.Utilities;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Core.Behaviors.Fireworks.Parts
{
    /// <summary>
    /// Collects ignition force until its threshold is reached, then the server lights it: it burns
    /// for the fuse time and is used up. Both states are network variables, so OnFuseIgnited and
    /// OnFuseCompleted are raised on every peer.
    /// </summary>
    public class Fuse : NetworkBehaviour, IFuse, IHaveFuseConnectionPoint
    {
        [SerializeField] private Transform _ignitePositionTransform;
        [SerializeField] private FuseConnectionPoint _connectionPoint;
        /// <summary>
        /// Total force needed before the fuse lights; e.g. with 100, two calls of 60 light it on
        /// the second call, since the total then reaches 120.
        /// </summary>
        [SerializeField] private float _ignitionThreshold = 100f;
        [SerializeField] private float _fuseTime = 3f;
        [SerializeField] private ParticleSystem _fuseEffect;
        [SerializeField, GameSound] private string _fuseBurningSound;

        private readonly NetworkVariable<bool> _isIgnited = new NetworkVariable<bool>(writePerm: NetworkVariableWritePermission.Server);
        private readonly NetworkVariable<bool> _isUsed = new NetworkVariable<bool>(writePerm: NetworkVariableWritePermission.Server);
        /// <summary>
        /// Kept only on this peer and never reset, so partial force adds up over calls and is not
        /// shared with other peers.
        /// </summary>
        private float _appliedIgnitionForce;

        public event Action<IFuse> OnFuseIgnited;
        public event Action<IFuse> OnFuseCompleted;

        public bool Enabled => enabled;
        public Transform IgnitePositionTransform => _ignitePositionTransform;
        public bool IsIgnited => _isIgnited.Value;
        public bool IsUsed => _isUsed.Value;
        public IFuseConnectionPoint ConnectionPoint => _connectionPoint;

        /// <summary>
        /// The spawned object holding the fuse, and the fuse's place among that object's fuses.
        /// </summary>
        public FuseNetworkIdentifier FuseNetworkIdentifier =>
            new FuseNetworkIdentifier(NetworkObject.NetworkObjectId, Array.IndexOf(NetworkObject.GetComponentsInChildren<IFuse>(true), this));

        protected virtual void Awake()
        {
            _isIgnited.OnValueChanged += OnIsIgnitedChanged;
            _isUsed.OnValueChanged += OnIsUsedChanged;
        }

        public void Ignite(float ignitionForce)
        {
            // A burning or burnt fuse ignores further force, and a disabled component never
            // lights.
            if (!Enabled || IsIgnited || IsUsed)
            {
                return;
            }

            _appliedIgnitionForce += ignitionForce;
            if (_appliedIgnitionForce < _ignitionThreshold)
            {
                return;
            }

            // Only the server may write the variables; a client that passes the threshold again
            // before the ignited value reaches it may send several requests, which the server's
            // guard drops.
            if (IsServer)
            {
                IgniteServerOnly();
            }
            else
            {
                RequestIgniteServerRpc();
            }
        }

        public void IgniteInstant()
        {
            // Adds the whole threshold, so the total reaches it in one call from any non-negative
            // starting total.
            Ignite(_ignitionThreshold);
        }

        /// <summary>
        /// Any client may ask, not only the object's owner.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void RequestIgniteServerRpc()
        {
            IgniteServerOnly();
        }

        private void IgniteServerOnly()
        {
            // Repeated requests, and a second ignition after the fuse has burnt, stop here.
            if (!IsServer || _isIgnited.Value || _isUsed.Value)
            {
                return;
            }

            _isIgnited.Value = true;
            StartCoroutine(BurnCoroutine());
        }

        private IEnumerator BurnCoroutine()
        {
            yield return new WaitForSeconds(_fuseTime);
            // Used is set before ignited is cleared, so on the server there is no moment where
            // both are false and Ignite could light the fuse again.
            _isUsed.Value = true;
            _isIgnited.Value = false;
        }

        private void OnIsIgnitedChanged(bool previousValue, bool newValue)
        {
            // Only the change to true is an ignition; clearing the value at the end of burning
            // does nothing here.
            if (!newValue)
            {
                return;
            }

            if (_fuseEffect.OrNull() != null)
            {
                _fuseEffect.Play();
            }

            Messenger.Broadcast(new MessengerEventPlaySound(_fuseBurningSound, transform, true, true));
            OnFuseIgnited?.Invoke(this);
        }

        private void OnIsUsedChanged(bool previousValue, bool newValue)
        {
            // Only the change to true means the fuse has burnt down.
            if (!newValue)
            {
                return;
            }

            if (_fuseEffect.OrNull() != null)
            {
                _fuseEffect.Stop();
            }

            Messenger.Broadcast(new MessengerEventStopSound(_fuseBurningSound, transform));
            OnFuseCompleted?.Invoke(this);
        }
    }
}
