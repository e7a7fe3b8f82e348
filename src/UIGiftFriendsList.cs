using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages the Gifting screen. Instantiates the friends list with users sendable IDs.
/// </summary>
[RequireComponent(typeof(PoolsManagerPool))]
public class UIGiftFriendsList : SceneSingleton<UIGiftFriendsList>
{
    /// <summary>
    /// Pool tag used when fetching list elements; it must match the name the pool assigns to the
    /// prefab registered in FindRefs.
    /// </summary>
    private const string k_elementGameObjectName = "LeaderboardElement";
    private const string k_itemPrefabPath = "LeaderboardUI/GiftFriendsElement";

    //Reference strings for findGameObject function
    private const string k_titleObjName = "Header";
    private const string k_canvasName = "SendMessageCanvas";
    private const string k_allButtonTextName = "SendAllText";
    private const string k_scrollRectObjName = "ScrollRect";

    private UIRectScroll m_rectScroll;
    private UIScrollPopulator m_scrollPopulator;
    private PoolsManagerPool m_elementObjectPool;
    private GiftingState m_giftingState;
    private Text m_titleText;
    private GameObject m_canvasObj;
    private Text m_allButtonText;
    /// <summary>
    /// Guards FindRefs so the pool is created only once, whether OnAwake or ShowGiftingUI runs
    /// first.
    /// </summary>
    private bool m_initialised;

    //Dictionary saving all the hatch ids, and if the gift or request has been sent to them
    private Dictionary<string, bool> m_hatchIDs;

    //The colour of the in disabled "send" buttons
    private static readonly Color k_disbledColour = Color.magenta;

    //The colour of the enabled "send" buttons, read from the element prefab
    private Color m_enabledButtonColour;

    //Controller for the gosu-blur image behind the UI
    private BlurImageController m_blurController;

    public enum GiftingState : int
    {
        /// <summary>
        /// SEND is the value zero, so a new or default GiftingState means sending gifts.
        /// </summary>
        SEND = 0,
        REQUEST,

        TOTAL,
    }

    //------------------------
    //------PUBLIC METHODS----
    //------------------------

    public override void OnAwake()
    {
        if(!m_initialised)
        {
            FindRefs();
        }

        // HideGiftingUI needs m_canvasObj, so the references must be found first; it also plays
        // the close sound and pops the analytics stack on load.
        HideGiftingUI();
    }

    /// <summary>
    /// Sets the controller of the blur image shown behind the gifting UI
    /// </summary>
    /// <param name="in_blurController"></param>
    public void SetBlurController(BlurImageController in_blurController)
    {
        m_blurController = in_blurController;
    }

    /// <summary>
    /// Initialises itslef.
    /// It creates the element pool and gets its references to the scroll rect, populator, canvas and texts.
    /// </summary>
    private void FindRefs()
    {
        // The pool is created with the expanding policy and 100 initial copies of this instance.
        GameObject prefab = Instantiate<GameObject>(AssetBundleLoaderSystem.LoadResource<GameObject>(k_itemPrefabPath, ".prefab"));
        m_enabledButtonColour = prefab.GetComponentInChildren<Button>(true).GetComponent<Image>().color;
        m_elementObjectPool = GetComponent<PoolsManagerPool>();
        m_elementObjectPool.RequestPoolCreation(PoolsManagerPool.PoolPolicy.EXPAND, 100, prefab);

        m_scrollPopulator = GetComponentInChildren<UIScrollPopulator>();
        // If the scroll rect child is missing this stays null and Reset will throw when the screen
        // is shown.
        m_rectScroll = GameObjectUtils.FindComponentFromChildObject<UIRectScroll>(gameObject, k_scrollRectObjName).GetValueOrDefault(null);
        m_canvasObj = GameObject.Find(k_canvasName);

        Maybe<Text> buttonText;

        //grabs send all and title text and sends them to be set
        buttonText = GameObjectUtils.FindComponentFromChildObject<Text>(gameObject, k_allButtonTextName);
        m_allButtonText = buttonText.GetValue();

        buttonText = GameObjectUtils.FindComponentFromChildObject<Text>(gameObject, k_titleObjName);
        m_titleText = buttonText.GetValue();

        m_initialised = true;
    }

