// Stand-in for the Unity engine's event system types: pointer event data and the pointer handler
// interfaces (not the real engine; EngineHost.Click/Hover/Leave deliver the events).
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        /// <summary>Screen position of the pointer.</summary>
        public Vector2 position { get; set; }
        /// <summary>The camera of the press (Camera.main).</summary>
        public Camera pressEventCamera { get; set; }
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
