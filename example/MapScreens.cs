// The Map's screens in the start: the village's markers, signs and buildings, the store and sale, the message center,
// concatenated onto the Map scene's tables in Program.cs; the store's catalogue as the device's store lists it; and
// the player's visit to each screen once the Map is up.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class MapScreens
{
    private static readonly string[] k_buildings = { "AIMLINE", "STICKY", "WARP", "ICEWAND", "BOUNCY" };

    /// <summary>The map segment that holds the village, at the start of the island's rail.</summary>
    public const string k_villageSegment = "BirdIsland_Segment1";

    /// <summary>The screens' objects on the Map that the code finds by name (see Program.k_sceneObjects): the sale and the message center.</summary>
    public static readonly string[] k_objects =
    {
        "DarkeningSystem DarkeningSystem",
        "SalesCanvas Canvas SalesUIController BlurImageController GleamAnimator", " Blur RawImage", " Background Image", " Loading", "  LoadingText TextMeshProUGUI", "  LoadingAnim LoadingAnimController", "   LoadingAnim",
        " SalesRoot", "  InsetPanel Image", "  Bird Image UISpriteSetter", "  GodRay", "  SaleShine", "  SaleTitle TextMeshProUGUI", "  MainSaleItemSmallIcon Image UISpriteSetter",
        "  MainSaleAmount TextMeshProUGUI", "  PrevMainSaleAmount TextMeshProUGUI", "  Divider", "  PlusText TextMeshProUGUI", "  BonusArea", "  DiscountBacking", "   DiscountText TextMeshProUGUI",
        "  TimerText TextMeshProUGUI", "  BuyButton Image Button", "   BuyText TextMeshProUGUI", "  ExitButton Image Button",
        "MediaCenter Canvas UIMediaCenterController BlurImageController", " Blur RawImage", " InboxPanel UIMessageCenterController", "  InboxUI", "   Scroll ScrollRect UIScrollPopulator", "    Content GridLayoutGroup",
        "   FacebookButton Image Button", "   NoMessages", " XPromoPanel UINewsfeedController", "  DisplayPanel", "  LoadingBackingImage", " CplPanel UINewsfeedController", "  DisplayPanel", "  LoadingBackingImage",
        " EventPanel UINewsfeedController", "  DisplayPanel", "  LoadingBackingImage",
        " MailCountImage", "  MailCount TextMeshProUGUI", " ButtonsPanel",
        "  MediaMailButton Image Button UISpriteSetter AspectRatioFitter", "   Icon Image", "  MediaXPromoButton Image Button UISpriteSetter AspectRatioFitter", "   Icon Image", "   NewXPromoIcon",
        "  MediaCplButton Image Button UISpriteSetter AspectRatioFitter", "   Icon Image", "   NewCplIcon", "  MediaEventButton Image Button UISpriteSetter AspectRatioFitter", "   Icon Image", "   NewEventIcon",
    };

    /// <summary>The store screen's scene, loaded over the Map by StorefrontUISystem.</summary>
    public static readonly string[] k_storefront =
    {
        "StorefrontCanvas Canvas StorefrontUIController BlurImageController GleamAnimator", " Blur RawImage", " Gleam",
        " StorefrontUI HideableObject", "  Background", "   StoreIcon Image", "   RibbonBGLeft", "    CustomText TextMeshProUGUI",
        "   RibbonBGRight", "    CustomText TextMeshProUGUI", "  ScrollList UIRectScrollController UIScrollPopulator", "   Content",
        "  Priority", "   StorefrontPriorityElementLeft StorefrontElementController", "    ButtonText TextMeshProUGUI", "    QuantityText TextMeshProUGUI",
        "    Icon Image UISpriteSetter", "    RibbonBG", "     CustomText TextMeshProUGUI",
        "   StorefrontPriorityElementRight StorefrontElementController", "    ButtonText TextMeshProUGUI", "    QuantityText TextMeshProUGUI",
        "    Icon Image UISpriteSetter", "    RibbonBG", "     CustomText TextMeshProUGUI",
        " Loading", "  LoadingText TextMeshProUGUI", "  LoadingAnim LoadingAnimController", "   LoadingAnim",
    };

    /// <summary>The village segment's objects: streamed in once the Map's systems have started, as the segment scene holds them.</summary>
    public static readonly string[] k_village = MapScene.k_segment.Concat(new[] { "VillageConstructionSystem VillageConstructionSystem", " VillageMarkers" })
        .Concat(k_buildings.SelectMany(b => new[] { "  Marker_" + b + " VillageMarkerController", "   Construct Animator ParticleSystem", "    Node" }))
        .Concat(new[] { " Debris VillageDebrisController" }).Concat(k_buildings.Select(b => "  " + b + "_PartyBits_Node"))
        .Concat(new[] { "aim_info", "sticky_info", "ghost_info", "freeze_info", "bounce_info", "IslandSelect UIIslandSelectButton", " IslandSelectButton Image Button",
                        " PreReleaseTimerBar", "  Timer TextMeshProUGUI", " PostReleaseBar", " IslandSelectIcon Image UISpriteSetter", " MovieLogo" }).ToArray();

    /// <summary>The screens' buttons: button, system, method.</summary>
    public static readonly string[][] k_buttons =
    {
        new[] { "VillageButton", "UIMapHudController", "OnClickJumpToVillage" }, new[] { "LastLevelButton", "UIMapHudController", "OnClickJumpToMap" },
        new[] { "SaleButton", "UIMapHudController", "OnClickSaleButton" }, new[] { "MailButton", "UIMapHudController", "OnClickMailButton" },
        new[] { "SocialButtonPanel", "UIMapHudController", "OnSocialClick" },
    };

    /// <summary>The prefabs that the screens load by path.</summary>
    public static readonly Dictionary<string, string[]> k_prefabs = new Dictionary<string, string[]>
    {
        { "Storefront/StorefrontElement", new[] { "StorefrontElement StorefrontElementController", " ButtonText TextMeshProUGUI", " QuantityText TextMeshProUGUI", " Icon Image UISpriteSetter", " Divider", " RibbonBG", "  CustomText TextMeshProUGUI" } },
        { "Messaging/OneButtonMessage", new[] { "OneButtonMessage", " Avatar Image", " NameText Text", " MainText TextMeshProUGUI", " Button Image Button", "  ButtonIcon Image UISpriteSetter", "  ActionText TextMeshProUGUI" } },
        { "Storefront/SaleBonusAward", new[] { "SaleBonusAward", " Icon Image UISpriteSetter", " Amount TextMeshProUGUI" } },
        { "Village/SignCanvas", new[] { "SignCanvas Canvas UIBuildingSignController", " Icon Image UISpriteSetter", " Amount", "  Text TextMeshProUGUI" } },
        { "Village/CallToActionCanvas", new[] { "CallToActionCanvas Canvas UICallToActionController DarkeningController", " CallToActionButton Image Button", "  ActionIcon Image UISpriteSetter",
                                                " ProgressBar UIProgressBar", "  Backing Image", "  Fill Image", "  Text TextMeshProUGUI" } },
    }.Concat(k_buildings.Select(b => new KeyValuePair<string, string[]>("Village/VillageBuilding_" + b, new[] { "VillageBuilding_" + b + " Animator", " Loc_CallToAction" })))
     .ToDictionary(p => p.Key, p => p.Value);

    /// <summary>The settings that the screens' objects and prefabs carry in the inspector.</summary>
    public static void Inspect(Component in_component)
    {
        switch (in_component)
        {
            case VillageMarkerController marker:
                marker.m_type = (VillageBuilding.Type)Enum.Parse(typeof(VillageBuilding.Type), marker.name.Substring("Marker_".Length));
                break;
            case UISpriteSetter sprite when string.IsNullOrEmpty(sprite.m_atlasFilePath):
                sprite.m_atlasFilePath = "SharedUI/SharedUI";
                sprite.m_spriteKey = sprite.m_spriteKey ?? string.Empty;
                break;
            case UIRectScrollController scroll:
                ((RectTransform)scroll.transform).sizeDelta = new Vector2(600, 800);
                break;
            case Button buy when buy.name == "BuyButton":
                buy.onClick.AddListener(() => buy.GetComponentInParent<SalesUIController>().OnPurchasePressed());
                break;
            case Button exit when exit.name == "ExitButton":
                exit.onClick.AddListener(() => exit.GetComponentInParent<SalesUIController>().Hide());
                break;
            case Button islands when islands.name == "IslandSelectButton" && islands.transform.parent.GetComponent<UIIslandSelectButton>() != null:
                islands.onClick.AddListener(() => islands.GetComponentInParent<UIIslandSelectButton>().OnClickIslandSelect());
                break;
            case Button action when action.name == "CallToActionButton":
                // Bound to the prefab's controller, as the inspector binds it: each copy's button calls its own.
                action.onClick.AddListener(action.transform.parent.GetComponent<UICallToActionController>().OnClickActionButton);
                break;
            case Button facebook when facebook.name == "FacebookButton":
                facebook.onClick.AddListener(() => facebook.GetComponentInParent<UIMessageCenterController>().OnFacebookConnect());
                break;
            case Image fill when fill.name == "Fill" && fill.transform.parent.GetComponent<UIProgressBar>() != null:
                fill.transform.parent.GetComponent<UIProgressBar>().m_fillRect = (RectTransform)fill.transform;
                break;
            case TMPro.TMP_Text text when text.name == "Text" && text.transform.parent.GetComponent<UIProgressBar>() != null:
                text.transform.parent.GetComponent<UIProgressBar>().m_text = text;
                break;
            case AspectRatioFitter fitter:
                fitter.aspectRatio = 1;
                break;
        }
    }

    /// <summary>
    /// The device's store as the host stands in for it: it lists each product that the game's IAP data names, at a
    /// price as the store shows it. Payments still answer unpaid.
    /// </summary>
    public static void ListStoreProducts()
    {
        JObject iap = JObject.Parse(Resources.Load<TextAsset>("Economy/IAP2.7").text);
        foreach (JToken product in iap["iaps"].Concat(iap["timedIap"]).Concat(iap["logicIap"]))
        {
            string id = (string)product["productId"];
            Rcs.ServicePayment.Catalog.Add(new Rcs.Payment.Product(id, id, "$" + (0.99 + Rcs.ServicePayment.Catalog.Count).ToString("0.00")));
        }
    }

    private static int s_step;
    private static int s_wait;
    private static UIMapHudController s_leftMap;

    /// <summary>Whether the player has visited each screen.</summary>
    public static bool Visited => s_step >= k_steps.Length;

    /// <summary>The player's visit to each of the Map's screens, one step at a time: a step waits until what it presses is shown.</summary>
    private static readonly Func<bool>[] k_steps =
    {
        () => Done("opening the village: " + Press("VillageButton")),
        () =>
        {
            VillageBuildingSystem village = SceneSingleton<VillageBuildingSystem>.GetInstance();
            if (village == null) return Done("no village on this map");
            UICallToActionController action = UnityEngine.Object.FindObjectsOfType<UICallToActionController>().FirstOrDefault(c => c.transform.Find("CallToActionButton").gameObject.activeSelf);
            Debug.Log("[host] village: aim line building " + village.GetBuildingState(VillageBuilding.Type.AIMLINE) + ", sticky building " + village.GetBuildingState(VillageBuilding.Type.STICKY)
                      + ", buildings standing " + UnityEngine.Object.FindObjectsOfType<VillageBuildingController>().Length);
            if (action != null)
            {
                InventoryItemType powerUp = InventoryItemTypeUtils.GetPowerUpForBuilding(action.GetComponentInParent<VillageBuildingController>().BuildingType);
                int before = Amount(powerUp);
                action.transform.Find("CallToActionButton").GetComponent<Button>().onClick.Invoke();
                Debug.Log("[host] pressing the collect button of the " + powerUp + " building: " + before + " -> " + Amount(powerUp));
            }
            return true;
        },
        // From the village, Level_1's marker is in view: the player taps it, and its card shows the stars of its rank.
        () => { MapScene.TapMarker("Level_1", TouchPhase.Began); s_wait = 1; return Done("tapping Level_1's marker from the village"); },
        () => { MapScene.TapMarker("Level_1", TouchPhase.Ended); s_wait = 1; return true; },
        () =>
        {
            Input.SetTouches();
            LevelCardController card = UnityEngine.Object.FindObjectOfType<LevelCardController>();
            Button close = card.gameObject.FindChildByName("CloseButton").GetValue().GetComponent<Button>();
            if (!card.IsVisible() || !close.interactable) return false;
            // The stars come in 0.3 seconds apart once the card is in.
            s_wait = 40;
            MapScene.ReportCard(card, "the tap shows");
            return true;
        },
        () =>
        {
            LevelCardController card = UnityEngine.Object.FindObjectOfType<LevelCardController>();
            Button close = card.gameObject.FindChildByName("CloseButton").GetValue().GetComponent<Button>();
            Debug.Log("[host] the card's stars: " + card.GetComponentsInChildren<LevelCardStarController>().Count(s => s.GetComponent<MeshRenderer>().enabled) + " shown for rank "
                      + AppSingleton<LevelProgressSystem>.GetInstance().GetHighestRankForLevel(LevelsListSystem.GetInstance().GetLevelInfoForLevelName("Level_1")) + "; its CloseButton enabled " + close.interactable);
            close.onClick.Invoke();
            return Done("pressing the card's CloseButton");
        },
        // The jump-to-map button shows while the highest unlocked level is far along the rail from the camera's focus.
        () => !SceneSingleton<PopupManager>.GetInstance().IsPopupDisplaying() && Done("LastLevelButton shown " + (GameObject.Find("LastLevelButton")?.activeInHierarchy ?? false)
              + ", the highest unlocked level's marker " + AheadOfFocus() + " units beyond the camera's focus") && Done("back to the levels: " + Press("LastLevelButton")),
        () => !(GameObject.Find("LastLevelButton")?.activeInHierarchy ?? false) && Done("the camera came back: the highest unlocked level's marker " + AheadOfFocus() + " units beyond its focus"),
        () =>
        {
            Press("TimedChestPanel");
            s_wait = 3;
            return Done("pressing the timed chest before its time: chests waiting " + AppSingleton<MiscellaneousStorage>.GetInstance().GetPendingTimedRewardChests());
        },
        () => Done("the chest punches: scale " + GameObject.Find("TimedChestPanel").transform.localScale.x.ToString("0.00") + ", chests waiting " + AppSingleton<MiscellaneousStorage>.GetInstance().GetPendingTimedRewardChests()
                   + ", its timer \"" + GameObject.Find("TimedChestPanel").transform.Find("TimerText").GetComponent<TMPro.TMP_Text>().text + "\""),
        () => Done("pressing the Map's ZapparButton: " + Press("ZapparButton") + "; the device refuses the camera"),
        () => Done("pressing the Map's DigimarcButton: " + Press("DigimarcButton")),
        () => Digimarc("PositiveButton"),
        () => Digimarc("DigimarcPanel/CloseButton"),
        () => Done("the Digimarc screen closed: " + !SceneSingleton<PopupManager>.GetInstance().IsPopupDisplaying()),
        () =>
        {
            Debug.Log("[host] the store lists " + string.Join(", ", Rcs.ServicePayment.Catalog.Select(p => p.GetId() + " " + p.GetPrice())));
            SceneSingleton<UIMapHudController>.GetInstance().ShowStore();
            return Done("pressing the premium bar's store button");
        },
        () => Buy(GameObject.Find("StorefrontCanvas"), () => UnityEngine.Object.FindObjectsOfType<StorefrontElementController>().First(e => e.transform.parent.name == "Content").OnButtonPressed()),
        () => Okay(() => GameObject.Find("StorefrontCanvas").GetComponent<StorefrontUIController>().Hide()),
        () =>
        {
            GameObject sale = GameObject.Find("SaleButton");
            Debug.Log("[host] sale listed " + AppSingleton<SalesProgressSystem>.GetInstance().IsSaleListed("level_sale") + ", sale button shown " + (sale != null && sale.activeInHierarchy));
            return Done("pressing the sale button: " + Press("SaleButton"));
        },
        () => Buy(GameObject.Find("BuyButton"), () => Press("BuyButton"), "sale: " + Text("SaleTitle") + ", " + Text("MainSaleAmount") + " for " + Text("BuyText") + ", ends in " + Text("SalesCanvas/SalesRoot/TimerText")
                                                                            + ", the sale button's timer " + GameObject.Find("SaleButton")?.GetComponentInChildren<TMPro.TMP_Text>(true)?.text),
        () => Okay(() => { }),
        // The sale's exit is refused until its button has faded back in after the failure box: the player presses it again.
        () => !Press("ExitButton") || !(SceneSingleton<PopupManager>.GetInstance().GetDisplayedPopup() is SalesUIController) && Done("the sale closed"),
        () =>
        {
            SocialChallengeSystem challenge = AppSingleton<SocialChallengeSystem>.GetInstance();
            Debug.Log("[host] social tickets " + Amount(InventoryItemType.SOCIAL_CURRENCY) + ", challenge " + challenge.GetChallengeId() + " " + challenge.GetChallengeState()
                      + ", social button shown " + (GameObject.Find("SocialButtonPanel")?.activeInHierarchy ?? false));
            return Done("pressing the social button: " + Press("SocialButtonPanel"));
        },
        // After signing in, the player waits for the boot scene to come back to the Map.
        () => SceneSingleton<UIMapHudController>.GetInstance() != s_leftMap && Done("mails waiting: " + string.Join(", ", AppSingleton<GiftingSystem>.GetInstance().GetDisplayableMessages().Select(m => m.MsgType + " from " + m.SenderName)))
              && Done("pressing the mail button: " + Press("MailButton")),
        () =>
        {
            Button collect = GameObject.Find("InboxUI").GetComponentsInChildren<Button>().FirstOrDefault(b => b.name == "Button");
            Debug.Log("[host] inbox rows: " + string.Join(" | ", GameObject.Find("InboxUI").GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text)));
            if (collect != null)
            {
                int energy = Amount(InventoryItemType.ENERGY);
                collect.onClick.Invoke();
                Debug.Log("[host] pressing Collect: energy " + energy + " -> " + Amount(InventoryItemType.ENERGY));
            }
            else if (Press("FacebookButton"))
            {
                // Signing in reloads the boot scene, which goes on to the Map, where the player opens the mail again.
                s_leftMap = SceneSingleton<UIMapHudController>.GetInstance();
                s_step -= 2;
                return Done("pressing Connect");
            }
            SceneSingleton<UIMediaCenterController>.GetInstance().OnClickClose();
            return true;
        },
        // A press while a screen still shows is refused: the player waits until the last one has gone.
        () => !SceneSingleton<PopupManager>.GetInstance().IsPopupDisplaying() && Press("IslandSelect/IslandSelectButton") && Done("pressing the village's island button") && (s_leftMap = SceneSingleton<UIMapHudController>.GetInstance()) != null,
        () => SceneSingleton<UIMapHudController>.GetInstance() != s_leftMap,
    };

    /// <summary>The player's visit to the Map's screens, once a frame while the Map is up.</summary>
    public static void Play()
    {
        if (SceneManager.GetActiveScene().name != "Map" || !MapScene.Done || SceneSingleton<UIMapHudController>.GetInstance() == null || s_step >= k_steps.Length || --s_wait > 0) return;
        s_wait = 30;
        try
        {
            if (k_steps[s_step]()) s_step++;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            s_step++;
        }
    }

    private static bool Done(string in_what)
    {
        Debug.Log("[host] " + in_what);
        return true;
    }

    /// <summary>Once in_screen is up, presses its buy button as the player; the store answers unpaid.</summary>
    private static bool Buy(GameObject in_screen, Action in_press, string in_shown = null)
    {
        if (in_screen == null || !in_screen.activeInHierarchy) return false;
        if (in_shown != null) Debug.Log("[host] " + in_shown);
        in_press();
        return Done("pressing buy: purchase " + AppSingleton<IAPSystem>.GetInstance().GetPendingPurchaseState());
    }

    /// <summary>Once the failure box shows, reads it and presses its Okay, then closes the screen.</summary>
    private static bool Okay(Action in_close)
    {
        GameObject box = GameObject.Find("NotifyUI");
        if (box == null || !box.activeInHierarchy) return false;
        Debug.Log("[host] message box: " + box.transform.Find("MessageText").GetComponent<TMPro.TMP_Text>().text);
        box.transform.Find("ConfirmButton").GetComponent<Button>().onClick.Invoke();
        in_close();
        return Done("pressing Okay: pending purchase " + AppSingleton<IAPSystem>.GetInstance().GetPendingPurchaseState());
    }

    /// <summary>Reads the Digimarc screen's page and its button, and presses the named button of the page.</summary>
    private static bool Digimarc(string in_press)
    {
        Transform panel = GameObject.Find("DigimarcPanel")?.transform;
        if (panel == null || !panel.gameObject.activeInHierarchy) return Done("the Digimarc screen is not shown");
        Transform page = Enumerable.Range(0, panel.childCount).Select(panel.GetChild).First(p => p.gameObject.activeSelf && p.name.ToUpper() == p.name);
        Transform button = Enumerable.Range(0, panel.childCount).Select(panel.GetChild).Where(p => p.gameObject.activeSelf && p.GetComponent<Button>() == null && p.Find("PositiveButton") != null).Select(p => p.Find("PositiveButton")).FirstOrDefault();
        Debug.Log("[host] the Digimarc screen shows " + page.name + ", its button \"" + button?.Find("Text").GetComponent<TMPro.TMP_Text>().text + "\"; pressing " + in_press);
        (in_press == "PositiveButton" ? button : panel.Find("CloseButton")).GetComponent<Button>().onClick.Invoke();
        return true;
    }

    /// <summary>How far the highest unlocked level's marker stands beyond the Map camera's focus (10 units ahead of it).</summary>
    private static string AheadOfFocus()
    {
        string level = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelInfo(AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland()).GetValue().LevelName;
        return (LevelMarkersSystem.GetInstance().GetLevelMarker(level).GetValue().transform.position.z - Camera.main.transform.position.z - 10).ToString("0.0") + " (" + level + ")";
    }

    private static string Text(string in_name)
    {
        return GameObject.Find(in_name)?.GetComponent<TMPro.TMP_Text>().text;
    }

    private static int Amount(InventoryItemType in_type)
    {
        return AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(in_type);
    }

    /// <summary>Clicks the named button of the active scene if it is shown; false if not.</summary>
    private static bool Press(string in_name)
    {
        GameObject go = GameObject.Find(in_name);
        if (go == null || !go.activeInHierarchy || go.GetComponent<UnityEngine.UI.Button>() == null) return false;
        go.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        return true;
    }
}
