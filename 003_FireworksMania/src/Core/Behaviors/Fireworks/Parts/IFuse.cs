using System;
using FireworksMania.Core.Netcode;

namespace FireworksMania.Core.Behaviors.Fireworks.Parts
{
    /// <summary>
    /// A fuse: IsIgnited while it burns, IsUsed once it has burnt down. OnFuseIgnited is raised
    /// on every peer when it lights, so fuse connections can pass the flame on.
    /// </summary>
    public interface IFuse : IIgnitable
    {
        bool IsUsed { get; }
        FuseNetworkIdentifier FuseNetworkIdentifier { get; }
        event Action<IFuse> OnFuseIgnited;
    }
}
