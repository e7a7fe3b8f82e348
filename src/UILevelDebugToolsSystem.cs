using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;

/// <summary>
/// Used to interace with the LevelDebugTools canvas prefab
/// instance.
/// </summary>
public class UILevelDebugToolsSystem : SceneSingleton<UILevelDebugToolsSystem>
{
    /// <summary>
    /// The root view of the menu used to show and hide
    /// </summary>
    [Tooltip("The root view of the menu used to show and hide")]
    public GameObject m_rootView;

    private Text m_colliderViewButtonText;
    private CV_Camera m_colliderView;

    private readonly string k_colliderViewOn = "Collider View On";
    private readonly string k_colliderViewOff = "Collider View Off";
    private readonly string k_colliderViewButtonName = "ColliderView";
    private readonly string k_colliderViewButtonChildName = "Text";

    public override void OnAwake()
    {
    }


    private void Start()
    {
        InitWOFDebug();
        // InitWOFDebug runs before Hide, so the outcome list is found and hidden before the root
        // view is switched off.
        Hide();
    }

    /// <summary>
    /// Handles showing the debug canvass options
    /// </summary>
    public void Show()
    {
        m_rootView.SetActive(true);
        
        if (SceneSingleton<PauseSystem>.GetInstance () != null) {
            SceneSingleton<PauseSystem>.GetInstance().Pause();
        }
        
    }

    /// <summary>
    /// Handles hiding the debug canvas options
    /// </summary>
    public void Hide()
    {
        if (SceneSingleton<PauseSystem>.GetInstance () != null) {
            SceneSingleton<PauseSystem>.GetInstance().Unpause();
        }
        m_rootView.SetActive(false);
    }

    /// <summary>
    /// Handles the case that the close button gets pressed
    /// </summary>
    public void OnClosePressed()
    {
        Hide();
    }

    /// <summary>
    /// Handles when restart level has been called
    /// </summary>
    public void OnRestartPressed()
    {
        // Both events fire first, while the level is still loaded, so listeners can still read its
        // state.
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("DebugUsed");
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("LevelQuitted");
        // Hide also unpauses, releasing the pause taken in Show before the scene reloads.
        Hide();
        // KillAll(false) kills every running tween without completing it, so no completion
        // callbacks fire into a scene that is about to be replaced.
        DOTween.KillAll(false);

        // Objective progress is cleared before the reload, so the restarted level starts from
        // zero.
        AppSingleton<ObjectiveSystem>.GetInstance().ResetProgress();
        if (AppSingleton<WoFDataSystem>.GetInstance() != null)
        {
            AppSingleton<WoFDataSystem>.GetInstance().OnRestart();
        }

        AppSingleton<SceneLoadSystem>.GetInstance().ReloadScene();
    }

    /// <summary>
    /// Handles the case that the room complete button got pressed
    /// </summary>
    public void OnRoomCompletePressed()
    {
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("DebugUsed");
        // This only acts while a launchable is loaded. With none, only the DebugUsed event fires.
        if (SceneSingleton<LauncherSystem>.GetInstance().GetCurrentLaunchable().HasValue())
        {
            // This stops only coroutines started on this component.
            StopAllCoroutines();
            Hide();
            SceneSingleton<AimingSystem>.GetInstance().CancelAiming();

            // remove drops to enact instant fail room completion
            if (AppSingleton<WoFDataSystem>.GetInstance() != null)
            {
                AppSingleton<WoFDataSystem>.GetInstance().Debug_ClearDropGenerator();
            }
        }
    }
    
    /// <summary>
    /// Handles when the a birds loss condition is met
    /// </summary>
    public void OnDismissBirdPressed()
    {
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("DebugUsed");
        if (SceneSingleton<LauncherSystem>.GetInstance().GetCurrentLaunchable().HasValue())
        {
            StopAllCoroutines();
            Hide();
            
            var bird = SceneSingleton<LauncherSystem>.GetInstance().GetCurrentLaunchable().GetValue().GetComponent<BirdController>();
        }
    }
    
    /// <summary>
    /// Handles the case that the collider view button is pressed
    /// </summary>
    public void OnColliderViewPressed()
    {
        if (m_colliderView != null && m_colliderViewButtonText != null)
        {
            // The button text names the action of the next press, so it reads "Off" while the view
            // is enabled.
            m_colliderView.enabled = !m_colliderView.enabled;

            if (m_colliderView.enabled)
            {
                m_colliderViewButtonText.text = k_colliderViewOff;
            }
            else
            {
                m_colliderViewButtonText.text = k_colliderViewOn;
            }
        }
        // Hide runs even when the collider view was never set up.
        Hide();
    }

    /// <summary>
    /// Gets called when the user load from Map
    /// </summary>
    public void OnToMapButtonPressed()
    {
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("DebugUsed");
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("LevelQuitted");
        Hide();
        DOTween.KillAll(false);

        LevelsListSystem.LevelInfo info = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(SceneLoadSystem.GetCurrentSceneName()); 
        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.LEVEL_CANCELLED,new string[] {info.ProgressNumber.ToString(),info.LevelName,info.IslandName});
        AppSingleton<SocialChallengeSystem>.GetInstance().OnLevelLeft(info);