    /// <summary>
    /// Resets the scroll population.
    /// </summary>
    private void Reset()
    {
        m_scrollPopulator.Clear();
        m_rectScroll.ResetScrollPosition();
    }

    /// <summary>
    /// Sends all friends, that arent gone already, a message
    /// </summary>
    private void SendAllFriends()
    {
        foreach(string key in m_hatchIDs.Keys)
        {
            // Only recipients not yet marked true get a message. This loop never sets the flag
            // itself, and the screen closes right after.
            if(m_hatchIDs[key] == false)
            {
                if(m_giftingState == GiftingState.REQUEST)
                {
                    AppSingleton<GiftingSystem>.GetInstance().SendRequest(key, GiftingSystem.GiftingMessage.Specification.GENERIC);
                }
                else
                {
                    AppSingleton<GiftingSystem>.GetInstance().SendGift(key, MessageCenter.GetLocalUserNameOrFallback(), GiftingSystem.GiftingMessage.Specification.GENERIC);
                }
            }
        }
    }

    /// <summary>
    /// Initialises the gifting elements for every stored hatch id
    /// </summary>
    private void InitialiseGiftingElements()
    {
        //gets all the friends of the local user and stores them 
        FriendsManager friendsManager = AppSingleton<LocalUserSystem>.GetInstance().GetFriendsManager();
        List<FriendsManager.Friend> friendsList = new List<FriendsManager.Friend>(friendsManager.GetFriends());

        //Sets the teh initial text
        if(m_giftingState == GiftingState.REQUEST)
        {
            m_titleText.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("REQUEST_GIFT_TEXT");
            m_allButtonText.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("REQUEST_ALL_TEXT");
        }
        else
        {
            m_titleText.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("SEND_GIFT_TEXT");
            m_allButtonText.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("SEND_ALL_TEXT");
        }

        // Accounts flagged as fake keep their raw ID as the display name instead of a friend's
        // name.
        bool isFAPC = false;

        foreach(string key in m_hatchIDs.Keys)
        {
            isFAPC = false;
            SocialChallengeParticipant participant = AppSingleton<SocialChallengeSystem>.GetInstance().GetParticipant(key);
            if(participant != null)
            {
                isFAPC = participant.IsFakeAccount;
            }

            string name = key;
            if (!isFAPC)
            {
                FriendsManager.Friend friendListRef = friendsList.Find(element => element.HatchAccountId == key);
                if (friendListRef != null)
                {
                    name = friendListRef.FacebookData.Name;
                }
            }

            //gets the list element (which is a different prefab)
            GameObject newListElement = m_elementObjectPool.GetPooledObject(k_elementGameObjectName, transform.position, Vector3.zero, Vector3.one).GetValue().gameObject;
            newListElement.transform.localRotation = Quaternion.identity;

            //Adds it to the scroll rect for populating
            m_scrollPopulator.AddItem(newListElement);

            //sets the name, rank and score
            newListElement.GetComponent<SendGiftElementController>().SetUI(name, 0, 0, key);

            //gets the button used Gift button and the text attached
            Button newElementButton = newListElement.GetComponentInChildren<Button>();
            newElementButton.interactable = true;
            newElementButton.GetComponent<Image>().color = m_enabledButtonColour;
            newElementButton.GetComponentInChildren<Text>().text = m_giftingState == GiftingState.SEND ? AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("SEND_GIFT_TEXT") : AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("REQUEST_GIFT_TEXT");

            //Functionality used when the gift button is pressed
            string recipientID = key;
                    
            // Pooled buttons keep their old listeners, so these are removed first to stop one
            // press sending to several recipients.
            newElementButton.onClick.RemoveAllListeners();

            newElementButton.onClick.AddListener(() =>
            {
                //Checks if we've not already send the message to this ID
                if (m_hatchIDs[recipientID] == false)
                {
                    AppSingleton<AudioSystem>.GetInstance().Play("SCGift");

                    if (m_giftingState == GiftingState.SEND)
                    {
                        AppSingleton<GiftingSystem>.GetInstance().SendGift(recipientID, MessageCenter.GetLocalUserNameOrFallback(), GiftingSystem.GiftingMessage.Specification.GENERIC,
                        null, (MessageCenter.SendStatus status, JSONMessage msg) =>
                        {
                            //greys out the button afterwards and sets the boolean to true
                            GiftSentComplete(recipientID, newElementButton, status);
                        });
                    }
                    else
                    {
                        AppSingleton<GiftingSystem>.GetInstance().SendRequest(recipientID, GiftingSystem.GiftingMessage.Specification.GENERIC,
                        null, (MessageCenter.SendStatus status, JSONMessage msg) =>
                        {
                            //greys out the button afterwards and sets the boolean to true
                            GiftSentComplete(recipientID, newElementButton, status);

                        });

                    }
                }
            });
        }
    }

