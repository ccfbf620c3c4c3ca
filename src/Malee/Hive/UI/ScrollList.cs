/*
 * Extends Unity's ScrollRect so that after a drag the content settles on the child nearest the
 * list's origin. It tracks that child's index and reports it through an event and an optional
 * counter text. Awake uses reflection to reach ScrollRect's private bounds and offset logic, which
 * GetBestIndex and SetScrollPosition then use. The drag handlers set a small state that Update
 * advances: while dragging, the nearest index is followed live; on release, a target is chosen
 * from position plus a velocity lookahead, and the content then eases or jumps to it.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Malee.Hive.UI
{
  [AddComponentMenu("UI/Scroll List", 33)]
  public class ScrollList : ScrollRect
  {
    #region Properties

    public int Index
    {
      get { return currentIndex; }
    }

    public Transform CurrentChild
    {
      get
      {
        if (content && currentIndex >= 0 && currentIndex < content.childCount)
        {
          return content.GetChild(currentIndex);
        }

        return null;
      }
    }

    /// <summary>
    /// Reading gives the offset still needed to bring the current child to the list's origin;
    /// setting moves the content by that amount at once.
    /// </summary>
    public Vector2 ScrollPosition
    {
      get { return GetScrollPosition(CurrentChild); }
      set { SetScrollPosition(value, 1f); }
    }

    #endregion

    [Serializable]
    public class IndexChangedEvent : UnityEvent<int>
    {
    }

    private enum DragState
    {
      None,
      Begin,
      End,
      Easing
    }

    public IndexChangedEvent onIndexChanged;

    [SerializeField]
    private int       startIndex;

    public bool       canDrag       = true;
    public bool       snapItems     = true;

    public float      snapVelocityThreshold;
    public Text       indexCounter;

    [NonSerialized]
    private bool      initialized;
    [NonSerialized]
    private DragState state;
    [NonSerialized]
    private int       currentIndex;

    /// <summary>
    /// Handles to ScrollRect's private view bounds, content bounds and CalculateOffset method,
    /// looked up once in Awake. calculateOffsetParams is reused as the argument array for each
    /// Invoke.
    /// </summary>
    private FieldInfo viewBounds;
    private FieldInfo contentBounds;
    private MethodInfo calculateOffset;
    private object[]  calculateOffsetParams;

    #region Awake

    protected override void Awake()
    {
      base.Awake();

      viewBounds            = typeof(ScrollRect).GetField("m_ViewBounds", BindingFlags.NonPublic | BindingFlags.Instance);
      contentBounds         = typeof(ScrollRect).GetField("m_ContentBounds", BindingFlags.NonPublic | BindingFlags.Instance);
      calculateOffset       = typeof(ScrollRect).GetMethod("CalculateOffset", BindingFlags.NonPublic | BindingFlags.Instance);
      calculateOffsetParams = new object[1];
    }

    #endregion

    #region Rebuild

    override public void Rebuild(CanvasUpdate executing)
    {
      base.Rebuild(executing);

      // Child positions only mean something once layout is done, so initialization waits for the
      // first PostLayout pass in play mode.
      if (Application.isPlaying && executing == CanvasUpdate.PostLayout)
      {
        if (!initialized)
        {
          initialized       = true;
          // Starting from -1 makes the first SetIndex count as a change, so onIndexChanged fires
          // for the initial index.
          currentIndex      = -1;

          if (snapItems && CanScrollTo(startIndex))
          {
            SnapToIndex(startIndex);
          }
          else
          {
            var index       = GetBestIndex(Vector2.zero);
            if (index >= 0)
            {
              SetIndex(index);
            }
          }
        }
      }
    }

    #endregion

    #region IsActive

    public override bool IsActive()
    {
      // With canDrag false the list reports itself inactive, and the drag handlers here check that
      // before changing state.
      return base.IsActive() && canDrag;
    }

    #endregion

    #region CanScrollTo

    public bool CanScrollTo(int index)
    {
      return content && index >= 0 && index < content.childCount;
    }

    #endregion

    #region SnapToIndex

    public void SnapToIndex(int index)
    {
      if (CanScrollTo(index))
      {
        var child     = content.GetChild(index);
        SnapToChild(child);
      }
    }

    #endregion

    #region SnapToChild

    public void SnapToChild(Transform child)
    {
      if (child)
      {
        var position  = GetScrollPosition(child);
        SetScrollPosition(position, 1f);
      }
    }

    #endregion

    #region GetScrollPosition

    public Vector2 GetScrollPosition(int index)
    {
      if (CanScrollTo(index))
      {
        var child     = content.GetChild(index);
        return GetScrollPosition(child);
      }

      return Vector2.zero;
    }

    public Vector2 GetScrollPosition(Transform child)
    {
      if (child)
      {
        // The child's position in this list's local space, negated, which is how far the content
        // must move for the child to sit at the origin. A child at local (200, 0) gives (-200, 0).
        var position  = -(Vector2) transform.InverseTransformPoint(child.position);
        return position;
      }

      return Vector2.zero;
    }

    #endregion

    #region OnBeginDrag

    public override void OnBeginDrag(PointerEventData eventData)
    {
      base.OnBeginDrag(eventData);

      if (eventData.button == PointerEventData.InputButton.Left)
      {
        if (IsActive())
        {
          state       = DragState.Begin;
        }
      }
    }

    #endregion

    #region OnEndDrag

    public override void OnEndDrag(PointerEventData eventData)
    {
      base.OnEndDrag(eventData);

      if (eventData.button == PointerEventData.InputButton.Left)
      {
        if (IsActive())
        {
          state       = DragState.End;
        }
      }
    }

    #endregion

    #region Update

    private void Update()
    {
      if (content && snapItems && Application.isPlaying)
      {
        // After release, velocity times deltaTime is the distance the content moves this frame.
        // With a threshold set, snapping waits until that distance is at or below it. Example:
        // velocity (-600, 0) at 0.016 s moves 9.6 units, which passes a threshold of 10.
        if (state == DragState.End)
        {
          var scrollVelocity    = velocity;

          if (snapVelocityThreshold != 0)
          {
            var velocity        = (scrollVelocity * Time.deltaTime).magnitude;

            if (velocity <= snapVelocityThreshold)
            {
              // A tenth of the velocity is added to each child's position as a lookahead, so a
              // fast flick can pick a child further along.
              UpdateTargetIndex(scrollVelocity / 10);
            }
          }
          else
          {
            UpdateTargetIndex(scrollVelocity / 10);
          }
        }
        else if (state == DragState.Easing)
        {
          if (currentIndex >= 0 && currentIndex < content.childCount)
          {
            var child         = content.GetChild(currentIndex);

            if (child)
            {
              // Each frame moves decelerationRate of the remaining distance. That distance is
              // measured before the move, and once its square drops below 0.001 a final snap lands
              // exactly and sets the state to None.
              if (inertia)
              {
                var position  = GetScrollPosition(child);
                SetScrollPosition(position, decelerationRate, false);

                var delta     = position.sqrMagnitude;
                if (delta < 0.001f)
                {
                  SnapToChild(child);
                }
              }
              else
              {
                SnapToChild(child);
              }
            }
          }
        }
        else if (state == DragState.Begin)
        {
          // While dragging, the index follows whichever child is nearest, updating the counter and
          // the event live.
          var index           = GetBestIndex(Vector2.zero);

          if (index != currentIndex)
          {
            SetIndex(index);
          }
        }
      }
    }

    #endregion

    #region SetScrollPosition

    /// <summary>
    /// Moves the content by easing times value: 1 jumps the full distance, and a smaller fraction
    /// takes one step toward the target.
    /// </summary>
    private void SetScrollPosition(Vector2 value, float easing, bool clearState = true)
    {
      if (movementType != MovementType.Unrestricted)
      {
        // For restricted movement, CalculateOffset's correction for this delta is added, so the
        // target stays within the range the content can reach.
        calculateOffsetParams[0]  = value;
        value                    += (Vector2) calculateOffset.Invoke(this, calculateOffsetParams);
      }

      if (clearState)
      {
        state                     = DragState.None;
      }

      // StopMovement clears the velocity so inertia does not carry the content away from the
      // position just set.
      StopMovement();
      SetContentAnchoredPosition(content.anchoredPosition + value * easing);

      if (clearState)
      {
        // A full snap ends any easing and recomputes the index from the new position.
        SetIndex(GetBestIndex(Vector2.zero));
      }
    }

    #endregion

    #region UpdateTargetIndex

    private void UpdateTargetIndex(Vector2 scrollVelocity)
    {
      var index             = GetBestIndex(scrollVelocity);

      if (index >= 0)
      {
        StopMovement();
        SetIndex(index);
        state               = DragState.Easing;
      }
      else
      {
        SetIndex(-1);
        state               = DragState.None;
      }
    }

    #endregion

    #region GetBestIndex

    /// <summary>
    /// Picks the child whose predicted position (local position plus scrollVelocity) has the
    /// smallest squared distance to the list's origin. Ties keep the lower index. No children gives
    /// -1, while missing content returns 0.
    /// </summary>
    private int GetBestIndex(Vector2 scrollVelocity)
    {
      if (!content)
      {
        return 0;
      }

      var i                       = 0;
      var count                   = content.childCount;
      var bestSqrDelta            = Mathf.Infinity;
      var bestIndex               = -1;
      var viewBounds              = (Bounds)       this.viewBounds.GetValue(this);
      var contentBounds           = (Bounds)       this.contentBounds.GetValue(this);
      var viewBoundsMin           = (Vector2)      viewBounds.min;
      var viewBoundsMax           = (Vector2)      viewBounds.max;
      var contentBoundsMin        = (Vector2)      contentBounds.min;
      var contentBoundsMax        = (Vector2)      contentBounds.max;

      for (i = 0; i < count; i++)
      {
        var child                 = content.GetChild(i);

        if (child)
        {
          var childPosition       = (Vector2)      child.position;
          var targetPosition      = (Vector2)      transform.InverseTransformPoint(childPosition) + scrollVelocity;
          var delta               = targetPosition.sqrMagnitude;

          // Clamped content can't bring the first or last child all the way to the origin. Those
          // two children also score by the gap between the content's left/top (or right/bottom)
          // edge and the view's matching edge, keeping the smaller score. Example: when the
          // content's left edge is flush with the view's, the first child scores 0 and wins. Only
          // the enabled axes count.
          if (movementType != MovementType.Unrestricted)
          {
            if (i == 0)
            {
              var temp            = targetPosition;
              temp.x             += contentBoundsMin.x - targetPosition.x;
              temp.y             += contentBoundsMax.y - targetPosition.y;

              var deltaX          = horizontal ? viewBoundsMin.x - temp.x : 0;
              var deltaY          = vertical   ? viewBoundsMax.y - temp.y : 0;

              delta               = Mathf.Min(delta, deltaX * deltaX + deltaY * deltaY);
            }
            else if (i == count - 1)
            {
              var temp            = targetPosition;
              temp.x             += contentBoundsMax.x - targetPosition.x;
              temp.y             += contentBoundsMin.y - targetPosition.y;

              var deltaX          = horizontal ? viewBoundsMax.x - temp.x : 0;
              var deltaY          = vertical   ? viewBoundsMin.y - temp.y : 0;

              delta               = Mathf.Min(delta, deltaX * deltaX + deltaY * deltaY);
            }
          }

          if (delta < bestSqrDelta)
          {
            bestSqrDelta          = delta;
            bestIndex             = i;
          }
        }
      }

      return bestIndex;
    }

    #endregion

    #region SetIndex

    /// <summary>
    /// Any index is stored, but -1 updates nothing else. For index 2 of 5 children the counter
    /// reads 3/5, and onIndexChanged fires only when the index actually changed.
    /// </summary>
    private void SetIndex(int index)
    {
      var previous        = currentIndex;
      currentIndex        = index;

      if (index >= 0)
      {
        if (indexCounter && content)
        {
          indexCounter.text = (index + 1) + "/" + content.childCount;
        }

        if (previous != currentIndex && onIndexChanged != null)
        {
          onIndexChanged.Invoke(index);
        }
      }
    }

    #endregion
  }
}
