using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Definitions.EntityDefinitions;
using FireworksMania.Core.Utilities;
using Unity.Netcode;
using UnityEngine;

namespace FireworksMania.Core.Behaviors.Fireworks
{
    /// <summary>
    /// A firework lit through its fuse. When the fuse has burnt down the server launches it;
    /// afterwards it is removed if fireworks auto-despawn. OnDestroyed is raised when it is gone.
    /// </summary>
    public abstract class BaseFireworkBehavior : NetworkBehaviour, IIgnitable, IHaveFuseConnectionPoint, IErasable, IHaveEntityDiameterDefinition
    {
        [SerializeField] protected Fuse _fuse;
        [SerializeField] private EntityDiameterDefinition _diameterDefinition;

        private CancellationTokenSource _launchCancellationTokenSource;

        public event Action<BaseFireworkBehavior> OnDestroyed;

        public bool Enabled => enabled && _fuse.Enabled;
        public Transform IgnitePositionTransform => _fuse.IgnitePositionTransform;
        public bool IsIgnited => _fuse.IsIgnited || _fuse.IsUsed;
        public IFuseConnectionPoint ConnectionPoint => _fuse.ConnectionPoint;
        public EntityDiameterDefinition DiameterDefinition => _diameterDefinition;

        protected virtual void Awake()
        {
            Preconditions.CheckNotNull(_fuse, this);
            _launchCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(this.GetCancellationTokenOnDestroy());
            _fuse.OnFuseCompleted += OnFuseCompleted;
        }

        public void Ignite(float ignitionForce)
        {
            _fuse.Ignite(ignitionForce);
        }

        public void IgniteInstant()
        {
            _fuse.IgniteInstant();
        }

        /// <summary>
        /// Stops a launch under way; the eraser removes the firework right after.
        /// </summary>
        public void Erase()
        {
            _launchCancellationTokenSource.Cancel();
        }

        private void OnFuseCompleted(IFuse fuse)
        {
            if (IsServer)
            {
                LaunchAsync(_launchCancellationTokenSource.Token)
                    .SuppressCancellationThrow()
                    .Forget();
            }
        }

        private async UniTask LaunchAsync(CancellationToken token)
        {
            await LaunchInternalAsync(token);

            if (CoreSettings.AutoDespawnFireworks)
            {
                gameObject.DestroyOrDespawn();
            }
        }

        /// <summary>
        /// The firework's own show, run on the server; it ends when the show is over.
        /// </summary>
        protected abstract UniTask LaunchInternalAsync(CancellationToken token);

        public override void OnDestroy()
        {
            OnDestroyed?.Invoke(this);
            base.OnDestroy();
        }
    }
}
