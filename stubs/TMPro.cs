// Stand-in for TextMeshPro: plain text components that hold what the code sets, with no rendering.
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Center }

    public class TMP_Text : Graphic
    {
        public string text = "";
        public float fontSize;
        public TextAlignmentOptions alignment;
        public float alpha = 1f;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
