using System;
using System.Collections.Generic;

/// <summary>
/// @brief Singleton class that manages which popups are displayed.
/// Supports first in first out logic and priority logic.
/// </summary>
public class PopupManager : SceneSingleton<PopupManager>
{
  /// <summary>
  /// Lower values sort first, so HIGHEST, at 1, is shown before LOWEST, at 5. TOTAL is not a real
  /// priority.
  /// </summary>
  public enum Priority
  {
    HIGHEST = 1,
    HIGH = 2,
    MEDIUM = 3,
    LOW = 4,
    LOWEST = 5,
    TOTAL
  }

  // Used to hold information about the pending and active popups
  private struct PopupElementData
  {
    private Priority m_priority;
    private IPopupInternal m_popupInterface;
    private Action m_showAction;

    public PopupElementData(Priority in_priority, IPopupInternal in_popupInterface, Action in_showAction)
    {
      m_priority = in_priority;
      m_popupInterface = in_popupInterface;
      m_showAction = in_showAction;
    }

    public PopupElementData(PopupElementData in_popupElementData)
    {
      m_priority = in_popupElementData.GetPriority();
      m_popupInterface = in_popupElementData.GetPopupInterface();
      m_showAction = in_popupElementData.GetShowAction();
    }

    public Priority GetPriority()
    {
      return m_priority;
    }

    public IPopupInternal GetPopupInterface()
    {
      return m_popupInterface;
    }

    public Action GetShowAction()
    {
      return m_showAction;
    }

    /// <summary>
    /// Two entries count as the same popup when their interfaces match, whatever their priority or
    /// show action, so a popup can be queued only once.
    /// </summary>
    public bool DeepCompare(PopupElementData in_popupData)
    {
      return GetPopupInterface() == in_popupData.GetPopupInterface();
    }
  }

  private bool m_highlightingActive = false;
  private List<PopupElementData> m_pendingPopupList = new List<PopupElementData>();
  private List<PopupElementData> m_activePopupList = new List<PopupElementData>();

  private void Start()
  {
    // Check if highlighting is activated
    m_highlightingActive = SceneSingleton<HighlightingSystem>.GetInstance() != null
                          && SceneSingleton<HighlightingSystem>.GetInstance().IsActive();
  }

  public override void OnRelease()
  {
    UnsubscribeBackButton();
  }

  private void SubscribeBackButton()
  {
    SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Subscribe(InputSubscribers.k_popup,
      OnBackButtonPressed);
  }

  private void UnsubscribeBackButton()
  {
    if (SceneSingleton<InputSystem>.GetInstance() != null)
    {
      SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Unsubscribe(InputSubscribers.k_popup);
    }
  }

  /// <summary>
  /// Sorts the pending list by priority, lowest value first.
  /// </summary>
  private void SortList()
  {
    // If there is more than 1 element in the list we have to sort based on priority
    // otherwise it will be sorted on the next update call
    if (m_pendingPopupList.Count > 1)
    {
      m_pendingPopupList.Sort((PopupElementData x, PopupElementData y) => x.GetPriority().CompareTo(y.GetPriority()));
    }
  }

  #region ListEqualsMethods

  // Deep compare the popup data for if it already exists in the pending popup list
  private bool PendingListContains(PopupElementData in_popupData)
  {
    for (int index = 0; index < m_pendingPopupList.Count; ++index)
    {
      if (m_pendingPopupList[index].DeepCompare(in_popupData))
      {
        return true;
      }
    }

    return false;
  }

  // Deep compare the popup data for if it already exists in the active popup list
  private bool ActiveListContains(PopupElementData in_popupData)
  {
    for (int index = 0; index < m_activePopupList.Count; ++index)
    {
      if (m_activePopupList[index].DeepCompare(in_popupData))
      {
        return true;
      }
    }

    return false;
  }
  #endregion

  // Push popup to queue
  #region PushMethods
  // IPopup Push Methods
  // These methods are used when directly inheriting the IPopup interface.
  // Then it is possible to pass in params as comma seperated values.
  public void Push(IPopup in_popupInterface, Priority in_priority)
  {
    Push(new PopupElementData(in_priority, in_popupInterface, () => { in_popupInterface.OnShow(); }));
  }

