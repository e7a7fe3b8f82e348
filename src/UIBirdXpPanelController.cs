/*
 * Shows the post-level XP screen. It slides the panel in, waits half a second after it arrives,
 * and then fills the bird progress bars one after another. As each bar starts, the displayed level
 * score counts down by that bird's share of the total XP, reaching 0 on the last bar. Update shows
 * the Next button only once every bar reports COMPLETE. Pressing Next slides the panel out to the
 * left and runs the hidden callback, and the panel then waits off to the right for the next show.
 * ShowLevelUpPanel passes the request straight to the child level-up panel.
 */
using UnityEngine;
using DG.Tweening;

public class UIBirdXpPanelController : SceneSingleton<UIBirdXpPanelController>
{
    public enum DisplayState
    {
        NONE,
        TRANSITION_OFF,
        OFF,
        TRANSITION_ON,
        ON
    }

    private const string k_nextButtonName = "NextButton";
    private const string k_levelUpPanelName = "LevelUpPanel";

    private const float k_transitionTime = 0.25f;
    private const float k_transitionOnWait = 0.5f;
    private const float k_panelWidthBloater = 1.2f;

    private DisplayState m_currState;
    private UIBirdXpProgressBar[] m_xpProgressBars;
    private UIBirdXpLevelUpPanelController m_levelUpPanel;

    private float m_offLeftXPos;
    private float m_offRightPos;
    private float m_onXPos;

    private int m_scoreStart;
    private int m_totalXp;

    private RectTransform m_rectTransform;
    private RectTransform m_nextButtonRect;

    /// <summary>
    /// Starts as true, so the ShowNextButton(false) call in Start really does scale the button to
    /// zero.
    /// </summary>
    private bool m_nextButtonShown = true;

    private System.Action m_onHiddenAction;

