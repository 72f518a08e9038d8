using UnityEngine;

namespace FireworksMania.Core.Behaviors
{
    /// <summary>
    /// Something that shakes, e.g. a camera, when stress is induced near its position.
    /// </summary>
    public interface IShakeable
    {
        Vector3 Position { get; }
        void InduceStress(float stress);
    }
}
