// Stand-in for UnityEngine's Canvas, RenderMode, CanvasGroup and RectTransformUtility (the UI module): the
// canvas and group keep the settings the game sets; RectTransformUtility does the real screen/rect maths.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }

        public Camera worldCamera { get; set; }

        public bool pixelPerfect { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        private float m_alpha = 1f;

        public float alpha
        {
            get { return m_alpha; }
            set { m_alpha = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;
    }

    public static class RectTransformUtility
    {
        /// <summary>Screen position of a world point: through the camera, or the point itself with no camera.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
            {
                return new Vector2(worldPoint.x, worldPoint.y);
            }
            Vector3 screenPoint = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(screenPoint.x, screenPoint.y);
        }

        /// <summary>
        /// Casts the screen point (through the camera, or straight along +z with no camera) onto the rect's plane
        /// and gives the hit in the rect's local space. False when the ray misses the plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 origin;
            Vector3 direction;
            if (cam != null)
            {
                Ray ray = cam.ScreenPointToRay(screenPoint);
                origin = ray.origin;
                direction = ray.direction;
            }
            else
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, -100f);
                direction = Vector3.forward;
            }
            Vector3 normal = rect.rotation * Vector3.back;
            float facing = Vector3.Dot(direction, normal);
            if (Mathf.Approximately(facing, 0f))
            {
                return false;
            }
            float distance = Vector3.Dot(rect.position - origin, normal) / facing;
            if (distance < 0f)
            {
                return false;
            }
            Vector3 local = rect.InverseTransformPoint(origin + direction * distance);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
