// Stand-in for TextMeshPro (namespace TMPro), which the game imports: its text labels keep their
// text, size and colour like the engine's own Text.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [UnityEngine.SerializeField] string m_text = "";
        public float fontSize = 36;
        public string text { get => m_text; set => m_text = value ?? ""; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