    public override void OnAwake()
    {
        m_rectTransform = GetComponent<RectTransform>();
        m_xpProgressBars = transform.GetComponentsInChildren<UIBirdXpProgressBar>();
        m_nextButtonRect = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_nextButtonName);
        m_levelUpPanel = GameObjectUtils.FindComponentFromChildObject<UIBirdXpLevelUpPanelController>(gameObject, k_levelUpPanelName);
    }

	// Use this for initialization
	void Start () 
	{
        var canvas = GetComponentInParent<Canvas>();
        RectTransform canvasRect = canvas.GetComponent<RectTransform>();
        m_offRightPos = canvasRect.rect.width + (m_rectTransform.rect.width * k_panelWidthBloater);
        m_offLeftXPos = -(m_rectTransform.rect.width * k_panelWidthBloater);

        ChangeState(DisplayState.OFF);
        ShowNextButton(false);
    }
	
    public override void OnRelease()
    {
        m_rectTransform.DOKill();
    }

	// Update is called once per frame
	void Update () 
	{
        // Returns out of Update when the first unfinished bar is found. The button is shown only
        // in a frame where all bars are COMPLETE, and a panel with no bars shows it at once.
        if(m_currState == DisplayState.ON)
        {
            for(int i = 0; i < m_xpProgressBars.Length; i++)
            {
                if (m_xpProgressBars[i].GetCurrentProgressState() != UIBirdXpProgressBar.ProgressState.COMPLETE)
                    return;                
            }

            ShowNextButton(true);
        }
	}

    private void ChangeState(DisplayState in_state)
    {
        if (m_currState == in_state)
            return;

        m_currState = in_state;
        switch(m_currState)
        {
            case DisplayState.TRANSITION_ON:
                OnTransitionOn();
                break;
            case DisplayState.TRANSITION_OFF:
                OnTransitionOff();
                break;
            case DisplayState.ON:
                OnTranstionOnComplete();
                break;
            case DisplayState.OFF:
                OnTranstionOffComplete();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// DOKill drops the move already running, so its OnComplete cannot also fire a state change.
    /// </summary>
    private void OnTransitionOff()
    {
        m_rectTransform.DOKill();
        m_rectTransform.DOLocalMoveX(m_offLeftXPos, k_transitionTime).OnComplete(() =>
            {
                ChangeState(DisplayState.OFF);
            });
    }

    private void OnTransitionOn()
    {
        m_rectTransform.DOKill();
        m_rectTransform.DOLocalMoveX(m_onXPos, k_transitionTime).OnComplete(() =>
            {
                // The panel changes to ON only 0.5 s after the slide-in ends, and that is when the
                // bar sequence begins.
                StartCoroutine(CoroutineUtils.Schedule(k_transitionOnWait, () =>
                    {
                        ChangeState(DisplayState.ON);
                    }));
            });

        for(int i = 0; i < m_xpProgressBars.Length; i++)
            m_xpProgressBars[i].Refresh();
    }

    private void OnTranstionOnComplete()
    {
        m_rectTransform.DOKill();
        m_rectTransform.localPosition = new Vector3(m_onXPos, m_rectTransform.localPosition.y, m_rectTransform.localPosition.z);
        // The total is read when the bars start, and AttemptReduceScorePoints divides by it for
        // each bird.
        m_totalXp = AppSingleton<BirdXPSystem>.GetInstance().GetTotalXpToBeAwarded();
        // Passing -1 starts the chain at index 0, because OnXpProgressComplete adds one before
        // using it.
        OnXpProgressComplete(-1);
    }

    private void OnTranstionOffComplete()
    {
        m_rectTransform.DOKill();
        m_rectTransform.localPosition = new Vector3(m_offRightPos, m_rectTransform.localPosition.y, m_rectTransform.localPosition.z);

        if (m_onHiddenAction != null)
            m_onHiddenAction();
    }

    /// <summary>
    /// Each bar's completion callback passes back its own index, so the next bar starts only after
    /// the one before it finishes. The chain ends once the index goes past the last bar.
    /// </summary>
    private void OnXpProgressComplete(int in_index)
    {
        in_index++;
        if(in_index >= 0 && in_index < m_xpProgressBars.Length)
        {
            AttemptReduceScorePoints(m_xpProgressBars[in_index].m_bird, in_index >= m_xpProgressBars.Length - 1);
            m_xpProgressBars[in_index].UpdateProgress(() =>
                {
                    OnXpProgressComplete(in_index);
                });
        }
    }

    /// <summary>
    /// Does nothing if there is no win sequence or the bird has no XP data. In that case
    /// m_scoreStart stays as it is and the next bird counts down from the same value.
    /// </summary>
    private void AttemptReduceScorePoints(BirdTypes.Birds in_bird, bool in_lastBird = false)
    {
        WinSequenceController winSequence = SceneSingleton<WinSequenceController>.GetInstance();
        if (winSequence != null)
        {
            string birdName = BirdTypes.GetBirdTypeAsString(in_bird);
            if(AppSingleton<BirdXPSystem>.GetInstance().BirdXpData.ContainsKey(birdName))
            {
                int scoreTarget = 0;
                if(!in_lastBird)
                {
                    int xpPoints = AppSingleton<BirdXPSystem>.GetInstance().BirdXpData[birdName].m_pointToBeAwarded;
                    float scorePercent = (float)xpPoints / (float)m_totalXp;
                    // Example: with a score of 1000, total XP of 200 and this bird at 50, the
                    // share is 0.25. That gives a delta of 250, and a start of 1000 drops to 750.
                    int scoreDelta = Mathf.CeilToInt(SceneSingleton<LevelScoreSystem>.GetInstance().Score * scorePercent);
                    scoreTarget = Mathf.Max(0, m_scoreStart - scoreDelta);
                }

                winSequence.StartSmoothCountScoreText(m_scoreStart, scoreTarget, 1f, false);
                // Each count-down starts where the previous one ended.
                m_scoreStart = scoreTarget;
            }
        }
    }

    private void ShowNextButton(bool in_show)
    {
        // The guard makes the call from Update each frame cheap, since it does not restart the
        // scale tween.
        if (m_nextButtonShown == in_show)
            return;

        m_nextButtonShown = in_show;
        float scale = in_show ? 1f : 0f;

        m_nextButtonRect.DOKill();
        m_nextButtonRect.DOScale(scale, k_transitionTime).SetEase(Ease.OutCubic);
    }

    public void OnClickNext()
    {
        AppSingleton<AudioSystem>.GetInstance().Play("ContinueButton");
        ChangeState(DisplayState.TRANSITION_OFF);
    }

    public void ShowXpPanel(int in_levelScore, System.Action in_onHiddenAction = null)
    {
        // The score to count down from must be set before TRANSITION_ON starts the bar sequence.
        m_scoreStart = in_levelScore;
        m_onHiddenAction = in_onHiddenAction;
        ChangeState(DisplayState.TRANSITION_ON);
    }

    public void HideXpPanel()
    {
        ChangeState(DisplayState.TRANSITION_OFF);
    }

    public void ShowLevelUpPanel(BirdTypes.Birds in_bird, int in_rank, System.Action in_dismissAction = null)
    {
        m_levelUpPanel.ShowPanel(in_bird, in_rank, in_dismissAction);
    }
}
