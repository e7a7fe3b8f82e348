/*
 * Scrolls a ScrollRect smoothly to a grid item. ScrollToItem turns an item index into a normalized
 * position using the cell size and how far the content extends past the viewport. ScrollToPosition
 * records the start and target positions, and Update interpolates between them each frame until
 * the parameter reaches 1, then sets the target exactly. The axis is fixed in Awake from whether
 * the ScrollRect scrolls vertically.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent( typeof( RectTransform ) )]
[RequireComponent( typeof( ScrollRect ) )]
[RequireComponent( typeof( GridLayoutGroup ) )]
public class UIRectScroll : MonoBehaviour
{
	public enum Direction
	{
		HORIZONTAL,
		VERTICAL
	}

	[Tooltip( "Animate scroll duration" )]
	public float m_animateTime = 0.0f;

	/// <summary>
	/// Sets how fast the interpolation parameter grows per unit of delta time; at 2.0 a scroll
	/// takes about half a second.
	/// </summary>
	public float k_scrollSpeed = 2.0f;

	private bool m_isScrolling = false;
	private Vector3 m_scrollTo = Vector3.zero;
	private Vector3 m_startPosition = Vector3.zero;
	private Direction m_direction;

	//Cached
	private ScrollRect m_scrollRect;
	private GridLayoutGroup m_grid;
	private RectTransform m_rectTransform;

	void Awake()
	{
		m_scrollRect = GetComponent<ScrollRect>();
		m_grid = GetComponentInChildren<GridLayoutGroup>();
		m_rectTransform = GetComponent<RectTransform>();
		m_direction = m_scrollRect.vertical ? Direction.VERTICAL : Direction.HORIZONTAL;
	}

	public void ScrollToItem( int in_value )
	{
		// With no children, it scrolls to normalized 0 without the vertical inversion.
		if( transform.childCount == 0 )
		{
			ScrollToPosition( 0.0f );
			return;
		}

		float contentSizeMinusParent = 0.0f;
		float cellSize = 0.0f;
		switch( m_direction )
		{
			case Direction.VERTICAL:
				cellSize = m_grid.cellSize.y;
				contentSizeMinusParent = m_scrollRect.content.sizeDelta.y - m_rectTransform.sizeDelta.y;
				break;
			case Direction.HORIZONTAL:
				cellSize = m_grid.cellSize.x;
				contentSizeMinusParent = m_scrollRect.content.sizeDelta.x - m_rectTransform.sizeDelta.x;
				break;
		}

		// Example: a cell of 100, content of 1100 and viewport of 600 give p = 100 / 500 = 0.2, so
		// item 3 maps to 0.6, and vertical mode turns that into 0.4.
		float p = cellSize / contentSizeMinusParent;
		float pos = p * in_value;

		//	Set for y as the content is rendered from the top down but scroll 0 is at the buttom of the screen ( requires inverted value ).
		//	Horizontal scroll 0 is already at the left, so it is not inverted.
		pos = ( m_direction == Direction.VERTICAL ) ? 1.0f - Mathf.Clamp01( pos ) : Mathf.Clamp01( pos );

		ScrollToPosition( pos );
	}

	void ScrollToPosition( float in_value )
	{
		switch( m_direction )
		{
			case Direction.VERTICAL:
				m_startPosition.y = m_scrollRect.verticalNormalizedPosition;
				m_scrollTo.y = in_value;
				break;
			case Direction.HORIZONTAL:
				m_startPosition.x = m_scrollRect.horizontalNormalizedPosition;
				m_scrollTo.x = in_value;
				break;
		}

		// m_animateTime is reused as the lerp parameter and reset to 0 here. A new call during a
		// scroll restarts the animation from the current position.
		m_isScrolling = true;
		m_animateTime = 0.0f;
	}

	/// <summary>
	/// Resets only the vertical axis; 1 is the top.
	/// </summary>
	public void ResetScrollPosition()
	{
		m_scrollRect.verticalNormalizedPosition = 1.0f;
	}

	private void Update()
	{
		if( m_isScrolling )
		{
			float animateSpeed = k_scrollSpeed;
			if( m_animateTime < 1.0f )
			{
				switch( m_direction )
				{
					case Direction.VERTICAL:
						m_scrollRect.verticalNormalizedPosition = Vector3.Lerp( m_startPosition, m_scrollTo, m_animateTime ).y;
						break;
					case Direction.HORIZONTAL:
						m_scrollRect.horizontalNormalizedPosition = Vector3.Lerp( m_startPosition, m_scrollTo, m_animateTime ).x;
						break;
				}
				m_animateTime += animateSpeed * Time.getDeltaTime( Time.Channel.APP );
			}
			else
			{
				// The last lerp step can stop short of the target, so the final frame sets the
				// target exactly before stopping.
				switch( m_direction )
				{
					case Direction.VERTICAL:
						m_scrollRect.verticalNormalizedPosition = m_scrollTo.y;
						break;
					case Direction.HORIZONTAL:
						m_scrollRect.horizontalNormalizedPosition = m_scrollTo.x;
						break;
				}
				m_isScrolling = false;
			}
		}
	}
}
