using FireworksMania.Core.Behaviors.Fireworks.Parts;

namespace FireworksMania.Core.Behaviors.FiringSystem
{
    /// <summary>
    /// The electric igniter of a firing system receiver. It is wired to fireworks with the
    /// electric connection type, never to another electric fuse.
    /// </summary>
    public class FiringSystemElectricFuse : Fuse
    {
    }
}
