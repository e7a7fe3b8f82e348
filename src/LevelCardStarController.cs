using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

// Controls the behavior of a star shown on the level card when the star is awarded.
[RequireComponent(typeof(Animator))]
public class LevelCardStarController : MonoBehaviour {

    // Name of the unity animation that makes the star translate in.
    private const string k_translateInAnim = "In";

    private const string k_startIdleAnim = "StartHold";

    // Effect UV animation constants - these are instead of ui.image diagonal wipe,
    // for pixelated textures.
    public const float k_uvDelay = 2.5f;
    public const float k_uvScrollTime = 0.5f;

    private Animator m_animController;
    private MeshRenderer m_meshRenderer;
    private Image m_shadow;

    private ScrollUVs m_uvScroller;
    private float m_timer;

    private bool m_initialised = false;

    private void Awake()
    {
        if (m_initialised == false)
        {
            FindReferences();
        }

        // Set the stars' initial state.
        Reset();
    }

    private void FindReferences()
    {
        // Find the components on children that dictate this star's behaviour.
        m_animController = GetComponent<Animator>();
        m_meshRenderer = GetComponentInChildren<MeshRenderer>();
        m_shadow = GetComponentInChildren<Image>();

        // The shadow begins collapsed, tweened to zero scale over a very short time.
        m_shadow.transform.DOScale(0.0f, 0.01f);

        m_uvScroller = GetComponentInChildren<ScrollUVs>();
        m_initialised = true;
    }

    // We need our own event system to know when a star's UV holding graphics should swap, taking extra consideration
    // for if the level card is still in the process of animating.
    // While we could expose certain public methods to let triggering be handled by other systems, I think this wraps its own logic better.
    private void Update()
    {
        // The timer runs while it is zero or above, so ShowUVScroller's 0 starts a cycle on the
        // next frame; a hidden star gets k_uvDelay, so its cycle keeps running.
        if (m_timer >= 0.0f && m_uvScroller != null)
        {
            m_timer -= Time.getDeltaTime(Time.Channel.APP);
            if (m_timer <= 0.0f)
            {
                ShowUVScroller(!m_uvScroller.enabled);
                m_uvScroller.ResetOffset();

                // The scroller runs for 0.5 seconds (k_uvScrollTime), then pauses for 2.5 seconds
                // (k_uvDelay), and this repeats.
                m_timer = (m_uvScroller.enabled == true) ? k_uvScrollTime : k_uvDelay;
            }
        }
    }

    private void ShowUVScroller(bool in_show)
    {
        //  We might call this before the attachments are loaded
        if (m_uvScroller != null)
        {
            m_uvScroller.enabled = in_show;
            m_uvScroller.ResetOffset();
        }

        // When showing, a timer of 0 makes the next Update turn the scroller off and start the
        // delay phase.
        m_timer = (in_show == false) ? k_uvDelay : 0.0f;
    }

    private void ShowStar(bool in_show)
    {
        m_meshRenderer.enabled = in_show;
        float endScale = (in_show == true) ? 1.0f : 0.0f;
        m_shadow.transform.DOScale(endScale, 0.4f).SetEase(Ease.InOutQuart);
        ShowUVScroller(in_show);
    }

    ////////////////////////////////
    // Public methods
    ///////////////////////////////
    public void PlayTranslationInAnim(float in_delay = 0.0f, System.Action in_onComplete = null)
    {
        // Ensure we have references (NOT guarenteed in Awake());
        if (m_initialised == false)
        {
            FindReferences();
        }

        // The delay runs as a coroutine on this star, so the star's GameObject must be active when
        // this is called.
        StartCoroutine(CoroutineUtils.Schedule(in_delay,
        () =>
        {
            TranslateIn(in_onComplete);
        }));
    }

    private void TranslateIn(System.Action in_onComplete = null)
    {
        // Translate in and reveal by showing both the star and the animated background 'slice'.
        m_animController.Play(k_translateInAnim);
        ShowStar(true);

        // Play star sound effect
        AppSingleton<AudioSystem>.GetInstance().Play("LevelCardStar", 0.0f, 0);

        // Can only be scheduled when the actual GameObject is active (that is, the LevelCard was on screen).
        if (in_onComplete != null)
        {
            // The 0.4 second callback delay matches the 0.4 second shadow scale tween in ShowStar.
            StartCoroutine(CoroutineUtils.Schedule(0.4f, in_onComplete));
        }
    }

    public void Reset()
    {
        // Ensure we have references (NOT guarenteed in Awake());
        if (m_initialised == false)
        {
            FindReferences();
        }

        // Roll the star controller back into an invisible state.
        m_animController.Play(k_startIdleAnim);
        ShowStar(false);
    }
}
