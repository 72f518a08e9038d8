/*
 * A fuse connection tool, seen from outside only through the game object it currently has.
 */
using UnityEngine;

namespace FireworksMania.Core.Tools
{
    public interface IFuseConnectionTool
    {
        GameObject CurrentGameObject { get; }
    }
}
