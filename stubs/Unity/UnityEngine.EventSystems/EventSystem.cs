// Stand-in for Unity's UnityEngine.EventSystems: EventSystem.current, StandaloneInputModule, PointerEventData and the pointer/drag handler interfaces (StandIn.Player sends the events).
using StandIn;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        static EventSystem() { World.Resetting += () => current = null; }

        public static EventSystem current { get; set; }
        public int pixelDragThreshold { get; set; } = 10;

        // True while the pointer input being processed came from a UI click or swipe of the Player.
        public bool IsPointerOverGameObject() => Device.PointerOverUI;

        void OnEnable() { if (current == null) current = this; }
        void OnDisable() { if (current == this) current = null; }
    }

    public class StandaloneInputModule : MonoBehaviour { }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}
