/*
 * Slides a win or lose result panel horizontally on and off screen. Its next button ends the
 * social challenge and loads the map scene. Show fills the title, message and image from fixed
 * strings for the outcome before moving the panel to x 0, and Dismiss moves it to the offscreen x.
 * While shown, the panel sets the AdsSystem news block. Dismiss clears it, and so does OnDestroy
 * if the panel is still showing.
 */
using DG.Tweening;
using UnityEngine;
using TMPro;

public class UIChallengeOutcomePanelController : MonoBehaviour
{
    public enum ChallengeOutcome
    {
        WIN,
        LOSE
    }

    private const string k_titleGOName = "TitleText";
    private const string k_messageGOName = "OutcomeMessageText";
    private const string k_outcomeImageGOName = "OutcomeImage";

    private const float k_panelTweenTime = 0.4f;

    private const string k_winTitle = "Congratulations";
    private const string k_loseTitle = "Commiserations";

    private const string k_winMsg = "Challenge Won!!!";
    private const string k_loseMsg = "Challenge Lost...";

    private const string k_winSprite = "SocialFriendPlacing";
    private const string k_loseSprite = "IAPIconRed";

    private float m_onScreenX;
    private float m_offScreenX;

    private TextMeshPro m_titleText;
    private TextMeshPro m_messageText;
    private UISpriteSetter m_outcomeImageSetter;

    private bool m_isShowing;
    public bool IsShowing(){ return m_isShowing; }

    private void Awake()
    {
        FindRefs();
        m_onScreenX = 0f;
        // The offscreen x is half the screen width plus 1.2 panel widths; a 1080-pixel screen and
        // a 500-wide panel give 540 + 600 = 1140.
        m_offScreenX = Screen.width * 0.5f + GetComponent<RectTransform>().rect.width * 1.2f;
    }

    private void Start()
    {
        // The panel starts hidden by tweening off screen.
        Dismiss();
    }

    private void FindRefs()
    {
        var textMaybe = GameObjectUtils.FindComponentFromChildObject<TextMeshPro>(gameObject, k_titleGOName);
        m_titleText = textMaybe.GetValue();

        textMaybe = GameObjectUtils.FindComponentFromChildObject<TextMeshPro>(gameObject, k_messageGOName);
        m_messageText = textMaybe.GetValue();

        var setterMaybe = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_outcomeImageGOName);
        m_outcomeImageSetter = setterMaybe.GetValue();
    }

    private void Init(ChallengeOutcome in_outcome)
    {
        string title = string.Empty;
        string sprite = string.Empty;
        string msg = string.Empty;

        // An outcome with no case leaves all three strings empty.
        switch(in_outcome)
        {
            case ChallengeOutcome.WIN:
                title = k_winTitle;
                sprite = k_winSprite;
                msg = k_winMsg;
                break;
            case ChallengeOutcome.LOSE:
                title = k_loseTitle;
                sprite = k_loseSprite;
                msg = k_loseMsg;
                break;
        }

        SetTitleText(title);
        SetOutcomeImage(sprite);
        SetMessageText(msg);
    }

    private void SetMessageText(string in_text)
    {
        m_messageText.text = in_text;
    }

    private void SetTitleText(string in_text)
    {
        m_titleText.text = in_text;
    }

    private void SetOutcomeImage(string in_spriteName)
    {
        m_outcomeImageSetter.SetSprite(in_spriteName);
    }

    public void Dismiss(System.Action in_completeAction = null)
    {
        // m_isShowing and the news block change at once, before the tween finishes;
        // in_completeAction runs only when it completes.
        transform.DOLocalMoveX(m_offScreenX, k_panelTweenTime).SetEase(Ease.InOutCubic).OnComplete(() => 
        {
            if(in_completeAction != null)
            {
                in_completeAction();
            }
        });

        m_isShowing = false;
        AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(false);
    }

    public void Show(ChallengeOutcome in_outcome, System.Action in_completeAction = null)
    {
        // Text and image are set before the slide starts, so the panel arrives already filled.
        Init(in_outcome);
        transform.DOLocalMoveX(m_onScreenX, k_panelTweenTime).SetEase(Ease.InOutCubic).OnComplete(() =>
        {
            if (in_completeAction != null)
            {
                in_completeAction();
            }
        });

        m_isShowing = true;
        AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(true);
    }

    public void OnClickNextButton()
    {
        // The challenge is ended and the last played level cleared before the map scene loads.
        AppSingleton<SocialChallengeSystem>.GetInstance().ChallengeEnded();
        AppSingleton<LevelProgressSystem>.GetInstance().CleanLastPlayedLevel();
        AppSingleton<SceneLoadSystem>.GetInstance().LoadScene(SceneLoadSystem.Scenes.MAP);
    }

    public void OnDestroy()
    {
        // Clears the news block only while this panel is still marked as showing.
        if (IsShowing())
        {
            AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(false);
        }
    }
}
