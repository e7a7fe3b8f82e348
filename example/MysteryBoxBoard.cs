// The mystery-box board that the Level scene holds for after a win: MysteryBoxSystem with its grid and canvas, the
// coin ceremony, the box prefab, their buttons, and the player's tap on a box, in the
// table form that Program.cs reads (concatenated onto the Level scene's tables).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class MysteryBoxBoard
{
    /// <summary>The coin ceremony, which the Map's HUD bars listen to as well.</summary>
    public static readonly string[] k_currencyCeremony =
    {
        "CurrencyCeremonyUIController Canvas CurrencyCeremonyUIController", " CurrencyCeremonyPanel Image", " GrindHUDBar UIProgressBar", "  Fill Image", "  Icon Image GleamAnimator", "  Flash Image",
        " PremiumHUDBar CanvasGroup", "  Icon Image", " ChestCeremonyCard", "  Chest Image", " RewardCeremonyCard", "  CurrencyImage Image UISpriteSetter", " ExplosionAnim Image UISpriteSetter SpriteAnimator",
    };

    /// <summary>The board's objects that the code finds by name (see Program.k_sceneObjects).</summary>
    public static readonly string[] k_objects = new[]
    {
        "MysteryBoxSystem MysteryBoxSystem", " MysteryBoxGridController MysteryBoxGridController Animator",
        "  MysteryBox_PositionMarker_1", "  MysteryBox_PositionMarker_2", "  MysteryBox_PositionMarker_3",
        " MysteryBoxUIController Canvas MysteryBoxUIController", "  KeyPool PoolsManagerPool", "  PremiumHUDBar", "  EnergyHUDBar", "  ContinueButton Image Button",
        "  KeysRoot", "   CurrentKeysRoot", "    CurrentKeysPanel", "     CurrentKeysIcon Image", "     CurrentKeyAmount TextMeshProUGUI", "    GodRay Image",
        "   BuyKeysRoot", "    BuyKeysMainPanel Image Button", "     BuyCost TextMeshProUGUI", "    BuyKeysSidePanelRoot", "     KeyAwardAmount TextMeshProUGUI",
        "  CollectRewardsRoot", "   CollectRewardsText TextMeshProUGUI", " ParticleEffects", "  ShowKeysEffect ParticleSystem",
    }.Concat(k_currencyCeremony).ToArray();

    /// <summary>The board's buttons: button, system, method.</summary>
    public static readonly string[][] k_buttons =
    {
        new[] { "ContinueButton", "MysteryBoxUIController", "OnContinueButtonPressed" },
        new[] { "BuyKeysMainPanel", "MysteryBoxUIController", "OnBuyKeysButtonPressed" },
    };

    /// <summary>The board's buttons that the player presses once shown.</summary>
    public static readonly string[] k_presses = { "ContinueButton" };

    /// <summary>The prefabs that the board loads by path.</summary>
    public static readonly Dictionary<string, string[]> k_prefabs = new Dictionary<string, string[]>
    {
        { "MysteryBox/MysteryBox_BirdIsland", new[] { "MysteryBox_BirdIsland#MysteryBox MysteryBoxController BoxCollider Animator", " MysteryBoxLocator", "  MysteryBoxModel MeshRenderer",
                                                      " Prize Image UISpriteSetter", " CFXM4_Mystery_Box ParticleSystem", " Explosion ParticleSystem" } },
        { "InventoryUI/GrindCurrencyUI", new[] { "GrindCurrencyUI Image" } },
        { "InventoryUI/GrindMultipleCurrencyUI", new[] { "GrindMultipleCurrencyUI Image", " Amount TextMeshProUGUI" } },
    };

    /// <summary>The settings that the scene or prefab gives these components in the inspector.</summary>
    public static void Inspect(Component in_component)
    {
        switch (in_component)
        {
            case MysteryBoxController box:
                box.gameObject.layer = (int)LayerConstant.SELECTABLE;
                break;
            case UISpriteSetter prize when prize.name == "Prize":
                prize.m_atlasFilePath = "InventoryUI/InventoryUI";
                break;
            case ParticleSystem particles when particles.name == "CFXM4_Mystery_Box":
                // The table's names have no spaces: this one is named as the prefab holds it.
                particles.name = "CFXM4 Mystery Box";
                break;
            case UnityEngine.UI.Button button when button.name == "ContinueButton":
                // The scene holds the button off screen and inert until the board shows it.
                button.interactable = false;
                button.GetComponent<RectTransform>().anchoredPosition = new Vector2(400, 0);
                break;
            case UnityEngine.UI.Image fill when fill.name == "Fill" && fill.transform.parent.GetComponent<UIProgressBar>() != null:
                fill.transform.parent.GetComponent<UIProgressBar>().m_fillRect = fill.rectTransform;
                break;
            case SpriteAnimator animation:
                animation.m_frames = new Sprite[1];
                animation.m_playAutomatically = false;
                animation.m_playMode = SpriteAnimator.PlayMode.ONCE;
                break;
            case Transform place when place.name == "BoxPositionMarker":
                // On the main camera, ahead along its view: the board comes in where the level ends.
                place.localPosition = new Vector3(0, 0, 10);
                break;
            case Transform place when place.name.StartsWith("MysteryBox_PositionMarker_"):
                place.localPosition = new Vector3(3 * (place.name[place.name.Length - 1] - '2'), 0, 0);
                break;
        }
    }

    private static MysteryBoxController s_box;
    private static int s_tapFrame = -1;
    private static int s_coins;
    private static int s_held;

    /// <summary>Whether a box bounces, as the board's boxes do while it waits for a pick.</summary>
    private static bool Bouncing(MysteryBoxController in_box)
    {
        Animator bounce = in_box.GetComponentInChildren<Animator>();
        return bounce.speed > 0 && bounce.GetCurrentAnimatorStateInfo(0).IsName("Play");
    }

    /// <summary>
    /// The player's part, once a frame, on the level's board or the social challenge's: once the board waits for a
    /// pick (its closed boxes bounce) and a key is left, taps a closed box (one holding coins where there is one, so
    /// that the coin ceremony plays) at its screen point, then reports the prize it held and the amount that
    /// reaches the inventory.
    /// </summary>
    public static void Play()
    {
        MysteryBoxSystem board = MysteryBoxSystem.GetInstance();
        if ((board == null || !board.gameObject.activeInHierarchy) && SocialChallengeMysteryBoxSystem.GetInstance() == null)
        {
            return;
        }
        InventoryStorage storage = AppSingleton<PlayerInventory>.GetInstance().GetStorage();
        if (s_tapFrame < 0 && storage.GetAmount(InventoryItemType.KEYS) > 0 && Time.frameCount % 30 == 0)
        {
            MysteryBoxController[] closed = Object.FindObjectsOfType<MysteryBoxController>().Where(b => !b.IsOpen() && Bouncing(b)).ToArray();
            if (closed.Length == 0) return;
            s_box = closed.FirstOrDefault(b => b.GetItemType() == InventoryItemType.GRIND_CURRENCY) ?? closed.FirstOrDefault();
            s_coins = storage.GetAmount(InventoryItemType.GRIND_CURRENCY);
            s_held = storage.GetAmount(s_box.GetItemType());
            Debug.Log("[host] tapping a mystery box with " + storage.GetAmount(InventoryItemType.KEYS) + " key(s), " + s_coins + " coins");
            s_tapFrame = 0;
        }
        if (s_tapFrame == 0 || s_tapFrame == 1)
        {
            // Down one frame, up the next, where the box shows on the screen.
            Input.SetTouches(new Touch { fingerId = 0, phase = s_tapFrame == 0 ? TouchPhase.Began : TouchPhase.Ended, position = Camera.main.WorldToScreenPoint(s_box.transform.position) });
            s_tapFrame++;
        }
        else if (s_tapFrame == 2)
        {
            Input.SetTouches();
            Debug.Log("[host] box opened " + s_box.IsOpen() + ": prize " + s_box.GetPrize().m_amount + " " + s_box.GetItemType() + ", keys left " + storage.GetAmount(InventoryItemType.KEYS));
            s_tapFrame = s_box.IsOpen() ? 3 : -1;
        }
        else if (s_tapFrame == 3 && storage.GetAmount(s_box.GetItemType()) != s_held)
        {
            Debug.Log("[host] prize awarded: " + s_box.GetItemType() + " " + s_held + " -> " + storage.GetAmount(s_box.GetItemType()));
            s_tapFrame = -1;
        }
    }
}
