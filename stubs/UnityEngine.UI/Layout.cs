// Stand-in for UnityEngine.UI's ScrollRect, Mask, LayoutGroup, GridLayoutGroup, CanvasScaler,
// AspectRatioFitter and LayoutRebuilder: they keep the settings and scroll positions that the game sets;
// no layout is computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        private Vector2 m_normalizedPosition;

        public RectTransform content { get; set; }

        public bool vertical { get; set; } = true;

        /// <summary>Scroll position from (0, 0) bottom left to (1, 1) top right.</summary>
        public Vector2 normalizedPosition
        {
            get { return m_normalizedPosition; }
            set { m_normalizedPosition = value; }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_normalizedPosition.x; }
            set { m_normalizedPosition.x = value; }
        }

        public float verticalNormalizedPosition
        {
            get { return m_normalizedPosition.y; }
            set { m_normalizedPosition.y = value; }
        }
    }

    public class Mask : UIBehaviour
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public ScaleMode uiScaleMode { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio { get; set; } = 1f;
    }

    public static class LayoutRebuilder
    {
        /// <summary>Asks for the layout under the rect to be redone; no layout is computed here.</summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }
}
