// Stand-in for Doozy UI Manager's selectables (Doozy.Runtime.UIManager.Components.UIButton, UISlider, UITab): keep their state and raise their events when set or clicked.
using UnityEngine;
using UnityEngine.Events;

namespace Doozy.Runtime.UIManager
{
    public enum UISelectionState
    {
        Normal,
        Highlighted,
        Pressed,
        Selected,
        Disabled
    }
}

namespace Doozy.Runtime.UIManager.Components
{
    public class UISelectable : MonoBehaviour
    {
        public bool interactable = true;

        public UISelectionState currentUISelectionState { get; private set; } = UISelectionState.Normal;

        public void SetState(UISelectionState state)
        {
            currentUISelectionState = state;
        }
    }

    public class UIButton : UISelectable
    {
        public UnityEvent onClickEvent = new UnityEvent();

        // What a press does: runs the click event when the button can be used.
        public void Click()
        {
            if (interactable && isActiveAndEnabled)
            {
                onClickEvent.Invoke();
            }
        }
    }

    public class UISlider : UISelectable
    {
        [SerializeField] private float _value;

        public UnityEvent<float> OnValueChanged = new UnityEvent<float>();

        public float value
        {
            get => _value;
            set => SetValue(value);
        }

        public void SetValue(float newValue, bool triggerValueChanged = true)
        {
            if (_value == newValue)
            {
                return;
            }

            _value = newValue;
            if (triggerValueChanged)
            {
                OnValueChanged.Invoke(newValue);
            }
        }
    }

    public class UITab : UISelectable
    {
    }
}
