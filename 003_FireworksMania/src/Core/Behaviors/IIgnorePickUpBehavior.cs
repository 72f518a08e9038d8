/*
 * Exposes one flag telling whether this object should be ignored.
 */
namespace FireworksMania.Core.Behaviors
{
    public interface IIgnorePickUpBehavior
    {
        bool ShouldBeIgnored { get; }
    }
}
