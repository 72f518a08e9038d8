using UnityEngine;

namespace FireworksMania.Core.Common
{
    /// <summary>
    /// Shows a component's own canvas as part of the game's UI.
    /// </summary>
    public interface ICustomUIManager
    {
        void RegisterCanvas(Canvas canvas, Transform originalParent);
        void UnregisterCanvas(Canvas canvas);
        void ShowCanvas(Canvas canvas);
        void HideCanvas(Canvas canvas);
    }
}
