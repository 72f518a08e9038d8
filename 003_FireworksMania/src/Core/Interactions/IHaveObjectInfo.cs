/*
 * Declares a single read-only Name string that an object exposes.
 */
namespace FireworksMania.Core.Interactions
{
    public interface IHaveObjectInfo
    {
        string Name { get; }
    }
}
