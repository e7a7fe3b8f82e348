// Stand-in for UnityEngine.EventSystems: UIBehaviour, the pointer event data and the pointer/drag handler
// interfaces. No input is read here: the host or a test fills PointerEventData and calls the handlers.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public abstract class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>Screen position of the pointer.</summary>
        public Vector2 position { get; set; }

        /// <summary>Camera of the press (null for a screen-space overlay canvas).</summary>
        public Camera pressEventCamera { get; set; }
    }
}
