/*
 * A base for tests that need the power-up HUD in a level room. The static constructor adds the
 * prefabs the HUD loads. The instance constructor builds the inventories, the resource and map
 * systems and the power-up overlay, sets English tags, loads the unlock tables and the current
 * island, then builds k_hud. Inspect gives the selection controller a ceremony pool and points
 * every sprite setter at one atlas key. LoadBird builds a bird under the room and loads it into
 * the launcher, and HudCount reads the count shown for an item type.
 */
using UnityEngine;

/// <summary>
/// A level scene with the power-up HUD as the level's HUD canvas holds it (the selection bar with its list and
/// ceremony pool, the purchase panel), the inventories, and a loaded bird built as its prefab holds it.
/// </summary>
public abstract class PowerUpHudTest : LevelPlayTest
{
    private static readonly string[] k_hud =
    {
        "LevelHudUI RectTransform Canvas",
        " UIPowerupSelectionController RectTransform UIPowerupSelectionController", "  HorizontalScrollList RectTransform UIScrollPopulator", "   Content RectTransform",
        " UIPowerupPurchasePanelController RectTransform UIPowerupPurchasePanelController", "  MainPanel RectTransform", "   TitleBacking RectTransform", "    TitleLabel TextMeshProUGUI UILocalisedTextSetter",
        "   PackImage Image UISpriteSetter", "   GetButton Image Button UIAttentionSeeker", "   DescriptionLabel TextMeshProUGUI UILocalisedTextSetter", "   PackSizeLabel TextMeshProUGUI",
        "   PriceBacking RectTransform", "    PriceLabel TextMeshProUGUI InlineGraphicManager", "   CloseButton Image Button", "   PriceFlash Image",
    };

    /// <summary>
    /// The components every loaded bird has; LoadBird places the test's extra components and
    /// BirdController after them.
    /// </summary>
    protected const string k_birdComponents = "Rigidbody SphereCollider ExhaustedEvent CollisionDamagePayload Animator AnimationSpeedController AimLineVisualStyle Launcherball";

    static PowerUpHudTest()
    {
        // TryAdd leaves an existing entry in place rather than throwing, so classes sharing
        // k_prefabs don't clash.
        k_prefabs.TryAdd("PowerUps/GodRay", new[] { "GodRay RectTransform GodRay", " Clockwise Image", " AntiClockwise Image" });
        k_prefabs.TryAdd("UIGleam", new[] { "UIGleam Image" });
        k_prefabs.TryAdd("LevelHudUI/StackableListElement", new[]
        {
            "StackableListElement Image Button UIStackableListElementController HighlightController", " Icon Image UISpriteSetter",
            " Backing Image UISpriteSetter HighlightController", " CountBackground Image UISpriteSetter HighlightController", "  CountText TextMeshProUGUI", "  SparkleImage Image",
            " BuyBackground Image UISpriteSetter", "  Plus Image UISpriteSetter", " Glow Image UISpriteSetter", " Highlight GodRay", "  Clockwise Image", "  AntiClockwise Image",
        });
    }

    protected PowerUpHudTest()
    {
        Build(new[] { "PlayerInventory PlayerInventory", "StagingInventory StagingInventory", "MapDataSystem MapDataSystem", "TaggedResourceLoadSystem TaggedResourceLoadSystem", "HighlightingSystem HighlightingSystem", "LevelProgressSystem LevelProgressSystem",
                      "PowerupOverlay PowerupOverlayController", " PowerupScreenOverlay Image" });
        // Tags are set directly, English with an empty second tag, before the HUD is built.
        AppSingleton<TaggedResourceLoadSystem>.GetInstance().SetTags("English", "");
        UnlockEconomyMetadata.Load();
        AppSingleton<MapDataSystem>.GetInstance().SetCurrentIsland("BirdIsland");
        Build(k_hud);
        EngineLoop.Tick(0.02f);
    }

    protected override void Inspect(Component in_component)
    {
        base.Inspect(in_component);
        if (in_component is UIPowerupSelectionController powerups)
        {
            // The selection controller's pool manager is replaced with one holding only
            // CeremonyPool.
            powerups.m_ceremonyPoolManager = new PoolsManagerComponent { m_poolInitialisers = Pools("CeremonyPool") };
        }
        if (in_component is UISpriteSetter sprite)
        {
            // Every sprite setter, whatever its role, gets the same atlas and key.
            sprite.m_atlasFilePath = "InventoryUI/InventoryUI";
            sprite.m_spriteKey = "HUDIconStandard";
        }
    }

    /// <summary>A bird of the room built from its prefab's lines (in_extra adds components and children), loaded into the launcher.</summary>
    protected GameObject LoadBird(string in_name, string in_components = "", params string[] in_children)
    {
        string[] lines = new string[in_children.Length + 1];
        // With the default empty in_components, the line would hold two spaces before
        // BirdController, and Replace collapses them; LoadBird("Red") gives "Red#Bird Rigidbody …
        // Launcherball BirdController".
        lines[0] = (in_name + "#Bird " + k_birdComponents + " " + in_components + " BirdController").Replace("  ", " ");
        // The children follow the bird's line, so their leading spaces place them under it.
        in_children.CopyTo(lines, 1);
        GameObject bird = Build(lines, m_room.transform);
        // One tick lets the bird start before the launcher takes it; the next lets the load take
        // effect.
        EngineLoop.Tick(0.02f);
        LauncherSystem.GetInstance().LoadLaunchable(bird);
        EngineLoop.Tick(0.02f);
        return bird;
    }

    protected static int HudCount(InventoryItemType in_type)
    {
        // Finds the object named after the item type's enum name and parses its first text; Find
        // returns null if no active object has that name, and int.Parse throws if the text is not
        // a whole number.
        return int.Parse(GameObject.Find(in_type.ToString()).GetComponentInChildren<TMPro.TMP_Text>().text);
    }
}
