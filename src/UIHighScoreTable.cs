/*
 * Encompasses all necessary functions and game objects required to display a high score list.
*/

using Rcs;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class UIHighScoreTable : MonoBehaviour
{
    private const string k_elementGameObjectName = "LeaderboardElement";
    /// <summary>
    /// Name of the child node, found in Start, that carries the error text.
    /// </summary>
    private const string k_errorMessage = "ErrorMessage";

    /// <summary>
    /// The error node may hold a TextMeshPro text or a legacy UI Text; every method writes the
    /// TextMeshPro one first and uses the legacy one only when the TextMeshPro one is absent.
    /// </summary>
    private TMPro.TMP_Text m_errorMessage = null;
    private Text m_errorMessage_old;
    private Image m_noConnectionImage = null;
    private LoadingAnimController m_loadingAnimController = null;
    private GameObject m_facebookLogin = null;
    /// <summary>
    /// Localisation key of the message last shown, so RefreshText can translate it again; it stays
    /// null until a message is set.
    /// </summary>
    private string m_connectionMessageText;    

    // Referenced Transform
    RectTransform m_rectTransform;

    // referenced scrollcontroller
    UIRectScrollController m_scrollController;

    /// <summary>
    /// Pending server fetch, kept so CancelLeaderboardRequest and OnDestroy can stop it.
    /// </summary>
    LeaderboardSystem.Request m_leaderboardRequest;

    // Leaderboard data
    LeaderboardSystem.LeaderboardListElementData[] m_data;

    // do we need to calculate item height
    bool m_shouldCalculateItemHeight = false;

    /// <summary>
    /// Scroll controller callback that fills the recycled row at in_index from m_data, and does
    /// nothing before data exists. in_index has to stay below m_data.Length, the count that
    /// InitialiseLeaderboardElements hands to the controller.
    /// </summary>
    public void OnElementChanged(RectTransform in_element, int in_index)
    {
        if (m_data == null)
            return;

        LeaderboardSystem.LeaderboardListElementData data = m_data[in_index];
        in_element.GetComponent<LeaderboardElementController>().SetUI(data.GetName(), data.GetScore(), data.GetRank(), data.GetAccountID());
    }

    private void Awake()
    {
        // The Facebook login panel starts hidden and is shown only by the sign-in and
        // login-failure paths.
        m_facebookLogin = transform.Find("FacebookLogin").gameObject;        
        m_facebookLogin.SetActive(false);

        m_rectTransform = GetComponent<RectTransform>();
        m_scrollController = GetComponentInChildren<UIRectScrollController>();
        // Routes every row refresh from the scroll controller to OnElementChanged.
        m_scrollController.OnElementChanged += OnElementChanged;
    }

    private void Start()
    {
        //Set the error meassage and ready for pooling if elements need changing
        Transform errorMessageNode = this.transform.FindChild(k_errorMessage);
        // A missing component yields null, which Unity's bool conversion treats as false in the
        // checks below.
        m_errorMessage = errorMessageNode.GetComponent<TMPro.TMP_Text>();
        m_errorMessage_old = errorMessageNode.GetComponent<Text>();
        if (m_errorMessage)
        {
            m_errorMessage.enabled = false;
        }

        if (m_errorMessage_old)
        {
            m_errorMessage_old.enabled = false;
        }
        m_loadingAnimController = GetComponentInChildren<LoadingAnimController>();
        // The loading animation starts off; SetupLeaderboardDisplay turns it on only for a real
        // server request.
        m_loadingAnimController.Deactivate();
    }

    // calculates the size of the items
    public void CalculateItemHeight()
    {
        // This only sets a flag, so it must be called before Init for the row height to change.
        m_shouldCalculateItemHeight = true;
    }
    
    public void Init(string in_scrollElementPath, string in_fileExtension)
    {
        GameObject listElement = AssetBundleLoaderSystem.LoadResource<GameObject>(in_scrollElementPath, in_fileExtension);
        GameObject prefab = Instantiate<GameObject>(listElement);

        if (m_shouldCalculateItemHeight)
        {
            Vector2 size = prefab.GetComponent<RectTransform>().sizeDelta;
            // Row height is the table height divided by 3.25, which keeps about three and a
            // quarter rows in view; for example, a 650-unit table gives 200-unit rows.
            size.y = m_rectTransform.rect.height / 3.25f;
            prefab.GetComponent<RectTransform>().sizeDelta = size;
        }
        // The possibly resized instance becomes the row template for the scroll controller.
        m_scrollController.Init(prefab);
    }
    /// <summary>
    /// Error callback of the leaderboard request. It stops the loading animation, hides the list
    /// and shows the NO_CONNECTION text for every error code.
    /// </summary>
    public void SetErrorMessage(Rcs.Leaderboard.ErrorCode in_errorCode)
    {
        m_loadingAnimController.Banish();
        m_scrollController.Deactivate();

        switch (in_errorCode)
        {
            case Rcs.Leaderboard.ErrorCode.SOMETHING_WENT_WRONG:
            default:
                if (m_errorMessage)
                {
                    m_errorMessage.enabled = true;
                    m_errorMessage.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("NO_CONNECTION");
                }
                else if(m_errorMessage_old)
                {
                    m_errorMessage_old.enabled = true;
                    m_errorMessage_old.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("NO_CONNECTION");
                }
                // The key is remembered so RefreshText can redraw the message after a language
                // change.
                m_connectionMessageText = "NO_CONNECTION";
                break;
        }
    }

    /// <summary>
    /// Initialises the leaderboard elements based on the values given to it in the data array
    /// </summary>
    /// <param name="in_data"> the cell's data </param>
    private void InitialiseLeaderboardElements(LeaderboardSystem.LeaderboardListElementData[] in_data, int in_playerIndex)
    {
        m_loadingAnimController.Banish();

        m_data = in_data;
        // With null or empty data the table shows NO_SCORES and hides the list instead of
        // scrolling.
        if (m_data == null || m_data.Length == 0)
        {
            if (m_errorMessage)
            {
                m_errorMessage.enabled = true;
                m_errorMessage.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("NO_SCORES");
            }
            else if (m_errorMessage_old)
            {
                m_errorMessage_old.enabled = true;
                m_errorMessage_old.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("NO_SCORES");
            }
            m_scrollController.Deactivate();
            m_connectionMessageText = "NO_SCORES";
        }
        else
        {
            m_scrollController.Activate();
            m_scrollController.SetNumberElements(in_data.Length);
            // An index of -1 means the player is not in the list, so the view focuses on the top
            // row.
            if (in_playerIndex != -1)
                m_scrollController.FocusOnIndex(in_playerIndex);
            else
                m_scrollController.FocusOnIndex(0);
        }
    }

    /// <summary>
    /// Fallback for accounts that are not full users, which get no server leaderboard.
    /// </summary>
    private void OnNoFacebookConnection()
    {
        // Using the locally stored score + local player account ID as the leaderboards are not accessible
        if (AppSingleton<LevelsListSystem>.GetInstance().CheckLevelExists(SceneLoadSystem.GetCurrentSceneName()))
        {
            // The shown score is the higher of the saved best for this level and the current scene
            // score; for example, a saved 1200 and a live 1500 gives 1500.
            LevelsListSystem.LevelInfo levelInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(SceneLoadSystem.GetCurrentSceneName());
            int highscore = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestScoreForLevel(levelInfo);
            if (SceneSingleton<LevelScoreSystem>.GetInstance().Score > highscore)
                highscore = SceneSingleton<LevelScoreSystem>.GetInstance().Score;

            // An empty ID is used when the local user has no account ID.
            string playerId = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId().GetValueOrDefault(string.Empty);
            string playerIdName = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("PLAYER_ID_NAME");

            // Builds a one-row table ranked 1 for the local player and focuses index 0.
            LeaderboardSystem.LeaderboardListElementData playerData = new LeaderboardSystem.LeaderboardListElementData(playerIdName, highscore, 1, playerId, true);
            LeaderboardSystem.LeaderboardListElementData[] dataArray = new LeaderboardSystem.LeaderboardListElementData[1] { playerData };

            InitialiseLeaderboardElements(dataArray, 0);
        }
        else
        {
            // Outside a listed level there is no local score to show, so the sign-in text and the
            // Facebook login button appear instead.
            if (m_errorMessage)
            {
                m_errorMessage.enabled = true;
                m_errorMessage.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("LEADERBOARD_SIGN_IN");
            }
            else if (m_errorMessage_old)
            {
                m_errorMessage_old.enabled = true;
                m_errorMessage_old.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("LEADERBOARD_SIGN_IN");
            }
            m_connectionMessageText = "LEADERBOARD_SIGN_IN";
            
            m_facebookLogin.SetActive(true);
        }        
    }

    /// <summary>
    /// Given the name of a leaderboard, this function requests its data and displays its high score table
    /// </summary>
    public void SetupLeaderboardDisplay(string in_leaderboardName)
    {
        // The list stays hidden until data arrives or the local fallback fills it.
        m_scrollController.Deactivate();

        // Accounts that are not full users never query the server.
        if (AppSingleton<LocalUserSystem>.GetInstance().GetAccountStatus() != LocalUserSystem.AccountStatus.FULL_USER)
        {
            Reset();
            OnNoFacebookConnection();
            return;
        }
        // once connected we will show loading here..
        m_loadingAnimController.Activate();
        Reset();
        
        // The returned request is kept for cancelling. Success passes the rows and the player's
        // index, and failure goes to SetErrorMessage.
        m_leaderboardRequest = AppSingleton<LeaderboardSystem>.GetInstance().RequestLeaderboardData(in_leaderboardName, (LeaderboardSystem.LeaderboardListElementData[] dataArray, int playerIndex) =>
        {
            InitialiseLeaderboardElements(dataArray, playerIndex);
        },
        SetErrorMessage
        );
    }

    /// <summary>
    /// Cancels downloading additional scores from server, if any exist.
    /// Used mostly for when leaving the screen before the list is fully populated.
    /// </summary>
    public void CancelLeaderboardRequest()
    {
        // Null until SetupLeaderboardDisplay has sent a server request.
        if (m_leaderboardRequest != null)
        {
            m_leaderboardRequest.Cancel();
        }
    }

    //Called when the user presses connect to facebook
    public void OnFacebookConnectPressed()
    {        
        AppSingleton<AudioSystem>.GetInstance().Play("Select");
        AppSingleton<AudioSystem>.GetInstance().EndMusicTrack();
        if (m_errorMessage)
        {
            m_errorMessage.enabled = false;;
        }
        else if (m_errorMessage_old)
        {
            m_errorMessage_old.enabled = false;;
        }
        m_facebookLogin.SetActive(false);
        // The error text and login button stay hidden while the full login runs. Only its error
        // callback calls UpdateFacebookConnect, which shows them again if the account is still not
        // full.
        AppSingleton<LocalUserSystem>.GetInstance().LoginFull(null, // No callback required at this point 
            (LocalUserSystem.ErrorCode msg) =>
        {
            UpdateFacebookConnect();
        }
        );
    }

    //Updates the facebook connection if the account status is full
    public void UpdateFacebookConnect()
    {
        // Shows or hides the error text and the login button together: shown while the account is
        // not full, hidden once it is. The text itself is left unchanged.
        if (AppSingleton<LocalUserSystem>.GetInstance().GetAccountStatus() != LocalUserSystem.AccountStatus.FULL_USER)
        {
            if (m_errorMessage)
            {
                m_errorMessage.enabled = true;
            }
            else if (m_errorMessage_old)
            {
                m_errorMessage_old.enabled = true;
            }
            m_facebookLogin.SetActive(true);
        }
        else
        {
            if (m_errorMessage)
            {
                m_errorMessage.enabled = false;
            }
            else if (m_errorMessage_old)
            {
                m_errorMessage_old.enabled = false;
            }
            m_facebookLogin.SetActive(false);
        }
    }

    /// <summary>
    /// Hides the error message of the high score list
    /// </summary>
    private void Reset()
    {
        // Hides whichever error text exists; the stored message key is kept for RefreshText.
        if (m_errorMessage)
        {
            m_errorMessage.enabled = false;
        }
        else if (m_errorMessage_old)
        {
            m_errorMessage_old.enabled = false;
        }
    }

    private void OnDestroy()
    {
        // Cancel leaderboard request if still down pending
        CancelLeaderboardRequest();
    }

    /// <summary>
    /// Changes the text of the connection message to the currently selected language
    /// </summary>
    public void RefreshText()
    {
        // The key is null until some message has been shown, so there is nothing to translate yet.
        if(m_connectionMessageText == null)
        {
            return;
        }
        if(m_errorMessage != null)
        {
            // Only the wording changes; whether the text is visible stays as it was.
            m_errorMessage.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText(m_connectionMessageText);
        }
        else if(m_errorMessage_old != null)
        {
            m_errorMessage_old.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText(m_connectionMessageText);
        }
    }
}
