using UnityEngine;

/// <summary>
/// A system for controlling the debug menu in the map screen.
/// Main responsibilities are swapping between sub menus, and describing
/// the actions that take place in the menu. These don't all interact with
/// their sub menus but should be apparent.
/// </summary>
public class UIMapScreenDebugMenuController : SceneSingleton<UIMapScreenDebugMenuController>
{
    private const string k_showMenuHidableName = "ShowDebug";
    private const string k_debugMenuHidableName = "DebugMenu";
    private const string k_inventoryMenuHidableName = "InventoryDebug";
    private const string k_sceneSelectionMenuHidableName = "SceneSelectionDebug";
    private const string k_wofOutcomeSelectionMennuHidableName = "OutcomeSelectionDebug";

    // Hiding/Showing menus
    private HideableObject m_showMenuButton;
    private HideableObject m_debugMenu;
    private HideableObject m_inventoryMenu;
    private HideableObject m_sceneSelectionMenu;
    private HideableObject m_wofOutcomeSelectionMenu;

    // Unity functions -------------
    
    /// <summary>
    /// As UIMapScreenDebugMenuController is an object in the scene which exists across both
    /// scenes, in order that something doesn't break Start nust be used over Awake or OnAwake,
    /// to initialise anything that matters
    /// </summary>
    private void Start()
    {
        m_showMenuButton = GetHideableObjectFromGameObjectName(k_showMenuHidableName);
        if (AppSingleton<DebugUIToggleSystem>.GetInstance().ShouldShowDebugUI())
        {
            m_showMenuButton.Hide();
        }

        // The main debug menu is this object's own HideableObject.
        m_debugMenu = GetComponent<HideableObject>();
        m_debugMenu.Hide();

        m_inventoryMenu = GetHideableObjectFromGameObjectName(k_inventoryMenuHidableName);
        m_inventoryMenu.Hide();

        m_sceneSelectionMenu = GetHideableObjectFromGameObjectName(k_sceneSelectionMenuHidableName);
        m_sceneSelectionMenu.Hide();

        m_wofOutcomeSelectionMenu = GetHideableObjectFromGameObjectName(k_wofOutcomeSelectionMennuHidableName);
        m_wofOutcomeSelectionMenu.Hide();

        // The show button's active state follows DebugUIToggleSystem. It updates through
        // ToggleShowMenuButton until OnRelease unsubscribes.
        m_showMenuButton.gameObject.SetActive(AppSingleton<DebugUIToggleSystem>.GetInstance().ShouldShowDebugUI());
        AppSingleton<DebugUIToggleSystem>.GetInstance().OnDebugStatusChanged += ToggleShowMenuButton;
    }

    /// <summary>
    /// Searches through all the names and finds the corresponding hideable object for that name
    /// </summary>
    /// <returns>Hideable object.</returns>
    /// <param name="in_objectName">In object name.</param>
    private HideableObject GetHideableObjectFromGameObjectName(string in_objectName)
    {
        // The named object must be active in the scene, because GameObject.Find skips inactive
        // objects.
        return (HideableObject)GameObject.Find(in_objectName).GetComponent<HideableObject>();
    }

    /// <summary>
    /// Shows the inventory menu and hides the main debug menu
    /// </summary>
    public void ShowDebugInventoryMenu()
    {
        m_debugMenu.Hide();
        m_sceneSelectionMenu.Hide();
        m_inventoryMenu.Show();
        AppSingleton<AudioSystem>.GetInstance().Play("MenuOn");
    }
    
    public override void OnRelease()
    {
        // To ensure this only disables if we made it, if its created on-the-fly in the editor
        // this can cause undefined behaviour, making this no longer needed.
        if (AppSingleton<DebugUIToggleSystem>.GetInstance() != null)
        {
            AppSingleton<DebugUIToggleSystem>.GetInstance().OnDebugStatusChanged -= ToggleShowMenuButton;
        }
    }

    public void ToggleShowMenuButton()
    {
        m_showMenuButton.gameObject.SetActive(AppSingleton<DebugUIToggleSystem>.GetInstance().ShouldShowDebugUI());
    }
    
    /// <summary>
    /// Shows the scene selection menu and hides the main debug menu
    /// </summary>
    public void ShowDebugSceneSelectionMenu()
    {
        m_debugMenu.Hide();
        m_inventoryMenu.Hide();
        m_sceneSelectionMenu.Show();
        AppSingleton<AudioSystem>.GetInstance().Play("MenuOn");
    }

    /// <summary>
    /// Shows the main debug menu
    /// </summary>
    public void ShowMainDebugMenu()
    {
        // Every other menu, including the show button, is hidden before the main menu is shown, so
        // only one is visible at a time.
        m_sceneSelectionMenu.Hide();
        m_inventoryMenu.Hide();
        m_showMenuButton.Hide();
        m_wofOutcomeSelectionMenu.Hide();
        m_debugMenu.Show();
        AppSingleton<AudioSystem>.GetInstance().Play("MenuOn");
    }

