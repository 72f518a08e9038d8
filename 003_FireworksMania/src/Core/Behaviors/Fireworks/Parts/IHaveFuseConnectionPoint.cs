/*
 * Exposes the connection point through which fuse connections attach to this fuse.
 */
namespace FireworksMania.Core.Behaviors.Fireworks.Parts
{
    public interface IHaveFuseConnectionPoint
    {
        IFuseConnectionPoint ConnectionPoint { get; }
    }
}
