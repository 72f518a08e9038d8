using System.Threading;
using Cysharp.Threading.Tasks;
using FireworksMania.Core.Behaviors.Fireworks;
using FireworksMania.Core.Behaviors.Fireworks.Parts;
using FireworksMania.Core.Utilities;
using UnityEngine;

namespace FireworksMania.TestMod
{
    /// <summary>
    /// A firework as a mod brings it (the game holds only the abstract BaseFireworkBehavior): when its fuse has burnt down
    /// it is thrust upwards, then explodes.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public class RocketBehavior : BaseFireworkBehavior
    {
        [SerializeField] private Thruster _thruster;
        [SerializeField] private ExplosionBehavior _explosion;

        private Rigidbody _rigidbody;

        protected override void Awake()
        {
            base.Awake();
            Preconditions.CheckNotNull(_thruster, this);
            Preconditions.CheckNotNull(_explosion, this);

            _rigidbody = GetComponent<Rigidbody>();
            _thruster.Setup(_rigidbody);
        }

        protected override async UniTask LaunchInternalAsync(CancellationToken token)
        {
            _rigidbody.isKinematic = false;
            _thruster.TurnOn();
            await UniTask.WaitWhile(() => _thruster.IsThrusting, cancellationToken: token);

            _rigidbody.isKinematic = true;
            _explosion.Explode();
            await UniTask.WaitWhile(() => _explosion.IsExploding, cancellationToken: token);
        }
    }
}
