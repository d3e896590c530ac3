// Stand-in for the Unity engine: UnityEngine.EventSystems (the pointer handlers, PointerEventData, an EventSystem that
// sends the left mouse button's clicks and drags to the UI object under the pointer).
using System.Linq;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public class PointerEventData
	{
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
	}

	/// <summary>
	/// Sends the mouse to the last active handler whose rect holds the pointer (seen through Camera.main): a drag
	/// once it moves more than 10 px, and on release the click, then the drag's end, as Unity orders them.
	/// </summary>
	public class EventSystem : MonoBehaviour
	{
		public int pixelDragThreshold = 10;
		IEventSystemHandler m_target;
		Vector2 m_press, m_last;
		bool m_dragging;

		void Update()
		{
			Vector2 mouse = Input.mousePosition;
			var data = new PointerEventData { position = mouse, delta = mouse - m_last };
			if (Input.GetMouseButtonDown(0))
			{
				m_target = FindObjectsOfType<MonoBehaviour>().OfType<IEventSystemHandler>().LastOrDefault(h => Holds((MonoBehaviour)h, mouse));
				m_press = m_last = mouse;
				m_dragging = false;
				return;
			}
			if (m_target == null)
				return;
			if (!m_dragging && (mouse - m_press).magnitude > pixelDragThreshold)
			{
				m_dragging = true;
				(m_target as IBeginDragHandler)?.OnBeginDrag(data);
			}
			else if (m_dragging && mouse != m_last)
				(m_target as IDragHandler)?.OnDrag(data);
			m_last = mouse;
			if (Input.GetMouseButtonUp(0))
			{
				(m_target as IPointerClickHandler)?.OnPointerClick(data);
				if (m_dragging)
					(m_target as IEndDragHandler)?.OnEndDrag(data);
				m_target = null;
			}
		}

		static bool Holds(MonoBehaviour handler, Vector2 screen)
		{
			var rect = handler.transform as RectTransform;
			Vector2 local;
			return handler.isActiveAndEnabled && rect != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screen, Camera.main, out local) && rect.rect.Contains(local);
		}
	}
}
