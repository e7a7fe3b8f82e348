// Stand-in for UnityEngine.UI's Selectable, ColorBlock, Button and Slider: interactable state, colours,
// a working onClick event (onClick.Invoke() runs the listeners) and a slider value kept within its range.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color disabledColor { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        private ColorBlock m_colors = new ColorBlock { disabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 0.5019608f) };

        public bool interactable { get; set; } = true;

        public ColorBlock colors
        {
            get { return m_colors; }
            set { m_colors = value; }
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent m_onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_onClick; }
            set { m_onClick = value; }
        }
    }

    public class Slider : Selectable
    {
        private float m_maxValue = 1f;
        private float m_value;

        public float maxValue
        {
            get { return m_maxValue; }
            set { m_maxValue = value; this.value = m_value; }
        }

        /// <summary>Kept between 0 (the minimum) and maxValue.</summary>
        public float value
        {
            get { return m_value; }
            set { m_value = Mathf.Clamp(value, 0f, m_maxValue); }
        }
    }
}
