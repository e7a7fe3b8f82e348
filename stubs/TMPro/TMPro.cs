// Stand-in for TextMesh Pro (TMPro): TMP_Text, TextMeshPro, TextMeshProUGUI, the font and sprite assets and
// InlineGraphicManager. They keep the text, colour, font and assets the game sets and read them back; nothing
// is laid out or drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }

    public class TMP_SpriteAsset : ScriptableObject
    {
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private string m_text = string.Empty;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public void SetText(string in_text)
        {
            text = in_text;
        }

        /// <summary>The alpha of the text's colour.</summary>
        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public TMP_FontAsset font { get; set; }

        public Material fontSharedMaterial { get; set; }
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TextMeshProUGUI : TMP_Text
    {
        /// <summary>Reloads glyphs from the font asset; with no renderer the asset reference is all there is.</summary>
        public void UpdateFontAsset()
        {
        }
    }

    public class InlineGraphicManager : MonoBehaviour
    {
        public TMP_SpriteAsset spriteAsset { get; set; }
    }
}
