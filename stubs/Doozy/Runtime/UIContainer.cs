// Stand-in for Doozy UI Manager's containers (Doozy.Runtime.UIManager.Containers.UIContainer, UIView): hold whether they are shown; show and hide complete at once, there is no drawing.
using UnityEngine;

namespace Doozy.Runtime.UIManager.Containers
{
    public class UIContainer : MonoBehaviour
    {
        private bool _isVisible = true;

        public bool isVisible => _isVisible;
        public bool isHidden => !_isVisible;

        // Transitions complete at once, so a container is never caught half way.
        public bool isShowing => false;

        public Canvas canvas
        {
            get
            {
                Canvas found = GetComponent<Canvas>();
                return found ? found : gameObject.AddComponent<Canvas>();
            }
        }

        public virtual void Show(bool instant = false)
        {
            _isVisible = true;
        }

        public virtual void Hide(bool instant = false)
        {
            _isVisible = false;
        }

        public void InstantHide()
        {
            Hide(true);
        }

        public void ShowHide(bool show)
        {
            if (show)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }
    }

    public class UIView : UIContainer
    {
    }
}
