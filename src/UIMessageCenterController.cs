/*
 * Runs the inbox panel. It lists gift and social messages for full users, hides the list
 * otherwise, and shows a Facebook button to users who are not full users. OnAwake finds the child
 * objects. OnStart sizes the grid cells, dismisses the panel and subscribes PopulateMessages to
 * the message center's change event. Each activation syncs messages, refreshes the button and
 * rebuilds the list, and OnRelease clears the list and unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class UIMessageCenterController : UIMediaPanelController
{
    private const string    k_inboxPanelName = "InboxUI";
    private const string    k_facebookButtonName = "FacebookButton";
    private const string    k_noMessagesName = "NoMessages";
    private const float     k_refreshTimeSeconds = 3.0f;

    private RectTransform   m_inboxRoot;
    private float           m_showPosX;
    private float           m_hiddenPosX;
    private MessageCenter   m_messageCenter;

    private UIScrollPopulator   m_scrollPopulator;

    private ScrollRect          m_scrollRect;
    private GameObject          m_facebookButton;
    private GameObject          m_noMessagesText;

    protected override void OnAwake()
    {
        Maybe<RectTransform> receiverRoot = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_inboxPanelName);
        // GetValue is used without a check, so the named children are required parts of this
        // prefab.
        m_inboxRoot = receiverRoot.GetValue();

        m_scrollPopulator = m_inboxRoot.GetComponentInChildren<UIScrollPopulator>();
        m_scrollRect = m_scrollPopulator.gameObject.GetComponent<ScrollRect>();

        Maybe<GameObject> receiverFb = GameObjectUtils.FindChildByName(m_inboxRoot.gameObject, k_facebookButtonName);
        m_facebookButton = receiverFb.GetValue();

        Maybe<GameObject> noMessages = GameObjectUtils.FindChildByName(m_inboxRoot.gameObject, k_noMessagesName);
        m_noMessagesText = noMessages.GetValue();
    }

    protected override void OnStart()
    {
        SizeScrollContent();
        Dismiss();
        m_messageCenter = AppSingleton<MessageCenter>.GetInstance();
        m_messageCenter.OnMessagesChanged += PopulateMessages;
    }

    /// <summary>
    /// Counts the messages the gifting and social filters each accept from the given list, and sums
    /// the two counts.
    /// </summary>
    public int GetNumDisplayableMessages(List<JSONMessage> in_newMessages)
    {
        List<JSONMessage> giftMessages = AppSingleton<GiftingSystem>.GetInstance().FilterDisplayableMessages(in_newMessages);
        List<JSONMessage> socialMessages = AppSingleton<SocialChallengeSystem>.GetInstance().FilterDisplayableMessages(in_newMessages);
        return giftMessages.Count + socialMessages.Count;
    }

    /// <summary>
    /// Size the panel content to match our device-indepent pixel coordinates
    /// </summary>
    void SizeScrollContent()
    {
        // Only the cell width is changed: it is stretched to the populator's rect width, and the
        // cell height keeps its value.
        GridLayoutGroup groupObject = m_scrollPopulator.GetComponentInChildren<GridLayoutGroup>();
        if(groupObject == null)
        {
            LogUtils.WarningLog( string.Format( "{0}::SizeScrollContent - No GridLayoutGroup found on scroll populator", GetType() ) );
            return;
        }
        
        float width = (m_scrollPopulator.transform as RectTransform).rect.width;
        groupObject.cellSize = new Vector2(width, groupObject.cellSize.y);
    }

    private void PopulateMessages(List<JSONMessage> in_newMessages)
    {
        // The parameter is never read. The list is rebuilt from scratch out of each system's
        // current displayable messages, so passing null from OnActivate works the same.
        ClearMessages();

        // Expired gifts are removed before they are fetched, so they are not listed.
        AppSingleton<GiftingSystem>.GetInstance().RemoveExpiredMessages();
        List<JSONMessage> giftMessages = AppSingleton<GiftingSystem>.GetInstance().GetDisplayableMessages();
        List<JSONMessage> socialMessages = AppSingleton<SocialChallengeSystem>.GetInstance().GetDisplayableMessages();

        List<JSONMessage> messages = new List<JSONMessage>(giftMessages.Count + socialMessages.Count);
        messages.AddRange(giftMessages);
        messages.AddRange(socialMessages);

        // The list is sorted by TimeStamp in ascending order, with gift and social messages mixed
        // into one order.
        messages = messages.OrderBy(element => element.TimeStamp).ToList();

        // Non-full users see neither the list nor the empty text, and UpdateFacebookConnect shows
        // them the connect button instead.
        if( AppSingleton<LocalUserSystem>.GetInstance().GetAccountStatus() == LocalUserSystem.AccountStatus.FULL_USER )
        {
            if(messages.Count > 0)
            {
                m_scrollPopulator.gameObject.SetActive(true);
                m_noMessagesText.SetActive( false );

                for( int i = 0; i < messages.Count; i++ )
                {
                    JSONMessage message = messages[i];
                    switch( message.MsgType )
                    {
                        case JSONMessage.MessageType.SOCIAL:
                        {
                            m_scrollPopulator.AddItem( AppSingleton<SocialChallengeSystem>.GetInstance().LoadMessageUIElement( message ) );
                        }
                        break;

                        case JSONMessage.MessageType.GIFTING:
                        {
                            m_scrollPopulator.AddItem( AppSingleton<GiftingSystem>.GetInstance().LoadMessageUIElement( message ) );
                        }
                        break;

                        // Generic messages are logged as an error and no UI item is added for
                        // them.
                        case JSONMessage.MessageType.GENERIC:
                        {
                            LogUtils.ErrorLog("Not implemented");
                        }
                        break;
                    }
                }
                // The list scrolls back to the top after repopulating.
                m_scrollRect.normalizedPosition = new Vector2(0,1);
            }
            else
            {
                m_noMessagesText.SetActive(true);
                m_scrollPopulator.gameObject.SetActive(false);
            }
        }
        else
        {
            m_noMessagesText.SetActive(false);
            m_scrollPopulator.gameObject.SetActive(false);
        }
    }
    
    protected override void OnActivate()
    {
        base.OnActivate();

        // SyncMessages runs before the local populate; a later change notification rebuilds the
        // list again through the event subscribed in OnStart.
        m_messageCenter.SyncMessages();
        UpdateFacebookConnect();
        PopulateMessages(null);

        AnalyticsEventSystem analyticsSystem = AppSingleton<AnalyticsEventSystem>.GetInstance();
        // It is pushed on activate and selectively popped in OnDismiss, keeping the analytics
        // screen stack paired with panel visibility.
        analyticsSystem.PushToUIStack( AnalyticsEventSystem.UIScreen.MAILBOX );
    }

    protected override void OnDismiss()
    {
        base.OnDismiss();
        AppSingleton<AnalyticsEventSystem>.GetInstance().SelectivelyPopUIStack( AnalyticsEventSystem.UIScreen.MAILBOX );
    }

    public void ClearMessages()
    {
        m_scrollPopulator.Clear();     
    }

    protected override void OnRelease()
    {
        ClearMessages();
        // The handler is removed so that the app-wide MessageCenter stops calling into this
        // released panel.
        m_messageCenter.OnMessagesChanged -= PopulateMessages;
    }

    public void UpdateFacebookConnect()
    {       
        // The button is shown for any account status other than FULL_USER.
        if( AppSingleton<LocalUserSystem>.GetInstance().GetAccountStatus() != LocalUserSystem.AccountStatus.FULL_USER )
        {
            SetFacebookConnectState(true);
        }
        else
        {
            SetFacebookConnectState(false);
        }        
    }

    public void SetFacebookConnectState(bool in_enable)
    {
        m_facebookButton.SetActive(in_enable);       
    }

    public void OnFacebookConnect()
    {
        //graphical/sound reactions on button press
        AppSingleton<AudioSystem>.GetInstance().Play("Select", 0f, 0);
        AppSingleton<AudioSystem>.GetInstance().EndMusicTrack(0.25f);
        // The button is hidden while the login runs, and the callback passed to LoginFull
        // re-evaluates the account status, showing the button again if the user is still not a
        // full user.
        SetFacebookConnectState(false);

        AppSingleton<LocalUserSystem>.GetInstance().LoginFull(null, (LocalUserSystem.ErrorCode msg) =>
        {
            UpdateFacebookConnect();
        });
    }
}
