// Stand-in for Unity's event system (UnityEngine.EventSystems): the UI components' base behaviour, the pointer event
// data and the handler interfaces. There is no raycasting: the host plays the EventSystem's part and calls the handlers
// of the object it presses (IPointerDownHandler, IPointerUpHandler, IPointerClickHandler) or drags (the drag handlers).
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class PointerEventData
	{
		public enum InputButton { Left }

		public InputButton button;
		public Vector2 position;   // screen point
	}

	public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IInitializePotentialDragHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
	public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}
