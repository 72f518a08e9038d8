/*
 * Displays a tooltip panel with a tool's name and description, copied from a ToolMenuButton on
 * each Show call, and hides it with Hide; Start only checks that the three serialized references
 * are assigned.
 */
using UnityEngine;
using TMPro;

namespace FireworksMania.UI.ToolsMenu
{
    public class ToolMenuButtonTooltipView : MonoBehaviour
    {
        [SerializeField]
        private GameObject _panel;

        [SerializeField]
        private TMP_Text _toolNameText;

        [SerializeField]
        private TMP_Text _toolDescriptionText;

        private void Start() {
            // This only logs an error, so a missing reference still makes Show or Hide throw
            // later.
            if(_panel == null || _toolNameText == null || _toolDescriptionText == null)
                Debug.LogError("Hold your hourses! Something in 'ToolMenuButtonTooltipView' is null that shouldn't be", this);
        }

        public void Show(ToolMenuButton button) {
            _panel.SetActive(true);

            // Both labels are overwritten on every call, so one panel serves every button.
            _toolNameText.text = button.ToolName;
            _toolDescriptionText.text = button.ToolDescription;
        }

        public void Hide() {
            _panel.SetActive(false);
        }
    }
}
