/*
 * Tab button that moves its UIButton between the Selected and Normal states and toggles a
 * highlight object. Select also raises OnTabSelected, which TabGroup listens to, but Deselect
 * raises nothing, so a group can deselect the other tabs without re-entering its own handler.
 */
using Doozy.Runtime.UIManager;
using Doozy.Runtime.UIManager.Components;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Button = Doozy.Runtime.UIManager.Components.UIButton;

namespace FireworksMania.UI.Inventory
{
    [System.Obsolete]
    [RequireComponent(typeof(Button))]
    public class TabButton : MonoBehaviour
    {
        private Button _button;
        
        [Header("Common")]
        [SerializeField] private GameObject _highlightUI;
        
        [Header("Events")]
        public UnityEvent OnTabSelected;

        void Awake()
        {
            _button = GetComponent<Button>();

            // A missing highlight is only logged here; Select and Deselect later dereference it.
            if (_highlightUI == null)
            {
                Debug.LogError("Missing Highlight UI gameobject", this);
            }
        }

        public void Select()
        {
            _button.SetState(UISelectionState.Selected);
            _highlightUI.SetActive(true);
            
            OnTabSelected?.Invoke();
        }

        public void Deselect()
        {
            _button.SetState(UISelectionState.Normal);
            _highlightUI.SetActive(false);
        }
    }
}
