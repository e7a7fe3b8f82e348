// Stand-in for UnityEngine.UI's Graphic, MaskableGraphic, Image, RawImage and Text: they keep the colour,
// material, sprite, fill, texture, text and font that the game sets; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private Color m_color = Color.white;
        private Material m_material;

        public virtual Color color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        public virtual Material material
        {
            get { return m_material; }
            set { m_material = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        /// <summary>Marks layout, vertices and material for a rebuild; with no renderer there is nothing to redo.</summary>
        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
        }

        public virtual void SetLayoutDirty()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private Sprite m_sprite;
        private float m_fillAmount = 1f;

        public Sprite sprite
        {
            get { return m_sprite; }
            set { m_sprite = value; }
        }

        /// <summary>Share of the image shown, clamped to [0, 1] as Unity does.</summary>
        public float fillAmount
        {
            get { return m_fillAmount; }
            set { m_fillAmount = Mathf.Clamp01(value); }
        }

        /// <summary>Sizes the rect to the sprite's own pixel size.</summary>
        public virtual void SetNativeSize()
        {
            if (m_sprite != null && rectTransform != null)
            {
                rectTransform.sizeDelta = new Vector2(m_sprite.rect.width, m_sprite.rect.height);
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        private string m_text = string.Empty;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public Font font { get; set; }

        public int fontSize { get; set; } = 14;
    }
}
