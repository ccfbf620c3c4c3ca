// Stand-in for Unity's UI layout (UnityEngine.UI): layout groups place and size their children from the children's
// layout sizes (min, preferred, flexible; a LayoutElement's min height), a ContentSizeFitter sizes its object's height
// to its preferred size. Only what the game sets is kept: upper-left alignment, no spacing, left/top padding.
// There is no dirty-tracking: a layout group lays its subtree out every frame (LateUpdate), and a ScrollRect lays out
// its content whenever it reads its bounds.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class LayoutElement : UIBehaviour
	{
		public float minHeight = -1;
	}

	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode { Unconstrained, PreferredSize }
		public FitMode verticalFit;

		internal void Fit(RectTransform rt)
		{
			if (verticalFit == FitMode.Unconstrained) return;
			LayoutRebuilder.Sizes(rt, 1, out float min, out float preferred, out float flexible);
			rt.SetSizeWithCurrentAnchors(1, preferred);
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding = new RectOffset();

		void LateUpdate() { LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform); }

		// the children taking part: the active ones
		internal List<RectTransform> Children()
		{
			var list = new List<RectTransform>();
			foreach (Transform t in transform) if (t is RectTransform rt && t.gameObject.activeInHierarchy) list.Add(rt);
			return list;
		}

		internal float Padding(int axis) { return axis == 0 ? padding.left : padding.top; }

		internal abstract void Sizes(int axis, out float min, out float preferred, out float flexible);
		internal abstract void Arrange();
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public bool childForceExpandHeight = true;

		int MainAxis { get { return this is VerticalLayoutGroup ? 1 : 0; } }
		bool Expand(int axis) { return axis == 0 || childForceExpandHeight; }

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
			min += Padding(axis);
			preferred += Padding(axis);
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
						Place(c, axis, Padding(axis), s);
					}
					continue;
				}
				Sizes(axis, out float tMin, out float tPreferred, out float tFlexible);
				// short of space: between min and preferred sizes; more than preferred: the rest goes by flexible weight
				float t = size >= tPreferred || tPreferred == tMin ? 1 : Mathf.InverseLerp(tMin, tPreferred, size);
				float extra = size > tPreferred && tFlexible > 0 ? (size - tPreferred) / tFlexible : 0;
				float pos = Padding(axis);
				foreach (var c in children)
				{
					ChildSizes(c, axis, out float min, out float preferred, out float flexible);
					float s = Mathf.Lerp(min, preferred, t) + flexible * extra;
					Place(c, axis, pos, s);
					pos += s;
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

		// the layout sizes of an object: its layout group's (else 0), its LayoutElement's min height where set (>= 0)
		internal static void Sizes(RectTransform rt, int axis, out float min, out float preferred, out float flexible)
		{
			min = preferred = flexible = 0;
			var group = rt.GetComponent<LayoutGroup>();
			if (group && group.enabled) group.Sizes(axis, out min, out preferred, out flexible);
			var e = rt.GetComponent<LayoutElement>();
			if (axis == 1 && e && e.enabled && e.minHeight >= 0) min = e.minHeight;
			preferred = Mathf.Max(min, preferred);
		}
	}
}
