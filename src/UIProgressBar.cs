/*
 * Shows progress by setting one axis of the fill rect's anchorMax to the clamped value and keeping
 * the other axis at 1. TweenToProgress animates that value with DOTween, and subclasses can hook
 * Awake through OnAwake or override SetProgress.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	public enum FillStyle
	{
		HORIZONTAL,
		VERTICAL
	}

	[Tooltip("How the progress bar fills")]
	public FillStyle m_fillStyle = FillStyle.HORIZONTAL;

	[Tooltip("Rect transform that will be scaled with progress")]
	public RectTransform m_fillRect;

	[Tooltip("Rect transform that the FillRect will be scaled to fit")]
	public RectTransform m_backingRect;

	[Tooltip("Optional Text component")]
	public TMP_Text m_text;

	private const string k_backing = "Backing";
	private const string k_fill = "Fill";
	private const string k_text = "Text";

	protected float m_progress = 0.0f;

	private void Awake()
	{
		OnAwake();
	}

	protected virtual void OnAwake()
	{

	}

	public void SetText( string in_msg )
	{
		if( m_text != null )
		{
			m_text.text = in_msg;
		}
		else
		{
			// A missing text reference only logs a warning and does nothing else.
			LogUtils.WarningLog( string.Format( "{0}::SetText - No Text reference found", GetType() ) );
		}
	}

	public void TweenToProgress( float in_startProgress, float in_endProgress, float in_duration, float in_delay = 0.0f, Action in_completeAction = null )
	{
		// Each tween update passes through SetProgress. InOutCubic is symmetric, so tweening 0 to
		// 1 over 2 seconds gives 0.5 at about 1 second.
		DOTween.To( x =>
		{
			SetProgress( Mathf.Clamp01( x ) );
		}, in_startProgress, in_endProgress, in_duration ).SetDelay( in_delay ).OnComplete( () =>
		  {
			  if( in_completeAction != null )
			  {
				  in_completeAction();
			  }
		  } ).SetEase( Ease.InOutCubic );
	}

	public virtual void SetProgress( float in_progress )
	{
		m_progress = Mathf.Clamp01( in_progress );

		// Only anchorMax changes. With anchorMin at the origin and zero offsets, a horizontal
		// progress of 0.25 fills a quarter of the parent's width.
		Vector2 size = m_fillRect.anchorMax;
		switch( m_fillStyle )
		{
			case FillStyle.HORIZONTAL:
				size.x = m_progress;
				size.y = 1.0f;
				break;
			case FillStyle.VERTICAL:
				size.x = 1.0f;
				size.y = m_progress;
				break;
		}

		m_fillRect.anchorMax = size;
	}

	/// <summary>
	/// Returns the last clamped value, not the value currently being animated.
	/// </summary>
	public float GetProgress()
	{
		return m_progress;
	}
}
