// Stand-in for Unity's UI layout (UnityEngine.UI): layout groups place and size their children from the children's
// LayoutElement sizes (min, preferred, flexible), a ContentSizeFitter sizes its object to its preferred size.
// There is no dirty-tracking: a layout group lays its subtree out every frame (LateUpdate), and a ScrollRect lays out
// its content whenever it reads its bounds.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class LayoutElement : UIBehaviour
	{
		public bool ignoreLayout;
		public float minWidth = -1, minHeight = -1, preferredWidth = -1, preferredHeight = -1, flexibleWidth = -1, flexibleHeight = -1;
	}

	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode { Unconstrained, MinSize, PreferredSize }
		public FitMode horizontalFit, verticalFit;

		internal void Fit(RectTransform rt)
		{
			for (int axis = 0; axis < 2; axis++)
			{
				var mode = axis == 0 ? horizontalFit : verticalFit;
				if (mode == FitMode.Unconstrained) continue;
				LayoutRebuilder.Sizes(rt, axis, out float min, out float preferred, out float flexible);
				rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, mode == FitMode.MinSize ? min : preferred);
			}
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding = new RectOffset();
		public TextAnchor childAlignment = TextAnchor.UpperLeft;

		protected virtual void LateUpdate() { LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform); }

		// the children taking part: active, not ignoring layout
		internal List<RectTransform> Children()
		{
			var list = new List<RectTransform>();
			foreach (Transform t in transform)
			{
				var e = t.GetComponent<LayoutElement>();
				if (t is RectTransform rt && t.gameObject.activeInHierarchy && !(e && e.enabled && e.ignoreLayout)) list.Add(rt);
			}
			return list;
		}

		internal float Padding(int axis) { return axis == 0 ? padding.left + padding.right : padding.top + padding.bottom; }
		// where a block of that size starts inside the padding, by the alignment (left/upper 0, center/middle 0.5, right/lower 1)
		internal float Offset(int axis, float size)
		{
			float align = axis == 0 ? (int)childAlignment % 3 * 0.5f : (int)childAlignment / 3 * 0.5f;
			float inner = ((RectTransform)transform).rect.size[axis] - Padding(axis);
			return (axis == 0 ? padding.left : padding.top) + (inner - size) * align;
		}

		internal abstract void Sizes(int axis, out float min, out float preferred, out float flexible);
		internal abstract void Arrange();
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing;
		public bool childForceExpandWidth = true, childForceExpandHeight = true;

		int MainAxis { get { return this is VerticalLayoutGroup ? 1 : 0; } }
		bool Expand(int axis) { return axis == 0 ? childForceExpandWidth : childForceExpandHeight; }

		void ChildSizes(RectTransform child, int axis, out float min, out float preferred, out float flexible)
		{
			LayoutRebuilder.Sizes(child, axis, out min, out preferred, out flexible);
			if (Expand(axis)) flexible = Mathf.Max(flexible, 1);
		}

		internal override void Sizes(int axis, out float min, out float preferred, out float flexible)
		{
			var children = Children();
			bool along = axis == MainAxis;
			min = preferred = flexible = 0;
			foreach (var c in children)
			{
				ChildSizes(c, axis, out float cm, out float cp, out float cf);
				if (along) { min += cm; preferred += cp; flexible += cf; }
				else { min = Mathf.Max(min, cm); preferred = Mathf.Max(preferred, cp); flexible = Mathf.Max(flexible, cf); }
			}
			float gaps = along && children.Count > 1 ? spacing * (children.Count - 1) : 0;
			min += Padding(axis) + gaps;
			preferred += Padding(axis) + gaps;
		}

		internal override void Arrange()
		{
			var children = Children();
			for (int axis = 0; axis < 2; axis++)
			{
				float size = ((RectTransform)transform).rect.size[axis], inner = size - Padding(axis);
				if (axis != MainAxis)
				{
					foreach (var c in children)
					{
						ChildSizes(c, axis, out float min, out float preferred, out float flexible);
						float s = Mathf.Clamp(inner, min, flexible > 0 ? size : preferred);
						Place(c, axis, Offset(axis, s), s);
					}
					continue;
				}
				Sizes(axis, out float tMin, out float tPreferred, out float tFlexible);
				// short of space: between min and preferred sizes; more than preferred: the rest goes by flexible weight
				float t = size >= tPreferred || tPreferred == tMin ? 1 : Mathf.InverseLerp(tMin, tPreferred, size);
				float extra = size > tPreferred && tFlexible > 0 ? (size - tPreferred) / tFlexible : 0;
				float pos = tFlexible == 0 && size > tPreferred ? Offset(axis, tPreferred - Padding(axis)) : (axis == 0 ? padding.left : padding.top);
				foreach (var c in children)
				{
					ChildSizes(c, axis, out float min, out float preferred, out float flexible);
					float s = Mathf.Lerp(min, preferred, t) + flexible * extra;
					Place(c, axis, pos, s);
					pos += s + spacing;
				}
			}
		}

		// anchored to the group's top left: pos is the distance from the left (x) or from the top (y)
		static void Place(RectTransform child, int axis, float pos, float size)
		{
			Vector2 aMin = child.anchorMin, aMax = child.anchorMax, sd = child.sizeDelta, ap = child.anchoredPosition;
			aMin[axis] = aMax[axis] = axis == 0 ? 0 : 1;
			child.anchorMin = aMin;
			child.anchorMax = aMax;
			sd[axis] = size;
			child.sizeDelta = sd;
			ap[axis] = axis == 0 ? pos + size * child.pivot.x : -pos - size * (1 - child.pivot.y);
			child.anchoredPosition = ap;
		}
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public static class LayoutRebuilder
	{
		// lays out the subtree top-down: the object's own size (ContentSizeFitter), then its children (LayoutGroup)
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
			if (!layoutRoot.gameObject.activeInHierarchy) return;
			var fitter = layoutRoot.GetComponent<ContentSizeFitter>();
			if (fitter && fitter.enabled) fitter.Fit(layoutRoot);
			var group = layoutRoot.GetComponent<LayoutGroup>();
			if (group && group.enabled) group.Arrange();
			foreach (Transform child in layoutRoot)
				if (child is RectTransform rt) ForceRebuildLayoutImmediate(rt);
		}

		// the layout sizes of an object: its LayoutElement's values where set (>= 0), else its layout group's, else 0
		internal static void Sizes(RectTransform rt, int axis, out float min, out float preferred, out float flexible)
		{
			min = preferred = flexible = 0;
			var group = rt.GetComponent<LayoutGroup>();
			if (group && group.enabled) group.Sizes(axis, out min, out preferred, out flexible);
			var e = rt.GetComponent<LayoutElement>();
			if (e && e.enabled)
			{
				float m = axis == 0 ? e.minWidth : e.minHeight, p = axis == 0 ? e.preferredWidth : e.preferredHeight, f = axis == 0 ? e.flexibleWidth : e.flexibleHeight;
				if (m >= 0) min = m;
				if (p >= 0) preferred = p;
				if (f >= 0) flexible = f;
			}
			preferred = Mathf.Max(min, preferred);
		}
	}
}
