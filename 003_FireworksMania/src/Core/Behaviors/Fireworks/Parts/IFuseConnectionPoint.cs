using UnityEngine;

namespace FireworksMania.Core.Behaviors.Fireworks.Parts
{
    /// <summary>
    /// The point where fuse connections attach to a fuse.
    /// </summary>
    public interface IFuseConnectionPoint
    {
        IFuse Fuse { get; }
        Transform Transform { get; }
        void SetAsActiveSource(bool isActiveSource);
    }
}
