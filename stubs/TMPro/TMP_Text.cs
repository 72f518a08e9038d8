// Stand-in for TextMesh Pro's text components (TMP_Text, TextMeshProUGUI): hold their text and settings; nothing is drawn.
using UnityEngine.UI;

namespace TMPro
{
    // Concrete here (abstract in the package) so a blank placeholder of it can be made.
    public class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public bool richText { get; set; } = true;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
