// Stand-in for the game engine's event system, written for this project: the drag-and-drop handler interfaces and
// PointerEventData. The host calls the handlers when it plays a drag.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

    public partial class EventSystem : Behaviour { }

    public partial class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public GameObject pointerDrag { get; set; }
        public Vector2 position { get; set; }
    }
}