  public void Push<T>(IPopup<T> in_popupInterface, Priority in_priority, T in_param)
  {
    Push(new PopupElementData(in_priority, in_popupInterface, () => { in_popupInterface.OnShow(in_param); }));
  }

  public void Push<T1, T2>(IPopup<T1, T2> in_popupInterface, Priority in_priority, T1 in_param1, T2 in_param2)
  {
    Push(new PopupElementData(in_priority, in_popupInterface, () => { in_popupInterface.OnShow(in_param1, in_param2); }));
  }

  public void Push<T1, T2, T3>(IPopup<T1, T2, T3> in_popupInterface, Priority in_priority, T1 in_param1, T2 in_param2, T3 in_param3)
  {
    Push(new PopupElementData(in_priority, in_popupInterface, () => { in_popupInterface.OnShow(in_param1, in_param2, in_param3); }));
  }

  public void Push<T1, T2, T3, T4>(IPopup<T1, T2, T3, T4> in_popupInterface, Priority in_priority, T1 in_param1, T2 in_param2, T3 in_param3, T4 in_param4)
  {
    Push(new PopupElementData(in_priority, in_popupInterface, () => { in_popupInterface.OnShow(in_param1, in_param2, in_param3, in_param4); }));
  }

  /// <summary>
  /// A popup already pending or active is dropped, not queued a second time.
  /// </summary>
  private void Push(PopupElementData in_popup)
  {
    if (!PendingListContains(in_popup) && !ActiveListContains(in_popup))
    {
      m_pendingPopupList.Add(in_popup);
      SortList();
    }
  }
  #endregion

  // Push popup to queue
  #region PushImmediateMethods
  // IPopup Push Methods
  // These methods are used when directly inheriting the IPopup interface.
  // Then it is possible to pass in params as comma seperated values.
  public void PushImmediate(IPopup in_popupInterface)
  {
    PushImmediate(new PopupElementData(Priority.HIGHEST, in_popupInterface, () => { in_popupInterface.OnShow(); }));
  }

  public void PushImmediate<T>(IPopup<T> in_popupInterface, T in_param)
  {
    PushImmediate(new PopupElementData(Priority.HIGHEST, in_popupInterface, () => { in_popupInterface.OnShow(in_param); }));
  }

  public void PushImmediate<T1, T2>(IPopup<T1, T2> in_popupInterface, T1 in_param1, T2 in_param2)
  {
    PushImmediate(new PopupElementData(Priority.HIGHEST, in_popupInterface, () => { in_popupInterface.OnShow(in_param1, in_param2); }));
  }

  /// <summary>
  /// Shows the popup at once on top of the stack, taking focus and the back button from the current
  /// top.
  /// </summary>
  private void PushImmediate(PopupElementData in_popup)
  {
    if(!in_popup.GetPopupInterface().AllowShow())
    {
      return;
    }

    // A popup already active is not stacked again.
    if (!ActiveListContains(in_popup))
    {
      IPopupInternal popupInterface = in_popup.GetPopupInterface();

      // If there already is an item in the list, lose focus on that element and 
      // invoke method and push onto the list
      if (m_activePopupList.Count > 0)
      {
        m_activePopupList[0].GetPopupInterface().OnLoseFocus();

        UnsubscribeBackButton();
      }

      if (!m_highlightingActive)
      {
        // When trying to activate our shown popup check if highlighting has been activated or not
        // Needed to handle tutorials etc. when navigating the map for the first time.
        m_highlightingActive = SceneSingleton<HighlightingSystem>.GetInstance() != null
                              && SceneSingleton<HighlightingSystem>.GetInstance().IsActive();
      }

      // Index 0 is the top of the stack; it gets focus and handles the back button.
      m_activePopupList.Insert(0, in_popup);
      in_popup.GetShowAction()();
      popupInterface.OnGainFocus();

      SubscribeBackButton();

      AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("PopupShown");

      // Remove popup from pending list if it exists
      if (PendingListContains(in_popup))
      {
        m_pendingPopupList.RemoveAll(in_pending => in_pending.DeepCompare(in_popup));
      }
    }
  }
  #endregion

  /// <summary>
  /// New popups from the pending queue are shown only when nothing is active; PushImmediate
  /// bypasses this.
  /// </summary>
  private void Update()
  {
    if (ShouldDisplayPopup())
    {
      RequestNextPopup();
    }
  }

