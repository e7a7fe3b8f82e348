/*
 * Slides the level's upper HUD panels (score and premium on the right, objective on the left)
 * between on-screen and off-screen Y positions with DOTween. OnAwake finds the panel rects and
 * their controllers, and Start then derives each panel's on and off positions from the overlay
 * canvas. Each side keeps one state, and public Show/Hide calls only start tweens when that state
 * actually changes. The remaining public methods pass calls on to the objective and score
 * controllers found in OnAwake.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class UILevelHUDController : SceneSingleton<UILevelHUDController>
{
	public enum UpperRightHUDState
	{
		NONE,
		SCORE,
		PREMIUM
	};
	
	public enum UpperLeftHUDState
	{
		NONE,
		OBJECTIVE
	}

	private const string k_premiumHUDName 		= "PremiumHUDBar";
	private const string k_scoreHUDName   		= "ScoreHUD";
	private const string k_overlayCanvasName 	= "LevelHUDCanvas";
	private const string k_objectiveHUDName		= "ObjHUDRoot";

	private const float k_moveDuration = 0.3f;
	private const float k_panelWidthBloater = 1.05f;

	/// <summary>
	/// Panel rects are found by child name in OnAwake and are expected to exist before Start reads
	/// their anchors and sizes.
	/// </summary>
	private RectTransform m_premiumHUDRect;
	private RectTransform m_scoreHUDRect;
	private RectTransform m_objectiveHUDRect;
	/// <summary>
	/// On/off Y values are local positions measured from the canvas centre, filled once in Start
	/// and reused by every tween.
	/// </summary>
	private float m_scoreOnY;
	private float m_scoreOffY;
	private float m_premiumOnY;
	private float m_premiumOffY;

	private float m_objectiveOnY;
	private float m_objectiveOffY;

	private UpperRightHUDState m_upperRightState = UpperRightHUDState.NONE;
	private UpperLeftHUDState m_upperLeftState = UpperLeftHUDState.NONE;

	/// <summary>
	/// Held so a new state change can complete a running slide and OnRelease can kill it.
	/// </summary>
	private Tweener m_premTween = null;
	private Tweener m_scoreTween = null;

	private Tweener m_objectiveTween = null;

	private ObjectiveHUDController m_objectiveController = null;
	private UIScoreHUD m_scoreController = null;

	public override void OnAwake()
	{
		m_premiumHUDRect = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_premiumHUDName).GetValueOrDefault();		
		m_scoreHUDRect = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_scoreHUDName).GetValueOrDefault();
		m_objectiveHUDRect = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_objectiveHUDName).GetValueOrDefault();
		
		m_objectiveController = m_objectiveHUDRect.GetComponent<ObjectiveHUDController>();
		
		m_scoreController = m_scoreHUDRect.GetComponent<UIScoreHUD>();
	}
	
	void Start()
	{
		// Calculate where things should be
		Canvas overlayCanvas = GameObjectUtils.FindComponentFromChildObject<Canvas>(gameObject, k_overlayCanvasName).GetValueOrDefault();
		RectTransform canvasRect = overlayCanvas.GetComponent<RectTransform>();
		
		float rectHalfH = canvasRect.rect.height * 0.5f;

		// The ratio is the vertical midpoint of the panel's anchors, e.g. anchors 0.8 to 1.0 give
		// 1.0 - 0.1 = 0.9, so on a 1000-high canvas onY = 900 - 500 = 400.
		float scoreOnHeightRatio = m_scoreHUDRect.anchorMax.y - ((m_scoreHUDRect.anchorMax.y - m_scoreHUDRect.anchorMin.y))*0.5f;
		m_scoreOnY = canvasRect.rect.height * scoreOnHeightRatio - rectHalfH;
		// Off position is past the top edge by 1.05 times the panel width, e.g. half-height 500
		// and width 300 give 500 + 315 = 815.
		m_scoreOffY = rectHalfH + m_scoreHUDRect.rect.width * k_panelWidthBloater;

		// Premium's on position is the canvas's top edge itself rather than an anchor midpoint.
		m_premiumOnY = rectHalfH;
		m_premiumOffY = rectHalfH + m_premiumHUDRect.rect.width * k_panelWidthBloater;

		float objectiveOnHeightRatio = m_objectiveHUDRect.anchorMax.y - ((m_objectiveHUDRect.anchorMax.y - m_objectiveHUDRect.anchorMin.y))*0.5f;
		m_objectiveOnY = canvasRect.rect.height * objectiveOnHeightRatio - rectHalfH;
		m_objectiveOffY = rectHalfH + m_objectiveHUDRect.rect.width * k_panelWidthBloater;
	}

	public override void OnRelease()
	{
		// Kills any tween still running when the singleton is released, so that none keeps driving
		// these rects afterwards.
		if(m_premTween != null)
		{
			m_premTween.Kill();
		}
		if(m_scoreTween != null)
		{
			m_scoreTween.Kill();
		}
		if(m_objectiveTween != null)
		{
			m_objectiveTween.Kill();
		}
	}
	
	private void ChangeUpperRightState(UpperRightHUDState in_state)
	{
		if(in_state == m_upperRightState)
		{
			return;
		}

		m_upperRightState = in_state;
		
		// Running slides are completed first, so the next tween starts from a settled position.
		if(m_premTween != null)
		{
			m_premTween.Complete();
		}

		if(m_scoreTween != null)
		{
			m_scoreTween.Complete();
		}

		switch(m_upperRightState)
		{
			case UpperRightHUDState.NONE:

				// Move both off screen
				m_scoreTween = m_scoreHUDRect.DOLocalMoveY(m_scoreOffY,k_moveDuration).SetEase(Ease.InBack).SetUpdate(true);
				m_premTween = m_premiumHUDRect.DOLocalMoveY(m_premiumOffY,k_moveDuration).SetEase(Ease.InBack).SetUpdate(true);

				break;

			case UpperRightHUDState.SCORE:

				// Premium slides off with InBack, and only in its OnComplete does score slide on
				// with OutBack, so the two panels never share the corner.
				m_premTween = m_premiumHUDRect.DOLocalMoveY(m_premiumOffY,k_moveDuration).SetEase(Ease.InBack).SetUpdate(true).OnComplete(
				()=>{							m_scoreTween = m_scoreHUDRect.DOLocalMoveY(m_scoreOnY,k_moveDuration).SetEase(Ease.OutBack).SetUpdate(true);	});

				break;
			
			case UpperRightHUDState.PREMIUM:

				// This mirrors the SCORE case: score leaves first, and premium enters once that
				// slide finishes.
				m_scoreTween = m_scoreHUDRect.DOLocalMoveY(m_scoreOffY,k_moveDuration).SetEase(Ease.InBack).SetUpdate(true).OnComplete(
				()=>{							m_premTween = m_premiumHUDRect.DOLocalMoveY(m_premiumOnY,k_moveDuration).SetEase(Ease.OutBack).SetUpdate(true);	});
				
				break;
		}
	}

	private void ChangeUpperLeftState(UpperLeftHUDState in_state)
	{
		if(in_state == m_upperLeftState)
		{
			return;
		}
		
		m_upperLeftState = in_state;
		
		if(m_objectiveTween != null)
		{
			m_objectiveTween.Complete();
		}
		
		switch(m_upperLeftState)
		{
		case UpperLeftHUDState.NONE:

			// Hide the thing
			m_objectiveTween = m_objectiveHUDRect.DOLocalMoveY(m_objectiveOffY,k_moveDuration).SetEase(Ease.InBack).SetUpdate(true).OnComplete( ()=>{
				m_objectiveController.HideHUD();
			});
			
			break;
		
		case UpperLeftHUDState.OBJECTIVE:
			
			m_objectiveTween = m_objectiveHUDRect.DOLocalMoveY(m_objectiveOnY,k_moveDuration).SetEase(Ease.OutBack).SetUpdate(true);
			
			break;
		}
	}

	public void ShowObjectiveHUD()
	{
		ChangeUpperLeftState(UpperLeftHUDState.OBJECTIVE);
	}

	public void HideObjectiveHUD()
	{
		ChangeUpperLeftState(UpperLeftHUDState.NONE);
	}

	public void ShowPremiumHUD()
	{
        ChangeUpperRightState(UpperRightHUDState.PREMIUM);
	}

	public void ShowScoreHUD()
	{
		ChangeUpperRightState(UpperRightHUDState.SCORE);
	}

	/// <summary>
	/// Hides all the upper hud pieces, including score, premium, and objectives.
	/// </summary>
	public void HideUpperHUD()
	{
		// Each side checks its own state, so either half may already be hidden and is then left
		// alone.
		ChangeUpperRightState(UpperRightHUDState.NONE);
		ChangeUpperLeftState(UpperLeftHUDState.NONE);
	}

	public void ObjectiveActivated(Vector3 in_position)
	{
		m_objectiveController.ObjectiveActivated(in_position);
	}

	public bool AreAllCollectionCeremoniesComplete()
	{
		return m_objectiveController.AreAllCollectionCeremoniesComplete();
	}

	public float GetIconFlyTime()
	{
		return m_objectiveController.GetIconFlyTime();
	}

	public void SetProgressBarScore(bool in_forNextRoom = false)
	{
		m_scoreController.SetProgressBarScore(in_forNextRoom);
	}
}
