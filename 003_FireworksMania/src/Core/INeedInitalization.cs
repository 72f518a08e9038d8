using System.Collections;

namespace FireworksMania.Core
{
    /// <summary>
    /// A scene component that needs set-up after its map has loaded; the loader runs each
    /// Initialize to the end before the map is shown.
    /// </summary>
    public interface INeedInitalization
    {
        IEnumerator Initialize();
    }
}