    /// <summary>
    /// Shows the wof outcome selection menu and the main debug menu
    /// </summary>
    public void ShowWoFDebugMenu()
    {
        // The main menu is hidden too, so the outcome list is the only debug view shown.
        m_sceneSelectionMenu.Hide();
        m_inventoryMenu.Hide();
        m_showMenuButton.Hide();
        m_debugMenu.Hide();
        m_wofOutcomeSelectionMenu.Show();
        AppSingleton<AudioSystem>.GetInstance().Play("MenuOn");
    }

    /// <summary>
    /// Shows the debug button on the map screen
    /// </summary>
    public void CloseMainDebugMenu()
    {
        m_debugMenu.Hide();
        // Closing the menu brings back the button that reopens it.
        m_showMenuButton.Show();
        AppSingleton<AudioSystem>.GetInstance().Play("CloseUI");
    }

    /// <summary>
    /// Runs a message center sync.
    /// </summary>
    public void SyncMessageCenter()
    {
        AppSingleton<MessageCenter>.GetInstance().SyncMessages();
    }

    /// <summary>
    /// Registers the test device with Parse for Android
    /// </summary>
    public void RegisterTestDevice()
    {
        AppSingleton<MilenorInitSystem>.GetInstance().RegisterTestDevice();
    }

    public void UnlockNextLevel()
    {
        // The unlock actions only close the menu.
        CloseMainDebugMenu();
    }
    
    public void UnlockNext5Levels()
    {
        CloseMainDebugMenu();
    }
    
    public void UnlockNext20Levels()
    {
        CloseMainDebugMenu();
    }
    
    public void UnlockAllLevels()
    {
        CloseMainDebugMenu();
    }
    
    /// <summary>
    /// Used to test the fake Digimarc capability, disabled unless useful.
    /// </summary>
    public void FakeDigimarcReward()
    {
        PluginHandler pluginHandler = AppSingleton<PluginHandler>.GetInstance();

        if (pluginHandler == null)
        {
            return;
        }
    }

    /// <summary>
    /// Discard the premium. Which should restore it back to it's inital spawn locations
    /// </summary>
    public void DiscardPremium()
    {
        InventoryStorageUtils.DiscardPremium();
    }

    /// <summary>
    /// Discards (take away) the Energy from the Local Player's Inventory
    /// </summary>
    public void DiscardEnergy()
    {        
        // Each press removes one energy.
        AppSingleton<PlayerInventory>.GetInstance().GetStorage().RemoveItem(InventoryItemType.ENERGY, 1);
    }


    public void OnClickClearChallenge(){
        if (AppSingleton<SocialChallengeSystem>.GetInstance () != null) {
            AppSingleton<SocialChallengeSystem>.GetInstance ().Reset ();
            if (AppSingleton<PlayerInventory>.GetInstance () != null) {
                int quantity = AppSingleton<PlayerInventory>.GetInstance ().GetStorage ().GetAmount (InventoryItemType.SOCIAL_CURRENCY);
                // The whole social currency balance is removed in one call. Nothing is attempted
                // when it is zero, and a failed removal is only logged.
                if (quantity > 0 && InventoryStorageUtils.TryRemoveItem (AppSingleton<PlayerInventory>.GetInstance ().GetStorage (), InventoryItemType.SOCIAL_CURRENCY, quantity) == false) {
                    LogUtils.ErrorLog ( string.Format ("{0}::Reset - Could not remove social currency. attempted to remove {1} items", GetType (), quantity)); 
                }
            }
            // HATCH_SYNC loads after the reset, and only when a SocialChallengeSystem exists.
            AppSingleton<SceneLoadSystem>.GetInstance ().LoadScene (SceneLoadSystem.Scenes.HATCH_SYNC);
        }
    }


    /// <summary>
    /// For every local friend: Request a "Generic" Gift to be sent, with no additional Specification data.
    /// 
    /// Specification data is Metadata about the Gift's Jackpot, Reward, or Spawning.  Example:  
    /// Adding 'icerink' to the Spec will prioritize the Ice Rink as the next level.
    /// 
    /// NOTE: This does send an actual Gift --- but the data is only Generic, so the gift 
    /// won't actually DO anything.
    /// </summary>
    public void OnSendGifts() {
        if (AppSingleton<GiftingSystem> .GetInstance() != null) {

            string [] friendIDs = AppSingleton<LocalUserSystem>.GetInstance().GetFriendsManager().GetFriendIDs();

            // One generic gift goes to each friend ID. An empty friend list sends nothing.
            for (int i=0; i < friendIDs.Length; i++)
            {
                AppSingleton<GiftingSystem> .GetInstance().SendGift(friendIDs[i], MessageCenter.GetLocalUserNameOrFallback(),GiftingSystem.GiftingMessage.Specification.GENERIC );                
            }
        }
    }

    public void OnRushTimedReward(){
        if (SceneSingleton<TimedRewardSystem>.GetInstance() != null) {
        }
    }
}
