// Stand-in for Unity's UI (UnityEngine.UI): ScrollRect moves its content inside its view (the scroll rect itself) by
// drags (the host's drag command), by inertia and elastic return (LateUpdate, unscaled time) and by vertical normalized
// position. Bounds are in the view's local space; m_ViewBounds, m_ContentBounds and CalculateOffset are read by
// ScrollList. The game keeps the defaults (elastic, inertia) and an overlay canvas.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public enum CanvasUpdate { PostLayout }

	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public enum MovementType { Unrestricted, Elastic }

		public RectTransform content;
		public bool horizontal = true, vertical = true, inertia = true;
		public MovementType movementType = MovementType.Elastic;
		public float elasticity = 0.1f, decelerationRate = 0.135f;

		[NonSerialized] Bounds m_ViewBounds, m_ContentBounds;
		[NonSerialized] Vector2 m_Velocity, m_PrevPosition, m_CursorStart, m_ContentStart;
		[NonSerialized] bool m_Dragging, m_LaidOut;

		public Vector2 velocity { get { return m_Velocity; } }
		public void StopMovement() { m_Velocity = Vector2.zero; }

		RectTransform ViewRect => (RectTransform)transform;

		protected override void OnEnable()
		{
			base.OnEnable();
			m_LaidOut = false;
		}

		protected override void OnDisable()
		{
			m_Dragging = false;
			m_Velocity = Vector2.zero;
			base.OnDisable();
		}

		// what Unity's canvas update does once the layout is built
		public virtual void Rebuild(CanvasUpdate executing)
		{
			UpdateBounds();
			m_PrevPosition = content.anchoredPosition;
		}

		// 0: the content's bottom edge at the view's, 1: its top edge at the view's
		public float verticalNormalizedPosition
		{
			get
			{
				UpdateBounds();
				float hidden = m_ContentBounds.size.y - m_ViewBounds.size.y;
				if (hidden <= 0) return m_ViewBounds.min.y > m_ContentBounds.min.y ? 1 : 0;
				return (m_ViewBounds.min.y - m_ContentBounds.min.y) / hidden;
			}
			set
			{
				UpdateBounds();
				var local = content.localPosition;
				float target = local.y + m_ViewBounds.min.y - value * (m_ContentBounds.size.y - m_ViewBounds.size.y) - m_ContentBounds.min.y;
				if (Mathf.Abs(target - local.y) > 0.01f)
				{
					local.y = target;
					content.localPosition = local;
					m_Velocity.y = 0;
					UpdateBounds();
				}
			}
		}

		#region bounds
		void UpdateBounds()
		{
			var view = ViewRect;
			var r = view.rect;
			m_ViewBounds = new Bounds(r.center, r.size);
			if (!content) { m_ContentBounds = new Bounds(); return; }
			LayoutRebuilder.ForceRebuildLayoutImmediate(content);
			var c = content.rect;
			var b = new Bounds(view.InverseTransformPoint(content.TransformPoint(c.min)), Vector3.zero);
			b.Encapsulate(view.InverseTransformPoint(content.TransformPoint(c.max)));
			// content smaller than the view counts as the view's size, grown around the content's pivot
			Vector3 size = b.size, center = b.center;
			for (int axis = 0; axis < 2; axis++)
			{
				float excess = m_ViewBounds.size[axis] - size[axis];
				if (excess <= 0) continue;
				center[axis] -= excess * (content.pivot[axis] - 0.5f);
				size[axis] += excess;
			}
			m_ContentBounds = new Bounds(center, size);
		}

		// how far the content, moved by delta, must move back to stay over the view
		Vector2 CalculateOffset(Vector2 delta)
		{
			var offset = Vector2.zero;
			Vector2 min = (Vector2)m_ContentBounds.min + delta, max = (Vector2)m_ContentBounds.max + delta;
			Vector2 vMin = m_ViewBounds.min, vMax = m_ViewBounds.max;
			if (horizontal)
			{
				if (min.x > vMin.x) offset.x = vMin.x - min.x;
				else if (max.x < vMax.x) offset.x = vMax.x - max.x;
			}
			if (vertical)
			{
				if (max.y < vMax.y) offset.y = vMax.y - max.y;
				else if (min.y > vMin.y) offset.y = vMin.y - min.y;
			}
			return offset;
		}

		protected void SetContentAnchoredPosition(Vector2 position)
		{
			if (!horizontal) position.x = content.anchoredPosition.x;
			if (!vertical) position.y = content.anchoredPosition.y;
			if (position == content.anchoredPosition) return;
			content.anchoredPosition = position;
			UpdateBounds();
		}
		#endregion

		#region drag
		public void OnInitializePotentialDrag(PointerEventData eventData)
		{
			m_Velocity = Vector2.zero;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (!IsActive()) return;
			UpdateBounds();
			m_CursorStart = LocalCursor(eventData.position);
			m_ContentStart = content.anchoredPosition;
			m_Dragging = true;
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (!IsActive()) return;
			UpdateBounds();
			var position = m_ContentStart + LocalCursor(eventData.position) - m_CursorStart;
			var offset = CalculateOffset(position - content.anchoredPosition);
			position += offset;
			for (int axis = 0; axis < 2; axis++)
				if (offset[axis] != 0) position[axis] -= Rubber(offset[axis], m_ViewBounds.size[axis]);
			SetContentAnchoredPosition(position);
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			m_Dragging = false;
		}

		// dragged past the edge the content follows less and less, never more than the view's size
		static float Rubber(float overStretch, float viewSize)
		{
			return (1 - 1 / (Mathf.Abs(overStretch) * 0.55f / viewSize + 1)) * viewSize * Mathf.Sign(overStretch);
		}

		// a screen point in the view's local space (on an overlay canvas)
		Vector2 LocalCursor(Vector2 screen) => ViewRect.InverseTransformPoint(screen);
		#endregion

		void LateUpdate()
		{
			if (!content) return;
			UpdateBounds();
			if (!m_LaidOut) { m_LaidOut = true; Rebuild(CanvasUpdate.PostLayout); }
			float dt = Time.unscaledDeltaTime;
			var offset = CalculateOffset(Vector2.zero);
			if (!m_Dragging && (offset != Vector2.zero || m_Velocity != Vector2.zero))
			{
				var position = content.anchoredPosition;
				for (int axis = 0; axis < 2; axis++)
				{
					if (offset[axis] != 0)
					{
						float speed = m_Velocity[axis];
						position[axis] = Mathf.SmoothDamp(position[axis], position[axis] + offset[axis], ref speed, elasticity, Mathf.Infinity, dt);
						m_Velocity[axis] = speed;
					}
					else
					{
						m_Velocity[axis] *= Mathf.Pow(decelerationRate, dt);
						if (Mathf.Abs(m_Velocity[axis]) < 1) m_Velocity[axis] = 0;
						position[axis] += m_Velocity[axis] * dt;
					}
				}
				if (m_Velocity != Vector2.zero) SetContentAnchoredPosition(position);
			}
			if (m_Dragging)
				m_Velocity = Vector2.Lerp(m_Velocity, (content.anchoredPosition - m_PrevPosition) / dt, dt * 10);
			m_PrevPosition = content.anchoredPosition;
		}
	}
}
