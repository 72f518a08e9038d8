using UnityEngine;

namespace FireworksMania.Core.Interactions
{
    /// <summary>
    /// An object that shows its name when looked at.
    /// </summary>
    public interface IAmGameObject
    {
        string Name { get; }
        GameObject GameObject { get; }
    }
}
