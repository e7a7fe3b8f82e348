/*
 * Animates a social-challenge score gain: a floating score label fades in at a given point, flies
 * to the bar's text and shrinks, then the bar fills from its current progress to the new one.
 * Optional effect fill rects fill first in a staggered cascade, and the main bar catches up.
 * Particles follow the fill edge, and god rays scale in once the bar reaches full. Child objects
 * are found by name on awake, and ResetEffects clears the cascade and glow so the ceremony can run
 * again.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISocialChallengeProgressBar : UIProgressBar {

  private const string k_floatingScoreGOName = "FloatingScoreText";
  private const string k_progressBarParticles = "ProgressBarParticles";
  private const string k_progressGodRays = "ProgressGodRay";
  private const string k_targetScoreText = "TargetScoreText";
  private const string k_currentScoreText = "CurrentScoreText";
  private const string k_currentScoreMarker = "CurrentScoreMarker";

  private const float k_progressBarTweenTime = 1f;
  private const float k_scoreTweenTime = 0.75f;
  private const float k_floatingTextTweenTime = 0.2f;

  private const float k_glowScaleTweenTime = 0.3f;

  private const float k_fixedZDepth = -2f;

  /// <summary>
  /// Filled by SetRectProgress through their anchorMax, so each rect needs anchors that can stretch
  /// along the fill axis.
  /// </summary>
  [Tooltip("Array of fill rects that will fill before the main rect")]
  public RectTransform[] m_effectFillRects;

  private ParticleSystem m_progressBarParticles;
  private TMP_Text m_floatingScoreText;

  private GodRay m_progressGodRays;
  /// <summary>
  /// Set once the bar reaches 1 so the god-ray scale-in runs only once; only ResetEffects clears
  /// it.
  /// </summary>
  private bool m_progressGlowing;

  private TMP_Text m_targetScoreText;
  private TMP_Text m_currentScoreText;

  private RectTransform m_currentScoreMaker;

  protected override void OnAwake() {
    FindRefs();
    ResetEffects();
  }

  /// <summary>
  /// Also hides each effect at start: the floating text gets alpha 0, the god rays scale 0, and the
  /// particles are stopped.
  /// </summary>
  private void FindRefs() {
    m_floatingScoreText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_floatingScoreGOName).GetValue();
    m_floatingScoreText.color = new Color(1f, 1f, 1f, 0f);

    m_targetScoreText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_targetScoreText).GetValue();

    m_currentScoreText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_currentScoreText).GetValue();

    m_progressGodRays = GameObjectUtils.FindComponentFromChildObject<GodRay>(gameObject, k_progressGodRays).GetValue();
    m_progressGodRays.transform.localScale = Vector3.zero;

    m_progressBarParticles = GameObjectUtils.FindComponentFromChildObject<ParticleSystem>(gameObject, k_progressBarParticles).GetValue();
    m_progressBarParticles.Stop();

    m_currentScoreMaker = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_currentScoreMarker).GetValue();
  }

  /// <summary>
  /// Converts the added score into a bar fraction of the current target. For example, progress 0.5
  /// with target 1000 and score 200 gives (500 + 200) / 1000 = 0.7. The result can pass 1; the fill
  /// tweens clamp it.
  /// </summary>
  private void TranslateFloatingText(int in_score, Vector3 in_startingPos, System.Action in_completeAction = null) {
    float targetScore = AppSingleton<SocialChallengeSystem>.GetInstance().GetCurrentTargetScore();
    float endProgress = ((GetProgress() * targetScore) + in_score) / targetScore;

    m_floatingScoreText.text = in_score.ToString("n0");
    m_floatingScoreText.transform.position = in_startingPos;
    m_floatingScoreText.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
    // The flight ends at the bar's own text, captured before the tweens start.
    Vector3 endPos = m_text.transform.position;

    // The text fades in over 0.2s. Then it moves and shrinks over 0.75s. Its fade-out is delayed
    // 0.55s so it finishes as the move ends, and the bar fill starts when the move completes.
    DOTween.To(() => { return m_floatingScoreText.color.a; }, x => { m_floatingScoreText.color = new Color(1f, 1f, 1f, x); }, 1f, k_floatingTextTweenTime)
      .OnComplete(() => {
        m_floatingScoreText.transform.DOMove(endPos, k_scoreTweenTime).OnComplete(() => { UpdateProgressBar(endProgress, in_completeAction); });
        m_floatingScoreText.transform.DOScale(0.0001f, k_scoreTweenTime);

        DOTween.To(() => { return m_floatingScoreText.color.a; }, x => { m_floatingScoreText.color = new Color(1f, 1f, 1f, x); }, 0f, k_floatingTextTweenTime).SetDelay(k_scoreTweenTime - k_floatingTextTweenTime);
      });
  }

  /// <summary>
  /// Every tween here ends at one second. With N effect rects, the step is 1/(N+1). Rect i starts
  /// at i/(N+1) and runs 1 - i/(N+1). The main bar starts at N/(N+1) and runs 1/(N+1). For N = 2,
  /// the rects start at 0 and 1/3, and the main bar runs from 2/3 to 1.
  /// </summary>
  private void UpdateProgressBar(float in_targetProgress, System.Action in_completeAction = null) {
    float currentProgress = GetProgress();

    float targetScore = AppSingleton<SocialChallengeSystem>.GetInstance().GetCurrentTargetScore();

    m_targetScoreText.text = string.Format("{0:n0}", targetScore);

    m_progressBarParticles.Play();

    float delayAmount = 0;
    float progressTimeMod = 1;

    if (m_effectFillRects != null) {
      delayAmount = 1f / (m_effectFillRects.Length + 1); // Plus one to account for the main bar    
      float tempDelayAmount = 0;

      for (int i = 0; i < m_effectFillRects.Length; i++) {
        // Copies the loop index so each tween's closure keeps its own rect.
        int index = i;

        progressTimeMod = 1 - tempDelayAmount;

        DOTween.To((progress) => { SetRectProgress(m_effectFillRects[index], Mathf.Clamp01(progress)); }, currentProgress, in_targetProgress, progressTimeMod)
            .SetEase(Ease.InOutCubic)
            .SetDelay(tempDelayAmount);

        tempDelayAmount += delayAmount;
      }

      // Hands the accumulated delay, N/(N+1), to the main bar.
      delayAmount = tempDelayAmount;
    }

    DOTween.To((progress) => {
      // Uses the unclamped value, so overshoot shows past the target; progress 1.2 against 1000
      // reads 1,200.
      m_currentScoreText.text = string.Format("{0:n0}", targetScore * progress);
      progress = Mathf.Clamp01(progress);
      SetProgress(progress);

      // Keeps the particles at the fill rect's position while the bar moves.
      m_progressBarParticles.transform.position = m_fillRect.transform.position;

      if (progress >= 1f && !m_progressGlowing) {
        m_progressGodRays.transform.DOScale(1f, k_glowScaleTweenTime).OnComplete(() => { m_progressGodRays.enabled = true; });
        m_progressGlowing = true;
      }
    }, currentProgress, in_targetProgress, 1f - delayAmount).OnComplete(() => {
      m_progressBarParticles.Stop();
      in_completeAction?.Invoke();
      ;
    }).SetEase(Ease.InOutCubic).SetDelay(delayAmount);
  }

  /// <summary>
  /// Only anchorMax changes, and only for horizontal or vertical fill; any other style leaves the
  /// rect untouched.
  /// </summary>
  private void SetRectProgress(RectTransform in_rect, float in_progress) {
    Vector2 anchorMax = in_rect.anchorMax;
    switch (m_fillStyle) {
      case FillStyle.HORIZONTAL:
        anchorMax.x = in_progress;
        anchorMax.y = 1;
        break;
      case FillStyle.VERTICAL:
        anchorMax.x = 1;
        anchorMax.y = in_progress;
        break;
      default:
        break;
    }
    in_rect.anchorMax = anchorMax;
  }

  public void SetScoreTexts(int in_currentScore, int in_targetScore) {
    m_currentScoreText.text = string.Format("{0:n0}", in_currentScore);
    m_targetScoreText.text = string.Format("{0:n0}", in_targetScore);
  }

  public void BeginProgressCeremony(int in_score, Vector3 in_startingPos, System.Action in_completeAction = null) {
    TranslateFloatingText(in_score, in_startingPos, in_completeAction);
  }

  public override void SetProgress(float in_progress) {
    in_progress = Mathf.Clamp01(in_progress);
    base.SetProgress(in_progress);
    // Moves the marker only vertically, whatever the fill style, and keeps its horizontal anchors.
    m_currentScoreMaker.anchorMin = new Vector2(m_currentScoreMaker.anchorMin.x, in_progress);
    m_currentScoreMaker.anchorMax = new Vector2(m_currentScoreMaker.anchorMax.x, in_progress);
  }

  public void ResetEffects() {
    if (m_effectFillRects != null) {
      for (int i = 0; i < m_effectFillRects.Length; i++) {
        SetRectProgress(m_effectFillRects[i], 0);
      }
    }
    m_progressGlowing = false;
    m_progressGodRays.transform.localScale = Vector3.zero;
    m_progressGodRays.enabled = false;
  }
}
