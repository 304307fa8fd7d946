// Stand-in for the Unity engine (UnityEngine.EventSystems): event data and handler interfaces.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// Unlike Unity's PointerEventData, which is built from an EventSystem and carries buttons,
        /// deltas and press state, this one has a parameterless constructor and holds only a
        /// position.
        /// </summary>
        public Vector2 position { get; set; }
    }

    public interface IEventSystemHandler { }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }
}
