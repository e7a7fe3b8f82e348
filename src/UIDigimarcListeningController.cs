/*
 * Animates a row of listening dots taken from the children of ListeningDots. Each dot fades in an
 * endless yoyo loop. The first and third dots run in opposite phase over 0.6 seconds, and the
 * middle dot flickers twice as fast between 0.4 and 0.9 alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
  
public class UIDigimarcListeningController : MonoBehaviour
{
  private const string k_dotsParentName = "ListeningDots";
  private const int k_dotCount  = 3;
  private const float k_tweenTime = 0.6f;
  
  private Image [] m_dots;
  
  private void Awake()
  {
    Transform dots = gameObject.FindComponentFromChildObject<Transform>(k_dotsParentName).GetValueOrDefault(null);
    // The array is sized from the actual child count, but the animation indexes dots 0 to 2, so at
    // least three children are needed. Any extra dots are only killed, never animated.
    m_dots = new Image[dots.childCount];

    for(int i = 0; i < m_dots.Length; ++i)
    {
      Image dot    = dots.GetChild(i).GetComponent<Image>();      
      m_dots[i]    = dot;
    }
  }

  private void Start()
  {
    RestartAndPlayAnimation();
  }

  private void KillDotTweens()
  {
    for(int i = 0; i < m_dots.Length; ++i)
    {
      m_dots[i].DOKill();
    }
  }  

  public void RestartAndPlayAnimation()
  {
    // Killing first prevents a restart from stacking a second infinite loop on each dot.
    KillDotTweens();

    m_dots[0].color = m_dots[0].color.SetAlpha(0.0f);
    m_dots[0].DOFade(1.0f, k_tweenTime).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);

    m_dots[1].color = m_dots[1].color.SetAlpha(0.4f);
    m_dots[1].DOFade(0.9f, 0.3f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);

    m_dots[2].color = m_dots[2].color.SetAlpha(1.0f);
    m_dots[2].DOFade(0.0f, k_tweenTime).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
  }

  public void Stop()
  {
    KillDotTweens();
  }

}
