/*
 * Represents one tooltip entry. Setup fills it from a TooltipMetadata with one icon per button and
 * an optional custom text panel, and keeps its label bound to the metadata's localized
 * description. Show and Hide animate the scale with DOTween over 0.1 seconds. IsShown lets
 * TooltipUIController tell which pooled instances are free for reuse.
 */
using DG.Tweening;
using FireworksMania.ScriptableObjects;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace FireworksMania.UI.Tooltips
{
    public class TooltipUIItem : MonoBehaviour
    {
        [Header("Main ToolTip")]
        [SerializeField]
        private Image[] _tooltipUIIconImages;
        [SerializeField]
        private TextMeshProUGUI _textLabel;

        [Header("Custom ToolTip")]
        [SerializeField]
        private TextMeshProUGUI _customTextLabel;
        [SerializeField]
        private GameObject _customToolTipPanel;

        private TooltipMetadata _tooltipMeta;
        public bool IsShown => _isShown;
        /// <summary>
        /// Starts true, so a new instance counts as in use until Hide is called.
        /// </summary>
        private bool _isShown = true;

        private void Awake()
        {
            if (_customToolTipPanel != null)
            {
                _customToolTipPanel.SetActive(false);
            }

            // Icons start hidden, and Setup turns on one per button.
            foreach (var tooltipIcon in _tooltipUIIconImages)
            {
                tooltipIcon.gameObject.SetActive(false);
            }
        }

        public void Setup(TooltipMetadata tooltip, string customText = "")
        {
            // Items are reused from a pool, so the handler on the previous metadata's description
            // is removed before binding to the new one. Without this, an old description could
            // overwrite the label.
            if (_tooltipMeta?.LocalizedDescription != null)
            {
                _tooltipMeta.LocalizedDescription.StringChanged -= LocalizedDescription_StringChanged;
            }

            _tooltipMeta = tooltip;

            // The metadata must not list more buttons than there are icon images, or the indexing
            // throws. For example, 2 buttons with 4 images turns on images 0 and 1 and hides 2 and
            // 3.
            for(int i = 0; i < _tooltipMeta.Buttons.Length; i++)
            {
                TooltipMetadata.TooltipIconMetadata tooltipIcon = _tooltipMeta.Buttons[i];
                _tooltipUIIconImages[i].sprite = tooltipIcon.Icon;
                _tooltipUIIconImages[i].gameObject.SetActive(true);
            }

            for (int i = _tooltipMeta.Buttons.Length; i < _tooltipUIIconImages.Length; i++)
            {
                _tooltipUIIconImages[i].gameObject.SetActive(false);
            }

            // Only this handler sets the label text; Setup never writes it directly.
            _tooltipMeta.LocalizedDescription.StringChanged += LocalizedDescription_StringChanged;

            if (_customToolTipPanel != null)
            {
                // Empty or null custom text hides the panel, so a reused item does not keep
                // showing the previous custom text.
                if (string.IsNullOrEmpty(customText))
                {
                    _customToolTipPanel.SetActive(false);
                }
                else
                {
                    _customTextLabel.text = customText;
                    _customToolTipPanel.SetActive(true);
                }
            }
        }

        private void OnDestroy()
        {
            if (_tooltipMeta?.LocalizedDescription != null)
            {
                _tooltipMeta.LocalizedDescription.StringChanged -= LocalizedDescription_StringChanged;
            }
        }

        private void LocalizedDescription_StringChanged(string value)
        {
            _textLabel.text = value;
        }

        public void Show()
        {
            _isShown = true;
            gameObject.SetActive(true);

            // Scale is reset to zero so each show grows from nothing, even if an earlier tween
            // stopped part way.
            transform.localScale = Vector3.zero;
            transform.DOScale(1f, 0.1f);
        }

        public void Hide()
        {
            // The GameObject stays active at zero scale; only IsShown marks it as free.
            transform.DOScale(0f, 0.1f);
            _isShown = false;
        }
    }
}