    /// <summary>
    /// Called by the delegate when the send gift callback is finished
    /// </summary>
    /// <param name="in_hatchID"></param>
    /// <param name="in_button"></param>
    /// <param name="in_sendStatus"></param>
    private void GiftSentComplete(string in_hatchID, Button in_button, MessageCenter.SendStatus in_sendStatus)
    {
        // Only a successful send disables the button and marks the ID; on failure the button stays
        // usable for another try.
        if(in_sendStatus == MessageCenter.SendStatus.SUCCESS)
        {
            in_button.interactable = false;
            in_button.GetComponent<Image>().color = k_disbledColour;

            // The dictionary may have been refilled by a later ShowGiftingUI before this callback
            // arrives, so the key is checked first.
            if (m_hatchIDs.ContainsKey(in_hatchID))
            {
                m_hatchIDs[in_hatchID] = true;
            }
            else
            {
                LogUtils.ErrorLog(string.Format("{0}::GiftSentComplete - m_hatchIDs does not contain the key: {1}", this.GetType(), in_hatchID));

            }
        }
        else
        {
            LogUtils.WarningLog(string.Format("{0}::GiftSentComplete - Failed message attempt", this.GetType()));
        }
    }

    /// <summary>
    /// shows the gifting UI via a state. Gifting state allows the user to state the screen is a gift sending or request sending screen
    /// </summary>
    public void ShowGiftingUI(GiftingState in_state, string[] in_hatchIDs)
    {
        if (m_blurController != null)
        {
            m_blurController.ShowBlur(true);
        }

        if(!m_initialised)
        {
            FindRefs();
        }

        // Shown before the list is rebuilt, so the pooled elements are created under an active
        // canvas.
        m_canvasObj.SetActive(true);

        m_giftingState = in_state;

        //If the dictionary is null, create it, else clear it
        if(m_hatchIDs == null)
        {
            m_hatchIDs = new Dictionary<string, bool>();
        }
        else
        {
            m_hatchIDs.Clear();
        }

        //adds all the hatch ids to the dicitonary
        for(int i = 0; i < in_hatchIDs.Length; i++)
        {
            // Add throws on duplicate IDs, so in_hatchIDs must not repeat an entry.
            m_hatchIDs.Add(in_hatchIDs[i], false);
        }

        //Resets the scroll position, clears the list and initialises the gifting elements
        Reset();
        InitialiseGiftingElements();

        //pushes the gifting screen onto the analytics UI stack
        AppSingleton<AnalyticsEventSystem>.GetInstance().PushToUIStack(AnalyticsEventSystem.UIScreen.GIFT);
    }

    /// <summary>
    /// Hides the gifting canvas
    /// </summary>
    public void HideGiftingUI()
    {
        if (m_blurController != null)
        {
            m_blurController.ShowBlur(false);
        }

        m_canvasObj.SetActive(false);
        AppSingleton<AnalyticsEventSystem>.GetInstance().SelectivelyPopUIStack(AnalyticsEventSystem.UIScreen.GIFT);
        AppSingleton<AudioSystem>.GetInstance().Play("MenuOff");
    }

    /// <summary>
    /// Callback when the send all button is pressed
    /// </summary>
    public void OnClickSendAll()
    {
        SendAllFriends();
        // Every message has been sent before the screen closes; the per-button sent flags are then
        // discarded on the next show.
        HideGiftingUI();
        AppSingleton<AudioSystem>.GetInstance().Play("SCGift");
    }
}
