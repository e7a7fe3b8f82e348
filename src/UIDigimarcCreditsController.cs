/*
 * Scrolls a child credits image upward in an endless linear loop. The image starts 0.8 of its
 * height below its origin and its anchored Y tweens to 1.5 of its height over ten seconds. It then
 * snaps back and repeats until StopCredits kills the tween.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class UIDigimarcCreditsController : MonoBehaviour 
{	
  private const string k_scollImageName = "CreditsScrollingImage";
  private const float k_tweenTime       = 10.0f;

  private RectTransform m_scrollingCredits;
  private float m_startingY;
  private float m_endY;

  private void Awake()
  {
    m_scrollingCredits = gameObject.FindComponentFromChildObject<RectTransform>(k_scollImageName).GetValueOrDefault(null);
  }

  private void Start()
  {
    // The positions are read once from the image height, so an image 1000 tall runs from -800 to
    // 1500.
    m_startingY = m_scrollingCredits.rect.height * -0.8f;
    m_endY = m_scrollingCredits.rect.height * 1.5f;
    ResetAndPlay();
  }

  private void MoveCreditsToStartPosition()
  {    
    m_scrollingCredits.localPosition = new Vector3(m_scrollingCredits.localPosition.x, m_startingY, 0);
  }

  private void RollCredits()
  {    
    // The completion callback resets the position and calls RollCredits again, and that forms the
    // loop.
    m_scrollingCredits.DOAnchorPosY(m_endY, k_tweenTime).OnComplete(() => {
      StopCredits();
      MoveCreditsToStartPosition();
      RollCredits();
    }).SetEase(Ease.Linear);
  }

  private void OnDestroy()
  {
    StopCredits();    
  }

  public void StopCredits()
  {
    m_scrollingCredits.DOKill();
  }

  public void ResetAndPlay()
  {
    StopCredits();
    MoveCreditsToStartPosition();
    RollCredits();
  }
}
