/*
 * Shows a turns counter near the current launchable. It has a radial fill for the share of turns
 * left, a text label with the count, a scale pulse when turns change, and a fade in or out that
 * follows game state. OnAwake caches the child UI parts and starts fully transparent.
 * InitTurnsDisplay must then bind a TurnsController and a BirdController before Update does any
 * work. Update repositions the indicator, refreshes the label and chooses Show or Hide. A
 * room-complete event hides it until Reset.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class TurnsIndicatorController : SceneSingleton<TurnsIndicatorController>
{
    const float k_turnsIncreasePulseDuration = 0.25f;
    const float k_indicatorFadeTime = 0.25f;
    const string k_rageFillBaseName = "RageIconFront";

    TurnsController m_turnsController;

    Transform m_birdTransform;
    Transform m_baseTransform;
    Transform m_canvasTransform;
    BirdController m_birdController;

    Image m_radialFill;
    UISpriteSetter m_radialFillSpriteSetter;
    CanvasGroup m_canvasGroup;
    TMP_Text m_textLabel;

    Vector3 m_initialCanvasScale;
    Vector3 m_canvasIncreaseScale;

    Tweener m_turnsIncreasePulse;
    Tweener m_fadeIndicator;

    bool m_isInitialised = false;

    /// <summary>
    /// Holds the last requested direction, which is true after Show. Update calls Show or Hide on
    /// every frame, so a new fade starts only when the direction changes.
    /// </summary>
    bool m_fadingIndicatorIn = false;

    bool m_roomComplete = false;

    public override void OnAwake()
    {
        Transform radialFill  = transform.FindChild("Canvas/RageBG/RageFill");
        Transform turnsLabel = transform.FindChild("Canvas/RageBG/RageFill/Label");

        m_canvasTransform   = transform.FindChild("Canvas");

        m_initialCanvasScale = m_canvasTransform.GetComponent<RectTransform>().localScale;
        // Each turns change snaps the canvas to twice its resting scale, then tweens it back over
        // 0.25 s.
        m_canvasIncreaseScale = m_initialCanvasScale * 2;

        m_radialFill  = radialFill.GetComponent<Image>();
        m_textLabel   = turnsLabel.GetComponent<TMP_Text>();
        m_radialFillSpriteSetter = radialFill.GetComponent<UISpriteSetter>();

        Transform canvas    = transform.FindChild("Canvas");

        m_canvasGroup = canvas.GetComponent<CanvasGroup>();
        m_canvasGroup.alpha = 0.0f;
    }

    void Start()
    {
        AppSingleton<ObjectiveSystem>.GetInstance().OnRoomComplete += OnRoomComplete;
    }

    private void OnRoomComplete(int in_roomNum)
    {
        Hide();
        m_roomComplete = true;
    }

    public void InitTurnsDisplay (TurnsController in_turnsController, BirdController in_birdController) 
    {
        m_turnsController = in_turnsController;
        m_turnsController.PerformReset();
        m_turnsController.OnTurnsChanged += () => OnTurnsChanged();

        m_baseTransform = transform.parent;
        m_birdTransform = SceneSingleton<LauncherSystem>.GetInstance().GetCurrentLaunchable().GetValue().transform;

        m_birdController = in_birdController;

        // The sprite name is the base name followed by the launchable object's name.
        m_radialFillSpriteSetter.SetSprite(string.Format(k_rageFillBaseName + "{0}",  m_birdTransform.gameObject.name));
        m_radialFill.fillAmount = 1;

        UpdateView();

        m_isInitialised = true;
    }

    public void HandleAutomaticPositioning()
    {
        float distance      = (Camera.main.transform.position - m_birdTransform.position).magnitude;

        // Maps camera distance linearly, with 20 giving 0, 23 giving 0.5 and 26 giving 1. The
        // value is not clamped, so other distances fall outside 0 to 1. At distance 23 the base
        // drops by 1 unit.
        float targetTime    = (distance - 20f) / (26f - 20f);

        Vector3 offset      = Vector3.one * targetTime;
        
        // The launchable is projected to the screen and raised by 5% of the screen height. It is
        // then projected back at the same depth that WorldToScreenPoint returned in z, and x is
        // reset to the launchable's own x.
        Vector3 screenPos   = Camera.main.WorldToScreenPoint(m_birdTransform.position);
        screenPos.y += Screen.height * 0.05f;
        Vector3 basePos     = Camera.main.ScreenToWorldPoint(screenPos);
        basePos.x = m_birdTransform.position.x;
        basePos.y -= offset.y * 2;
        m_baseTransform.localPosition = basePos;
    }

    void PlayTurnsChangedAnimation()
    {
        if (m_turnsIncreasePulse != null)
        {
            // Kill(true) finishes any running pulse before a new one starts, so a quick series of
            // changes restarts from the enlarged scale.
            m_turnsIncreasePulse.Kill(true);
        }

        m_canvasTransform.localScale = m_canvasIncreaseScale;
        // SetUpdate(true) makes the tween ignore Time.timeScale, so the pulse still plays while
        // the game is paused.
        m_turnsIncreasePulse = m_canvasTransform.DOScale(m_initialCanvasScale, k_turnsIncreasePulseDuration).SetUpdate(true).SetEase(Ease.OutQuad).OnComplete(()=>{
            m_turnsIncreasePulse = null;
        });
    }

    void Update()
    {
        if (m_isInitialised)
        {
            HandleAutomaticPositioning();

            UpdateLabel();
            BirdController.State currentState = m_birdController.GetCurrentState();

            // The indicator shows only while the aiming system is not aiming, the bird is in
            // AIMING or RUNNING, the room is not complete, the room card is hidden and the powerup
            // panel is not ACTIVE. Every other case hides it.
            if (!SceneSingleton<AimingSystem>.GetInstance().IsAiming() && (currentState == BirdController.State.AIMING || currentState == BirdController.State.RUNNING))
		    {
                if (!m_roomComplete && !SceneSingleton<UIRoomCard>.GetInstance().IsShowing() && SceneSingleton<UIPowerupPurchasePanelController>.GetInstance().GetShowState() != UIPowerupPurchasePanelController.ShowState.ACTIVE)
                {
				    Show();
                }
                else
                {
                    Hide();
                }
		    }
		    else
		    {
                Hide();
		    }
        }
    }

    public void OnTurnsChanged()
    {
        PlayTurnsChangedAnimation();
        UpdateRadial();
    }

    public void UpdateRadial()
    {
        float turnsLeft = m_turnsController.GetTurnsLeftAsPercentage();
        // The percentage runs from 0 to 100, so 40 becomes a fill of 0.4.
        m_radialFill.fillAmount = turnsLeft/100;
    }

    void UpdateView()
    {
        UpdateRadial();
        UpdateLabel();
    }

    void UpdateLabel()
    {
        string numberText = string.Format ("{0}", m_turnsController.GetTurnsLeft());
        m_textLabel.text = numberText;
    }

    public Transform GetBaseParentTransform()
    {
        return m_baseTransform;
    }

    public void Reset()
    {
        // Empties the fill and stops Update's work until InitTurnsDisplay runs again. Clearing
        // m_roomComplete lets the indicator show in the next room.
        m_radialFill.fillAmount = 0;
        m_isInitialised = false;
        m_roomComplete = false;
    }

    public void Show()
    {
        if (m_fadingIndicatorIn)
        {
            return;
        }

        if (m_fadeIndicator != null)
        {
            // A running fade-out is completed to alpha 0 first, so the fade-in always runs the
            // full 0.25 s from transparent.
            m_fadeIndicator.Kill(true);
        }

        // Runs on the normal update, independent of time scale, like the pulse.
        m_fadeIndicator = m_canvasGroup.DOFade(1.0f, k_indicatorFadeTime).SetUpdate(UpdateType.Normal, true);
        m_fadingIndicatorIn = true;
    }

    public void Hide()
    {
        if (!m_fadingIndicatorIn)
        {
            return;
        }

        if (m_fadeIndicator != null)
        {
            // A running fade-in is completed to full alpha first, so the fade-out always starts
            // from opaque.
            m_fadeIndicator.Kill(true);
        }

        m_fadeIndicator = m_canvasGroup.DOFade(0.0f, k_indicatorFadeTime).SetUpdate(UpdateType.Normal, true);
        m_fadingIndicatorIn = false;
    }

    public override void OnRelease()
    {
        if (m_turnsIncreasePulse != null)
        {
            // Kill(false) stops the pulse where it is, without completing it.
            m_turnsIncreasePulse.Kill(false);
        }

        // Unsubscribes only when the objective system instance exists, since removing the handler
        // from a null instance would throw.
        if (AppSingleton<ObjectiveSystem>.GetInstance() != null)
        {
            AppSingleton<ObjectiveSystem>.GetInstance().OnRoomComplete -= OnRoomComplete;
        }
    }
}
