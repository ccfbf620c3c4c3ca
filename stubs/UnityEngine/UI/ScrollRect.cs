// Stand-in for Unity's UI (UnityEngine.UI): ScrollRect moves its content inside its view by drags (the host's or a
// test's pointer events), by inertia and elastic return (LateUpdate, unscaled time) and by normalized position.
// Bounds are in the view's local space; m_ViewBounds, m_ContentBounds and CalculateOffset are read by ScrollList.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public enum CanvasUpdate { PostLayout }

	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public enum MovementType { Unrestricted, Elastic, Clamped }

		public RectTransform content;
		public RectTransform viewport;   // null: the scroll rect itself
		public bool horizontal = true, vertical = true, inertia = true;
		public MovementType movementType = MovementType.Elastic;
		public float elasticity = 0.1f, decelerationRate = 0.135f;

		[NonSerialized] Bounds m_ViewBounds, m_ContentBounds;
		[NonSerialized] Vector2 m_Velocity, m_PrevPosition, m_CursorStart, m_ContentStart;
		[NonSerialized] bool m_Dragging, m_LaidOut;

		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
		public void StopMovement() { m_Velocity = Vector2.zero; }

		RectTransform ViewRect { get { return viewport ? viewport : (RectTransform)transform; } }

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
			if (executing != CanvasUpdate.PostLayout) return;
			UpdateBounds();
			m_PrevPosition = content.anchoredPosition;
		}

		#region normalized position
		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
		}
		public float horizontalNormalizedPosition { get { return GetNormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }
		public float verticalNormalizedPosition { get { return GetNormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }

		// 0: the content's left/bottom edge at the view's, 1: its right/top edge at the view's
		float GetNormalizedPosition(int axis)
		{
			UpdateBounds();
			float hidden = m_ContentBounds.size[axis] - m_ViewBounds.size[axis];
			if (hidden <= 0) return m_ViewBounds.min[axis] > m_ContentBounds.min[axis] ? 1 : 0;
			return (m_ViewBounds.min[axis] - m_ContentBounds.min[axis]) / hidden;
		}

		void SetNormalizedPosition(float value, int axis)
		{
			UpdateBounds();
			float hidden = m_ContentBounds.size[axis] - m_ViewBounds.size[axis];
			var local = content.localPosition;
			float target = local[axis] + m_ViewBounds.min[axis] - value * hidden - m_ContentBounds.min[axis];
			if (Mathf.Abs(target - local[axis]) > 0.01f)
			{
				local[axis] = target;
				content.localPosition = local;
				m_Velocity[axis] = 0;
				UpdateBounds();
			}
		}
		#endregion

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

		// how far the content, moved by delta, must move back to stay over the view (0 when unrestricted)
		Vector2 CalculateOffset(Vector2 delta)
		{
			var offset = Vector2.zero;
			if (movementType == MovementType.Unrestricted) return offset;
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

		protected virtual void SetContentAnchoredPosition(Vector2 position)
		{
			if (!horizontal) position.x = content.anchoredPosition.x;
			if (!vertical) position.y = content.anchoredPosition.y;
			if (position == content.anchoredPosition) return;
			content.anchoredPosition = position;
			UpdateBounds();
		}
		#endregion

		#region drag
		public virtual void OnInitializePotentialDrag(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) m_Velocity = Vector2.zero;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
			UpdateBounds();
			m_CursorStart = LocalCursor(eventData.position);
			m_ContentStart = content.anchoredPosition;
			m_Dragging = true;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
			UpdateBounds();
			var position = m_ContentStart + LocalCursor(eventData.position) - m_CursorStart;
			var offset = CalculateOffset(position - content.anchoredPosition);
			position += offset;
			if (movementType == MovementType.Elastic)
				for (int axis = 0; axis < 2; axis++)
					if (offset[axis] != 0) position[axis] -= Rubber(offset[axis], m_ViewBounds.size[axis]);
			SetContentAnchoredPosition(position);
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false;
		}

		// dragged past the edge the content follows less and less, never more than the view's size
		static float Rubber(float overStretch, float viewSize)
		{
			return (1 - 1 / (Mathf.Abs(overStretch) * 0.55f / viewSize + 1)) * viewSize * Mathf.Sign(overStretch);
		}

		// a screen point in the view's local space (through the canvas camera unless the canvas is an overlay)
		Vector2 LocalCursor(Vector2 screen)
		{
			var view = ViewRect;
			var canvas = GetComponentInParent<Canvas>();
			var cam = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
			Vector3 world = cam ? cam.ScreenToWorldPoint(new Vector3(screen.x, screen.y, view.position.z - cam.transform.position.z)) : (Vector3)screen;
			return view.InverseTransformPoint(world);
		}
		#endregion

		protected virtual void LateUpdate()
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
					if (movementType == MovementType.Elastic && offset[axis] != 0)
					{
						float speed = m_Velocity[axis];
						position[axis] = Mathf.SmoothDamp(position[axis], position[axis] + offset[axis], ref speed, elasticity, Mathf.Infinity, dt);
						m_Velocity[axis] = speed;
					}
					else if (inertia)
					{
						m_Velocity[axis] *= Mathf.Pow(decelerationRate, dt);
						if (Mathf.Abs(m_Velocity[axis]) < 1) m_Velocity[axis] = 0;
						position[axis] += m_Velocity[axis] * dt;
					}
					else m_Velocity[axis] = 0;
				}
				if (m_Velocity != Vector2.zero)
				{
					if (movementType == MovementType.Clamped) position += CalculateOffset(position - content.anchoredPosition);
					SetContentAnchoredPosition(position);
				}
			}
			if (m_Dragging && inertia)
				m_Velocity = Vector2.Lerp(m_Velocity, (content.anchoredPosition - m_PrevPosition) / dt, dt * 10);
			m_PrevPosition = content.anchoredPosition;
		}
	}
}
