using UnityEngine;

namespace FireworksMania.Core.Behaviors.Fireworks.Parts
{
    /// <summary>
    /// Something that lights once enough ignition force has been applied to it, e.g. by a torch,
    /// a fire or an explosion.
    /// </summary>
    public interface IIgnitable
    {
        bool Enabled { get; }
        Transform IgnitePositionTransform { get; }
        bool IsIgnited { get; }
        void Ignite(float ignitionForce);
        void IgniteInstant();
    }
}
