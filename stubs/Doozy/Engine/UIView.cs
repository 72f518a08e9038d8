// Stand-in for Doozy UI v3's components (Doozy.Engine.UI.UIView, Doozy.Engine.Progress.Progressor): hold their visibility and progress; there is no drawing.
using UnityEngine;

namespace Doozy.Engine.UI
{
    public class UIView : MonoBehaviour
    {
        public bool IsVisible { get; private set; } = true;

        public void Show(bool instantAction = false)
        {
            IsVisible = true;
        }

        public void Hide(bool instantAction = false)
        {
            IsVisible = false;
        }
    }
}

namespace Doozy.Engine.Progress
{
    public class Progressor : MonoBehaviour
    {
        public float Progress { get; private set; }

        public void SetProgress(float progress)
        {
            Progress = progress;
        }
    }
}
