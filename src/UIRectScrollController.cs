/*
 * Drives a vertically scrolling list that recycles a fixed pool of item views instead of creating
 * one per data entry. Init sizes the pool to fill the viewport plus spare rows, lays the rows out
 * from the top of the content, and sets the data-index boundaries. Drag events move every row
 * directly, and releasing the drag can start a decelerating slide or an elastic snap-back.
 * LateUpdate wraps rows that pass the top or bottom marker to the other end and gives them the
 * next or previous index. OnElementChanged lets callers fill a row whenever its index changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class UIRectScrollController : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Units per second squared removed from the fling speed while sliding; its sign is set to
    /// match the fling direction.
    /// </summary>
    private const float k_deceleration = 10.0f;
    /// <summary>
    /// Multiplies the frame delta in the snap-back lerp, so the snap-back finishes once the deltas
    /// add up to 0.2.
    /// </summary>
    private const float k_elasticEndForce = 5.0f;
    private const string k_contentGO = "Content";
    /// <summary>
    /// Fling speed in y that must be exceeded after a drag or AddVelocity before a slide gets its
    /// own deceleration and stop test.
    /// </summary>
    private const float k_minimumToSlideStop = 1.5f;
    /// <summary>
    /// Rows of slack allowed beyond the first and last data index, so the list can overshoot into
    /// the elastic zone.
    /// </summary>
    private const int k_numberExtraEdgeElements = 2;
    private enum State {NONE, INIT_WAIT, SCROLLING, STOPPING, ELASTIC, END_BOUNCE}
    private enum Direction {VERTICAL}

    private class ListElement
    {
        public enum State { ACTIVE, INACTIVE}

        public RectTransform rectTransform;
        public int index;
        /// <summary>
        /// Captured when END_BOUNCE starts and used as the lerp origin for the snap-back.
        /// </summary>
        public Vector3 startingPosition;
    }
    private Direction m_direction;
    private List<ListElement> m_elements = new List<ListElement>();

    private Vector2 m_elementSize = Vector2.zero;
    private float m_deceleration;
    public delegate void ElementChanged(RectTransform in_element, int in_index);
    public event ElementChanged OnElementChanged = (a,b) => {};
    /// <summary>
    /// One third of the span between the top and bottom markers; overshooting by this much drives
    /// the elastic factor to zero.
    /// </summary>
    private float m_maxEdgeDistance;
    private int m_minBoundaryIndex;
    private int m_maxBoundaryIndex;
    private float m_bounceDeceleration;
    private Vector2 m_bounceBackAmount;
    private Vector2 m_topOfContent;
    private Vector3 m_topPosition;
    private Vector3 m_bottomPosition;
    /// <summary>
    /// Number of data entries; only indices 0 to this value minus one show a row.
    /// </summary>
    private int m_numberElements = 50;
    private float m_lerpTime = 0.0f;

    private Func<bool> m_stopCondition = () => {return true;};
    private State m_state = State.INIT_WAIT;
    private UIScrollPopulator m_scrollPopulator;

    private Canvas m_canvas;
    private RectTransform m_rectTransform;
    private RectTransform m_content;

    private float m_edgeElasticForce = 1.0f;
    private Vector2 m_contentSizeDeltaOriginal = Vector2.zero;

    private Vector2 m_touchPosition = Vector2.zero;
    private Vector2 m_dragChange = Vector2.zero;

    private float m_timeLastDrag = 0.0f;

    private void Awake()
    {
        m_rectTransform = GetComponent<RectTransform>();
        m_canvas = GetComponentInParent<Canvas>();
        // Needs a direct child named by k_contentGO holding a RectTransform.
        m_content = transform.FindChild(k_contentGO).GetComponent<RectTransform>();
        m_scrollPopulator = GetComponentInChildren<UIScrollPopulator>();
    }
    public void SetNumberElements(int in_numberElements)
    {
        m_numberElements = in_numberElements;
        CalculateBoundaryIndexes();
    }

    /// <summary>
    /// Sets the index range the first row may reach. With 50 entries and an 11-row pool this gives
    /// -2 and 52; an even pool widens each bound by one, so a 12-row pool gives -3 and 53. It
    /// depends on the pool size, so it reruns whenever the pool or the entry count changes.
    /// </summary>
    private void CalculateBoundaryIndexes()
    {
        m_minBoundaryIndex = -k_numberExtraEdgeElements;
        m_minBoundaryIndex = (m_elements.Count % 2 == 0) ? (m_minBoundaryIndex - 1) : m_minBoundaryIndex;
        m_maxBoundaryIndex = m_numberElements + k_numberExtraEdgeElements; 
        m_maxBoundaryIndex = (m_elements.Count % 2 == 0) ? (m_maxBoundaryIndex + 1) : m_maxBoundaryIndex;
    }

    public void Init(GameObject in_prefab)
    {
        RectTransform item = in_prefab.GetComponent<RectTransform>();
        // Widens the prefab to the viewport before it is cloned, so every row fills the width.
        item.sizeDelta = new Vector2(m_rectTransform.rect.width, item.sizeDelta.y);
        m_elementSize = new Vector2(item.rect.width, item.rect.height);
        // Zeroing x keeps the content growth and row offsets vertical only.
        m_elementSize.x = 0.0f;
        CalculateBoundaries();
        int count = GetContentCount();
        Populate(count, in_prefab);
        InitContentTransform();
        m_state = State.NONE;
    }

    private void CalculateBoundaries()
    {
        // The markers sit three rows beyond the viewport, so a row leaves the visible area before
        // it is recycled.
        Vector2 extension = m_elementSize * 3.0f;
        m_topOfContent = new Vector2(0.0f, m_content.rect.yMax);
        m_topPosition = m_content.TransformPoint(m_rectTransform.rect.max + extension);
        m_bottomPosition = m_content.TransformPoint(m_rectTransform.rect.min - extension);

        m_maxEdgeDistance = Vector3.Distance(m_topPosition, m_bottomPosition) / 3.0f;
    }

    private int GetContentCount()
    {
        switch(m_direction)
        {
            case Direction.VERTICAL:
            float parentSpaceFilled = m_rectTransform.rect.height;
            // One row more than can fit, plus four spare rows. For example, a 400 high viewport
            // with 60 high rows gives ceil(6.67) + 4 = 11.
            int count = (Mathf.CeilToInt(parentSpaceFilled / m_elementSize.y)) + 4;
            return count;
        }
        return 0;
    }

    private void Populate(int in_contentCount, GameObject in_prefab)
    {
        for(int i = 0; i < in_contentCount; i++)
        {
            RectTransform item = m_scrollPopulator.CreateAndAddItem(in_prefab).GetComponent<RectTransform>(); 
            item.name += i;
            ListElement element = new ListElement ();
            element.rectTransform = item;
            element.index = i;
            m_elements.Add(element);
        }
        // The boundaries depend on the pool size, so they are recalculated only after every row
        // exists.
        CalculateBoundaryIndexes();
    }

    public void Depopulate()
    {
        m_scrollPopulator.Clear();
        m_elements.Clear();
        CalculateBoundaryIndexes();
        m_state = State.NONE;
        // Restores the size recorded by InitContentTransform, undoing the growth added for each
        // row.
        m_content.sizeDelta = m_contentSizeDeltaOriginal;
    }

    private void InitContentTransform()
    {
        // The original size is recorded before the growth, so Depopulate can restore it.
        m_contentSizeDeltaOriginal = m_content.sizeDelta;
        for(int i = 0; i < m_elements.Count; i++)
        {
            m_content.sizeDelta += m_elementSize;
        }
        m_topOfContent = new Vector2(m_content.rect.center.x, m_content.rect.yMax);
        InitElementsPositions();
    }

    private void InitElementsPositions()
    {
        for(int i = 0; i < m_elements.Count; i++)
        {
            // Stacks the rows downward from the top edge one row height apart; END_BOUNCE lerps
            // back to these same slots.
            m_elements[i].rectTransform.anchoredPosition = m_topOfContent - m_elementSize * i;
        }
    }

    /// <summary>
    /// Renumbers the pool so that the given index sits near the middle, without moving any row. For
    /// example, with 11 rows and index 20, the top becomes 15, is clamped into [-2, 41], and the
    /// rows get 15 to 25.
    /// </summary>
    public void FocusOnIndex(int in_index)
    {
        int elementsNumber = m_elements.Count;
        int halfElements = (int)(elementsNumber * 0.5f);
        int topIndex = in_index - halfElements;
        topIndex = Mathf.Clamp(topIndex, m_minBoundaryIndex, Mathf.Max(m_minBoundaryIndex, m_maxBoundaryIndex - elementsNumber));
        for(int i = 0; i < elementsNumber; i++)
        {
            m_elements[i].index = topIndex;
            UpdateElement(m_elements[i]);
            topIndex++;
        }
    }

    /// <summary>
    /// Adds an external push to the current fling and always enters STOPPING. Below the threshold
    /// the previous deceleration and stop test stay in effect.
    /// </summary>
    public void AddVelocity(Vector2 in_velocity)
    {
        m_dragChange += in_velocity;
        if(m_dragChange.y > k_minimumToSlideStop)
        {
            m_deceleration = k_deceleration;
            m_stopCondition = () => m_dragChange.y < 0 || CheckIsAtUpperBoundaryIndex(m_elements[0].index);
        }
        else if(m_dragChange.y < -k_minimumToSlideStop)
        {
            m_deceleration = -k_deceleration;
            m_stopCondition = () => m_dragChange.y > 0 || CheckIsAtLowerBoundaryIndex(m_elements[0].index);
        }
        ChangeState(State.STOPPING);
    }

	/// <summary>
	/// An index outside the data range hides the row, so the slack rows past either end show as
	/// empty space. Otherwise the row is shown and the event asks the listener to fill it.
	/// </summary>
	private void UpdateElement(ListElement in_item)
    {
        if(in_item.index < 0 || in_item.index >= m_numberElements)
        {
            in_item.rectTransform.gameObject.SetActive(false);
        }
        else
        {
            int index = Mathf.Clamp(in_item.index, 0, m_numberElements - 1);
            in_item.rectTransform.gameObject.SetActive(true);
            OnElementChanged(in_item.rectTransform, index);
        }
    }

	private void Scroll(Vector2 in_drag)
    {
        Vector2 change = GetScrollChange(in_drag);
        // The elastic factor shrinks the step as the list overshoots an end.
        m_edgeElasticForce = GetElasticForce(change);
        for(int i = 0; i  < m_elements.Count; i++)
        {
            RectTransform mover = m_elements[i].rectTransform;
            mover.anchoredPosition += change * m_edgeElasticForce;
        }
    }

    private void LateUpdate()
    {
        // count is cached so that rows moved to the end are not visited again.
        int count = m_elements.Count;
        for (int i = 0; i < count; i++)
        {
            ListElement item = m_elements[i];
            RectTransform mover = item.rectTransform;
            // Once the first row holds the last allowed top index, no more rows are wrapped
            // downward.
            if(CheckIsAtUpperBoundaryIndex(item.index))
            {
                break;
            }
            if (mover.position.y > m_topPosition.y)
			{
                // The row that left past the top is renumbered after the current last row and
                // placed one slot below it.
                item.index = m_elements[m_elements.Count -1].index + 1;
                UpdateElement(item);
                mover.anchoredPosition = m_elements[m_elements.Count -1].rectTransform.anchoredPosition - m_elementSize;
                m_elements.Add(m_elements[0]);
                m_elements.RemoveAt(0);
                
                // The list shifted left by one, so the same position is checked again and one
                // fewer row remains to scan.
                i--;
                count--;
            }
        }

        for(int i = m_elements.Count -1; i > -1; i--)
        {
            ListElement item = m_elements[i];
            RectTransform mover = item.rectTransform;
            // Rows are only wrapped upward while the first row is still above the lower index
            // bound.
            if(CheckIsAtLowerBoundaryIndex(m_elements[0].index))
            {
                break;
            }
            if (mover.position.y < m_bottomPosition.y)
			{
                item.index = m_elements[0].index - 1;
                UpdateElement(item);
                mover.anchoredPosition = m_elements[0].rectTransform.anchoredPosition + m_elementSize;
                m_elements.Insert(0, item);
                // The insert at index 0 shifted the moved row from i to i + 1, so it is removed
                // there.
                m_elements.RemoveAt(i + 1);
            }
        }
    }
    public void Deactivate()
    {
        gameObject.SetActive(false);
    }

    public void Activate()
    {
        gameObject.SetActive(true);
    }

    private void ChangeState(State in_state)
    {
        m_state = in_state;
        switch(m_state)
        {
            case State.END_BOUNCE:
                // Records where each row sits now, so Update can lerp from here to its resting
                // slot.
                for(int i = 0; i < m_elements.Count; i++)
                {
                    RectTransform item = m_elements[i].rectTransform;
                    m_elements[i].startingPosition = item.anchoredPosition;
                }
                m_lerpTime = 0.0f;
                break;
        }
    }
    private void Update()
    {
        switch(m_state)
        {
            case State.END_BOUNCE:
                if(m_lerpTime >= 1.0f)
                {
                    // Snaps the rows exactly into their slots so that lerp rounding leaves no
                    // drift.
                    InitElementsPositions();
                    ChangeState(State.NONE);
                }
                else
                {
                    m_lerpTime += k_elasticEndForce * Time.getDeltaTime(Time.Channel.APP);
                    for(int i = 0; i < m_elements.Count; i++)
                    {
                        m_elements[i].rectTransform.anchoredPosition = Vector3.Lerp(m_elements[i].startingPosition, m_topOfContent - m_elementSize * i, m_lerpTime);
                    }
                }
            break;
            case State.STOPPING:
                // Velocity drains toward zero. For example, at 5 with a deceleration of 10 and a
                // delta of 0.016, the next value is 4.84.
                m_dragChange.y -= m_deceleration * Time.getDeltaTime(Time.Channel.APP);
                if(m_stopCondition())
                {
                    // After the slide stops, a row overshooting past an end triggers a snap-back.
                    // Otherwise the list stays where it came to rest.
                    if(CheckBoundaryReached())
                    {
                        ChangeState(State.END_BOUNCE);
                    }
                    else
                    {
                        ChangeState(State.NONE);
                    }
                }
                else
                {
                    Scroll(m_dragChange);
                }
            break;
        }
        // Resizing or moving the viewport moves the recycling markers, so they are recomputed and
        // the flag is cleared.
        if(this.m_rectTransform.hasChanged)
        {
            CalculateBoundaries();
            m_rectTransform.hasChanged = false;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if(m_elements.Count == 0)
        {
            return;
        }
        // Touching the list halts any slide or snap-back in progress.
        ChangeState(State.NONE);
    }

    public void OnBeginDrag(PointerEventData in_eventData)
    {
        if(m_elements.Count == 0)
        {
            return;
        }
        ChangeState(State.SCROLLING);
        m_dragChange = Vector2.zero;
        // The touch point is stored in the viewport's local space, so OnDrag can work out each
        // step from it.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(m_rectTransform, in_eventData.position, in_eventData.pressEventCamera, out m_touchPosition);
    }

    public void OnDrag(PointerEventData in_eventData)
    {
        if(m_elements.Count == 0)
        {
            return;
        }
        Vector2 currentTouchPosition = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(m_rectTransform, in_eventData.position, in_eventData.pressEventCamera, out currentTouchPosition);
        Vector2 change = currentTouchPosition - m_touchPosition;
        m_touchPosition = currentTouchPosition;
        // The last step is kept in m_dragChange and becomes the fling speed when the drag ends.
        Scroll(m_dragChange = GetScrollChange(change));
        m_timeLastDrag = Time.unscaledTime;
    }



    public void OnEndDrag(PointerEventData in_eventData)
    {
        if(m_elements.Count == 0)
        {
            return;
        }
        // A pause of half a second or more before release cancels the fling, so the list doesn't
        // slide off a stale speed.
        if((Time.unscaledTime - m_timeLastDrag) >= .5f)
        {
            m_dragChange = Vector2.zero;
        }
        m_edgeElasticForce = 1.0f;
        switch(m_direction)
        {
            case Direction.VERTICAL:
                // The bottom overshoot needs two row heights before a snap-back starts, but the
                // top only one.
                bool isAtBottom = CheckIsAtUpperBoundaryIndex(m_elements[0].index) && GetBottomDifference().y > m_elementSize.y * 2.0f;
                bool isAtTop = CheckIsAtLowerBoundaryIndex(m_elements[0].index) && GetTopDifference().y > m_elementSize.y;
                if(isAtBottom || isAtTop)
                {
                    LogUtils.WarningLog("UIRectScrollController : OnEndDrag : ChangeState(State.END_BOUNCE)");
                    ChangeState(State.END_BOUNCE);
                }
                else if(m_dragChange.y > k_minimumToSlideStop)
                {
                    m_deceleration = k_deceleration;
                    m_stopCondition = () => m_dragChange.y < 0 || CheckIsAtUpperBoundaryIndex(m_elements[0].index);
                    ChangeState(State.STOPPING);
                }
                else if(m_dragChange.y < -k_minimumToSlideStop)
                {
                    m_deceleration = -k_deceleration;
                    m_stopCondition = () => m_dragChange.y > 0 || CheckIsAtLowerBoundaryIndex(m_elements[0].index);
                    ChangeState(State.STOPPING);
                }
            break;
            default:
                m_stopCondition = () => true;
            break;
        }
    }

    /// <summary>
    /// Returns 1 for free movement. At an end, it returns 1 minus the overshoot distance over
    /// m_maxEdgeDistance, clamped to 0 to 1. For example, a distance of 50 with a maximum of 200
    /// gives 0.75. The bottom case applies only while dragging upward.
    /// </summary>
    private float GetElasticForce(Vector2 in_drag)
    {
        if(m_elements.Count == 0)
        {
            return 0.0f;
        }
        Vector3 topDifference = GetTopDifference();
        Vector3 bottomDifference = GetBottomDifference();
        if(topDifference.y > m_elementSize.y && CheckIsAtLowerBoundaryIndex(m_elements[0].index))
        {
            float distance = Vector3.Distance(m_topPosition, m_elements[0].rectTransform.position);
            return 1.0f - Mathf.Clamp01(distance / m_maxEdgeDistance);
        }
        if(in_drag.y > 0.0f && bottomDifference.y > m_elementSize.y && CheckIsAtUpperBoundaryIndex(m_elements[0].index))
        {
            float distance = Vector3.Distance(m_bottomPosition, m_elements[m_elements.Count -1].rectTransform.position);
            return 1.0f - Mathf.Clamp01(distance / m_maxEdgeDistance);
        }
        return 1.0f;
    }

	/// <summary>
	/// Returns true for a zero drag or an empty pool, or when the drag heads toward an end the
	/// index bounds have already reached.
	/// </summary>
	private bool CheckIsClamped(Vector2 in_drag)
	{
        if(in_drag == Vector2.zero || m_elements.Count == 0)
        {
            return true;
        }
		switch(m_direction)
        {
            case Direction.VERTICAL:
                if(in_drag.y > 0.0f)
                {
                    if(CheckIsAtUpperBoundaryIndex(m_elements[0].index))
                    {
                        return true;
                    }
                }
                else if(in_drag.y < 0.0f)
                {
                    if(CheckIsAtLowerBoundaryIndex(m_elements[0].index))
                    {
                        return true;
                    }
                }
            break;
        }
		return false;
	}

    private bool CheckIsAtLowerBoundaryIndex(int in_index)
    {
        return in_index <= m_minBoundaryIndex;
    }

    /// <summary>
    /// The first row is at the upper bound when the pool's last row reaches m_maxBoundaryIndex. For
    /// example, 52 - 11 gives a top index of 41.
    /// </summary>
    private bool CheckIsAtUpperBoundaryIndex(int in_index)
    {
        int shownElements = m_maxBoundaryIndex - m_elements.Count;
        return in_index >= shownElements;
    }

    private bool CheckBoundaryReached()
    {
        bool isAtBottom = CheckIsAtUpperBoundaryIndex(m_elements[0].index) && GetBottomDifference().y > m_elementSize.y;
        bool isAtTop = CheckIsAtLowerBoundaryIndex(m_elements[0].index) && GetTopDifference().y > m_elementSize.y;
        if(isAtBottom || isAtTop)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A positive y means the first row sits below the top marker. A world-space canvas compares
    /// both points in the main camera's screen space.
    /// </summary>
    private Vector3 GetTopDifference()
    {
        if(m_canvas.renderMode == RenderMode.WorldSpace)
        {
            Vector3 p1 = Camera.main.WorldToScreenPoint(m_topPosition);
            Vector3 p2 = Camera.main.WorldToScreenPoint(m_elements[0].rectTransform.position);
            return p1 - p2;
        }
        return m_topPosition - m_elements[0].rectTransform.position;
    }

    /// <summary>
    /// A positive y means the last row sits above the bottom marker, measured the same way as
    /// GetTopDifference.
    /// </summary>
    private Vector3 GetBottomDifference()
    {
        if(m_canvas.renderMode == RenderMode.WorldSpace)
        {
            Vector3 p1 = Camera.main.WorldToScreenPoint(m_bottomPosition);
            Vector3 p2 =  Camera.main.WorldToScreenPoint(m_elements[m_elements.Count -1].rectTransform.position);
            return p2 - p1;
        }
        return m_elements[m_elements.Count -1].rectTransform.position - m_bottomPosition;
    }

    private Vector2 GetScrollChange(Vector2 in_drag)
    {
        switch(m_direction)
        {
            case Direction.VERTICAL:
                // Only the vertical part of the movement is kept.
                return (in_drag.y * Vector2.up);
        }
        return Vector2.zero;
    }
}