        AppSingleton<SceneLoadSystem>.GetInstance().LoadScene(SceneLoadSystem.Scenes.MAP);
    }

    // WoF OUTCOME DEBUG
    private const string k_outcomeSelectionDebug = "OutcomeSelectionDebug";
    private HideableObject m_wofOutcomesHidable;
    private UIDebugWoFOutcomeSelection m_wofOutcomeSelection;

    private const int k_parentSearchDepth = 10;

    /// <summary>
    /// wof debug outcomes
    /// </summary>
    public void OnWoFOutcomePressed()
    {
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("DebugUsed");
        DOTween.KillAll(false);
        // The selection component is fetched and initialised once, on the first press, and reused
        // after that.
        if (m_wofOutcomeSelection == null)
        {
            m_wofOutcomeSelection = m_wofOutcomesHidable.GetComponent<UIDebugWoFOutcomeSelection>();
            m_wofOutcomeSelection.Initialise(SceneLoadSystem.GetCurrentSceneName(),false);
        }
        Hide();
        m_wofOutcomesHidable.Show();
        // Picking an outcome then restarts the level through OnRestartPressed. The action is set
        // again on every press.
        m_wofOutcomeSelection.SetAdditionalClickAction(OnRestartPressed);
    }


    public void OnAddScorePressed()
    {
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("DebugUsed");
        // Add 100,000 score.
        LevelScoreSystem.ScoreEffects effect = new LevelScoreSystem.ScoreEffects();

        // A flat 100,000 is added without raising the multiplier.
        effect.IncreasesMultiplier = false;
        effect.Score = 100000;
        SceneSingleton<LevelScoreSystem>.GetInstance().AddScore(effect,Vector3.zero,true,default(Vector3));
    }

    public void DiscardPremium()
    {
        InventoryStorageUtils.DiscardPremium();
    }
    public void OnRebuildingDrop()
    {
        SceneSingleton<RebuildingSystem>.GetInstance ().RequestOnDebugActivation ();
        Hide();
    }

    public void OnCoinChestPressed(){
        // The next chest is the opened count plus one, capped at the chest total. With 3 of 5
        // opened it is 4; with 5 of 5 opened it stays 5.
        int currentChestCount = AppSingleton<GoldChestCeremonySystem>.GetInstance ().GetNumberOfChestsOpened ()+1;
        if (currentChestCount>GoldChestEconomyMetadata.GetNumberOfChestsInEconomy()) {
            currentChestCount=GoldChestEconomyMetadata.GetNumberOfChestsInEconomy();
        }
        Maybe<GoldChestEconomyMetadata.GoldChestMetadata.Chest> nextOpenChest = GoldChestEconomyMetadata.GetGoldChestValue (currentChestCount);
        // The target is 30 coins short of that chest's requirement, floored at 0. A requirement of
        // 500 gives 450; one of 20 gives 0.
        int countToReachNextChest = nextOpenChest.GetValue ().coinsRequired - 30;
        countToReachNextChest = Mathf.Max(countToReachNextChest, 0);

        InventoryStorage inventory = AppSingleton<PlayerInventory>.GetInstance ().GetStorage ();
        // The difference sets the balance to exactly the target. With a target of 450 and 600
        // held, 150 are removed; with 400 held, 50 are added.
        int difference = countToReachNextChest - inventory.GetAmount (InventoryItemType.GRIND_CURRENCY);

        if (difference > 0) {
            inventory.AddItem (InventoryItemType.GRIND_CURRENCY, difference, false, false, false);
        } else if (difference < 0) {
            inventory.RemoveItem (InventoryItemType.GRIND_CURRENCY, Mathf.Abs(difference));
        }
    }

    private void InitWOFDebug()
    {
        var outcomeSelectionDebugList = GameObjectUtils.FindChildByName(gameObject, k_outcomeSelectionDebug);
        if (m_wofOutcomesHidable == null)
        {
            m_wofOutcomesHidable = outcomeSelectionDebugList.GetValue().GetComponent<HideableObject>();
            // On the first lookup the list is shown and then hidden, so it always ends hidden.
            m_wofOutcomesHidable.Show();
        }
        m_wofOutcomesHidable.Hide();
    }

    /// <summary>
    /// Following method takes the gameobject that includes the script and creates the collider view structure on it,
    /// to enable the collider view, just make another gameobject with a button and add the methods to toggle
    /// and change the button text, then run this method to setup the functionality. Again, you need to make sure
    /// the icons have no raycast target and the main camera has the camera view script on it, and make
    /// sure all the flags are on.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    private void InitializeColliderView()
    {
        // Both fields are cleared first, so OnColliderViewPressed does nothing if the lookup below
        // finds no button or text.
        m_colliderView = null;
        m_colliderViewButtonText = null;

        //Set up the view itself
        
        GameObject colliderButton = GameObject.Find(k_colliderViewButtonName);
        if (colliderButton != null)
        {
            Transform child = colliderButton.transform.FindChild(k_colliderViewButtonChildName);
            if (child != null)
            {
                m_colliderViewButtonText = child.gameObject.GetComponent<Text>();
            }
        }

        // Ensure button has on text.
        m_colliderViewButtonText.text = k_colliderViewOn;
        
        // The view is added to the main camera and starts disabled, so the button text "On"
        // matches its state.
        m_colliderView = Camera.main.gameObject.AddComponent<CV_Camera>();
        m_colliderView.enabled = false;
        m_colliderView.Set(CV_Camera.Flags.Boxes);
        m_colliderView.Set(CV_Camera.Flags.Spheres);
        m_colliderView.Set(CV_Camera.Flags.Capsules);
        m_colliderView.Set(CV_Camera.Flags.Meshes);
        m_colliderView.Set(CV_Camera.Flags.NoDepth);
        m_colliderView.Set(CV_Camera.Flags.NoGUI);
        m_colliderView.Set(CV_Camera.Flags.NoFaces);
        m_colliderView.Set(CV_Camera.Flags.NoTriggers);
        // NoLines is cleared while the other flags are set, so collider outlines are drawn.
        m_colliderView.Clear(CV_Camera.Flags.NoLines);
    }
}
