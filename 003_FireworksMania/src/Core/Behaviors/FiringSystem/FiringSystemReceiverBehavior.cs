/*
 * The receiver's module and cue live in a server-written network variable. The server sets it
 * directly, a client sends it through a ServerRpc, and every peer raises
 * OnFiringSystemReceiverDataUpdated when the value changes. From Awake until OnDestroy each
 * instance listens on the Messenger for controller signals. When its data is set and both module
 * and cue match, it instantly ignites its electric fuse, which then uses the fuse's own routing to
 * the server.
 */
using System;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Messaging;
using FireworksMania.Core.Utilities;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Core.Behaviors.FiringSystem
{
    /// <summary>
    /// A receiver set to a module and cue (kept by the server for every peer). When the firing
    /// system sends its module and cue, it lights its electric fuse.
    /// </summary>
    public class FiringSystemReceiverBehavior : NetworkBehaviour, IFiringSystemReceiver, IHaveFuseConnectionPoint
    {
        [SerializeField] private FiringSystemElectricFuse _electricFuse;

        private readonly NetworkVariable<FiringSystemReceiverData> _firingSystemReceiverData =
            new NetworkVariable<FiringSystemReceiverData>(writePerm: NetworkVariableWritePermission.Server);

        public event Action OnFiringSystemReceiverDataUpdated;

        public IFuseConnectionPoint ConnectionPoint => _electricFuse.ConnectionPoint;

        public FiringSystemReceiverData FiringSystemReceiverData
        {
            get => _firingSystemReceiverData.Value;
            set
            {
                // On a client the getter keeps returning the old value until the server's write
                // replicates back.
                if (IsServer)
                {
                    _firingSystemReceiverData.Value = value;
                }
                else
                {
                    SetFiringSystemReceiverDataServerRpc(value);
                }
            }
        }

        private void Awake()
        {
            // The fuse is required: ConnectionPoint and signal handling use it without further
            // checks.
            Preconditions.CheckNotNull(_electricFuse, this);
            _firingSystemReceiverData.OnValueChanged += (previousValue, newValue) => OnFiringSystemReceiverDataUpdated?.Invoke();
            Messenger.AddListener<MessengerEventFiringSystemControllerSendSignal>(OnFiringSystemSignal);
        }

        public Vector3 GetFiringSystemReceiverWorldPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Any client may set the data, not only the owner.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void SetFiringSystemReceiverDataServerRpc(FiringSystemReceiverData data)
        {
            _firingSystemReceiverData.Value = data;
        }

        private void OnFiringSystemSignal(MessengerEventFiringSystemControllerSendSignal signal)
        {
            var data = FiringSystemReceiverData;
            // Unset data matches no signal, and module and cue must both match.
            if (data.HasValue && data.ModuleIndex == signal.ModuleIndex && data.CueIndex == signal.CueIndex)
            {
                _electricFuse.IgniteInstant();
            }
        }

        public override void OnDestroy()
        {
            // Pairs with the listener added in Awake, so the static Messenger does not keep
            // calling a destroyed receiver.
            Messenger.RemoveListener<MessengerEventFiringSystemControllerSendSignal>(OnFiringSystemSignal);
            base.OnDestroy();
        }
    }
}