  // Determine when it is ok to display a popup
  private bool ShouldDisplayPopup()
  {
    // Check if list is empty
    if (m_activePopupList.Count == 0)
    {
      return true;
    }

    return false;
  }

  // Called from a popup after it has been hidden
  public void DismissPopup(IPopupInternal in_popupInterface)
  {
    if (m_activePopupList.Count > 0)
    {
      for (int index = 0; index < m_activePopupList.Count; ++index)
      {
        // Make sure the caller is actually active
        if (m_activePopupList[index].GetPopupInterface() == in_popupInterface)
        {
          // If the popup can be dismissed from the stack
          if (m_activePopupList[index].GetPopupInterface().AllowDismissal())
          {
            // Lose focus on top first, so it is possible to gain focus before any removal from the active list takes place.
            // Great for popouts
            if (index == 0)
            {
              m_activePopupList[0].GetPopupInterface().OnLoseFocus();
            }

            UnsubscribeBackButton();

            m_activePopupList[index].GetPopupInterface().OnDismiss();
            m_activePopupList.RemoveAt(index);
            if (m_activePopupList.Count > 0)
            {
              m_activePopupList[0].GetPopupInterface().OnGainFocus();

              SubscribeBackButton();
            }
            // If no popups pending and no popups active, then after this popup dismiss the game should trigger some ingame navigation
            // in context of map.
            else if (m_pendingPopupList.Count == 0 && m_highlightingActive)
            {
              // Runs when the last popup closes with nothing queued while highlighting is active;
              // it needs a last-played level on the island, since GetValue is called unchecked.
              Maybe<LevelsListSystem.LevelInfo> lastPlayedLevelInfo = AppSingleton<LevelProgressSystem>.GetInstance().GetLastPlayedLevelInfoForIsland("BirdIsland");
              AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("LastPopupDismissedWithHighestLevel_BirdIsland_5" + lastPlayedLevelInfo.GetValue().ToIslandNameLevelIndexString());
              m_highlightingActive = false;
            }
          }

          break;
        }
      }
    }
  }

  // Returns true if a popup exists in our list to flash.
  private bool RequestNextPopup()
  {
    if (m_pendingPopupList.Count > 0)
    {
      // Check if highlighting is activated
      m_highlightingActive = SceneSingleton<HighlightingSystem>.GetInstance() != null
                             && SceneSingleton<HighlightingSystem>.GetInstance().IsActive();

      // Pending popups that refuse to show are skipped and left in the queue for a later frame.
      for (int index = 0; index < m_pendingPopupList.Count; ++index)
      {
        IPopupInternal popupInterface = m_pendingPopupList[index].GetPopupInterface();
        if (!popupInterface.AllowShow())
        {
          continue;
        }

        // The list is empty at this point, because Update only calls this then, so the added entry
        // is at index 0.
        m_activePopupList.Add(new PopupElementData(m_pendingPopupList[index]));
        m_pendingPopupList.RemoveAt(index);
        m_activePopupList[0].GetShowAction()();             // Show popup
        popupInterface.OnGainFocus();

        // If back button is enabled we do not want user to be able to enter scene if pause menu is opened
        SubscribeBackButton();

        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("PopupShown");

        break;
      }
    }

    return m_activePopupList.Count > 0;
  }

  // Getters

  public bool IsPopupDisplaying()
  {
    return m_activePopupList.Count > 0;
  }

  /// <summary>
  /// Will return currently displayed popup within popup queue. If none currently are displayed then it will return null.
  /// </summary>
  public IPopupInternal GetDisplayedPopup()
  {
    return m_activePopupList.Count == 0 ? (IPopupInternal)null : m_activePopupList[0].GetPopupInterface();
  }

  /// <summary>
  /// The top popup may handle the back press itself; otherwise it is dismissed.
  /// </summary>
  private void OnBackButtonPressed()
  {
    if (IsPopupDisplaying())
    {
      // Check if event was not handled.
      if (!m_activePopupList[0].GetPopupInterface().HandleBackButtonPress())
      {
        DismissPopup(m_activePopupList[0].GetPopupInterface());
      }
    }
  }
}
