/*
 * Copies the whole text of the assigned text asset into a TextMeshPro label once, at Start.
 */
using TMPro;
using UnityEngine;

namespace FireworksMania.UI
{
    public class TextAssetToTextLabelUIController : MonoBehaviour
    {
        [SerializeField]
        private TextAsset _textAsset;

        [SerializeField]
        private TextMeshProUGUI _targetTextField;

        private void Start()
        {
            _targetTextField.text = _textAsset.text;
        }
    }
}
