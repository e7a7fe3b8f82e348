// The level's power-ups and rages in the start: the rage states and power-up overlay that the Level scene holds,
// the prefabs that rages and power-ups load by path with their inspector settings, and the player's part: it buys
// power-ups from the bar in Level_2_Room2: it applies Sticky and shoots the bird at the stickable block (the launch spends
// it), then applies Bouncy, taps the bird whose rage is full and shoots the rage back into the bouncer.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class LevelPowers
{
    /// <summary>The Level scene's rage states and the systems that power-ups report to.</summary>
    public static readonly string[] k_systems = { "RageAvailableState", "RageActivatingState", "RageActiveState" };

    public static readonly string[] k_objects = { };

    public static readonly string[][] k_buttons = { new[] { "MainPanel/GetButton", "UIPowerupPurchasePanelController", "OnGetPressed" } };

    /// <summary>The purchase panel's Get, pressed once the panel is shown.</summary>
    public static readonly string[] k_presses = { "MainPanel/GetButton" };

    public static readonly Dictionary<string, string[]> k_prefabs = new Dictionary<string, string[]>
    {
        { "Birds/Bomb", new[] { "Bomb#Bird Rigidbody SphereCollider ExhaustedEvent CollisionDamagePayload Animator AnimationSpeedController AimLineVisualStyle VelocityChangedEvent Braking RageStorage CollisionRageAffector TNTExplodable BombRageController BirdController Launcherball",
                                " FuseDummy", " Bird_mesh MeshRenderer" } },
        { "Art/Rage/FuseSprite", new[] { "FuseSprite SpriteRenderer" } },
        { "AimLine/ImpactMarkerBombRadius", new[] { "ImpactMarkerBombRadius MeshRenderer" } },
        { "AimLine/ImpactMarkerSticky", new[] { "ImpactMarkerSticky MeshRenderer" } },
        { "AimLine/ImpactMarkerSuperBounce", new[] { "ImpactMarkerSuperBounce MeshRenderer" } },
        { "AimLine/ImpactMarkerIceRadius", new[] { "ImpactMarkerIceRadius MeshRenderer" } },
        { "AimLine/ImpactMarkerWarpThrough", new[] { "ImpactMarkerWarpThrough MeshRenderer" } },
        { "PowerUps/AimLine", new[] { "AimLine AimlinePowerUp" } },
        { "PowerUps/StickyPowerUp", new[] { "StickyPowerUp SphereCollider StickyPowerUp" } },
        { "PowerUps/WarpPowerup", new[] { "WarpPowerup WarpPowerup" } },
        { "PowerUps/IceWand", new[] { "IceWand SphereCollider IceExplodable IceWand" } },
        { "PowerUps/BouncyPowerUp", new[] { "BouncyPowerUp BouncyPowerUp" } },
    };

    /// <summary>The explosion and ice pools that rages and power-ups take their effects from, added to the room's.</summary>
    private static readonly string[] k_roomPools = { "TNTExplosionDecalPool", "TNTExplosionParticleEffects", "IceExplosion2DPool", "IceExplosionDecalPool" };

    public static void Inspect(Component in_component)
    {
        switch (in_component)
        {
            case SpriteTrailEffect trail:
                trail.m_effectPoolName = "Feathers";
                trail.m_effectName = "PoolItem";
                break;
            case SphereCollider sphere when sphere.name == "WarpMockBird" || sphere.name == "StickyPowerUp" || sphere.name == "IceWand":
                sphere.isTrigger = true;
                break;
            case UIAttentionSeeker seeker when seeker.name == "GetButton":
                // The purchase panel starts the Get button's pulse once it has grown in.
                seeker.m_playAutomatically = false;
                break;
            case TNTExplodable bomb when bomb.name == "Bomb":
                bomb.m_interaction = ScriptableObject.CreateInstance<InteractionRestricter>();
                bomb.m_interaction.m_interactingTags = new[] { "Untagged" };
                bomb.m_destroyOnExplode = false;
                break;
            case IceExplodable wand when wand.name == "IceWand":
                // The wand's blast freezes the blocks and pigs about the bird's hit; it stays on the bird for its next bounce.
                wand.m_interaction = ScriptableObject.CreateInstance<InteractionRestricter>();
                wand.m_interaction.m_interactingTags = new[] { "Untagged", "Pig" };
                wand.m_destroyOnExplode = false;
                break;
            case RoomPoolsManager room:
                PoolsManagerComponent.PoolInitialiser[] pools = room.m_poolsManagerComponent.m_poolInitialisers;
                room.m_poolsManagerComponent.m_poolInitialisers = pools.Concat(k_roomPools.Select(n => new PoolsManagerComponent.PoolInitialiser
                    { m_name = n, m_size = 4, m_population = pools[0].m_population })).ToArray();
                break;
        }
    }

    /// <summary>A touch a frame: the bird's rage is tapped with the first two, a shot is dragged with all.</summary>
    private static readonly Vector2[] k_drag = { new Vector2(960, 540), new Vector2(960, 540), new Vector2(955, 440), new Vector2(950, 340), new Vector2(950, 340) };
    /// <summary>The rage's shot, dragged up: the bird flies back from the launcher, into Level_2_Room2's bouncer.</summary>
    private static readonly Vector2[] k_rageDrag = { new Vector2(960, 540), new Vector2(960, 540), new Vector2(957, 640), new Vector2(955, 740), new Vector2(955, 740) };
    /// <summary>Sticky's shot, dragged across: the bird runs from the launcher to Level_2_Room2's stickable block.</summary>
    private static readonly Vector2[] k_sideDrag = { new Vector2(960, 540), new Vector2(960, 540), new Vector2(1060, 535), new Vector2(1160, 530), new Vector2(1160, 530) };
    private static Vector2[] s_drag = k_drag;

    private static int s_step;
    private static int s_touch = -1;
    private static int s_touches;
    private static int s_wait;

    /// <summary>
    /// The player's part while the bird's rage is available (the level's own player shoots otherwise), a step each time
    /// the bird waits to be aimed in Level_2_Room2: it presses Sticky's button on the bar and Get buys the pack; it presses
    /// the button again to apply it and shoots, which spends it; the bird stuck, it applies Bouncy the same way, taps the bird to
    /// activate the rage and shoots the rage; elsewhere and later it shoots as usual.
    /// </summary>
    public static void Play()
    {
        ISceneState state = SceneStateSystem.GetInstance() != null ? SceneStateSystem.GetInstance().GetCurrentActiveState() : null;
        BirdController bird = LoadedBird();
        if (s_touch >= 0)
        {
            Touch(bird);
            return;
        }
        if (bird == null || UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Level_2" || bird.GetCurrentState() != BirdController.State.AIMING || ++s_wait < 30 || !(state is RageAvailableState || state is RageActiveState))
        {
            return;
        }
        InventoryItemType powerUp = s_step < 2 ? InventoryItemType.POWERUP_STICKY : InventoryItemType.POWERUP_BOUNCY;
        UIStackableListElementController button = GameObject.Find(powerUp.ToString())?.GetComponent<UIStackableListElementController>();
        int held = InventoryStorageUtils.GetPlayerAndStagedStorageCount(powerUp);
        int premium = AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.PREMIUM_CURRENCY);
        bool room2 = RoomStreamingSystem.GetInstance().GetCurrentSegmentNumber() == 2;
        bool bought = room2 && (s_step == 1 || s_step == 3);
        if (room2 && (s_step == 0 || s_step == 2) && button != null)
        {
            StickyPowerUp sticky = PowerUpSystem.GetInstance().GetActivePowerUp().GetValueOrDefault(null) as StickyPowerUp;
            if (sticky != null) Debug.Log("[host] " + bird.name + " stuck " + bird.IsInStuckState() + " to " + sticky.GetObjectStuckTo().name + " at " + bird.transform.position + ", score " + LevelScoreSystem.GetInstance().Score);
            Debug.Log("[host] pressing the power-up bar's " + powerUp + ": held " + held + ", premium " + premium);
            button.OnButtonClick();
            s_step++;
            // A pack already held (a box's prize) is applied by that press.
            if (held > 0) Applied(powerUp);
        }
        else if (bought && held > 0 && UIPowerupPurchasePanelController.GetInstance().GetShowState() == UIPowerupPurchasePanelController.ShowState.READY)
        {
            Debug.Log("[host] bought: held " + held + ", premium " + premium + "; pressing " + powerUp + " again");
            button.OnButtonClick();
            Applied(powerUp);
        }
        else if (room2 && s_step == 4 && state is RageAvailableState)
        {
            Debug.Log("[host] tapping " + bird.name + " at " + bird.transform.position + ": rage " + bird.GetComponent<RageStorage>().GetRageAsPercentage() + "%");
            Start(2);
        }
        else if (!bought && !(room2 && s_step == 4))
        {
            Debug.Log("[host] dragging and releasing the " + (state is RageActiveState ? "rage back" : "bird") + " at " + bird.transform.position);
            Start(k_drag.Length, state is RageActiveState ? k_rageDrag : k_drag);
        }
    }

    /// <summary>The power-up just applied: Sticky's shot is dragged across; Bouncy's shot is the rage's, which follows.</summary>
    private static void Applied(InventoryItemType in_powerUp)
    {
        bool sticky = in_powerUp == InventoryItemType.POWERUP_STICKY;
        Debug.Log("[host] applied: active power-up " + PowerUpSystem.GetInstance().GetActivePowerUpType().GetValueOrDefault(InventoryItemType.TOTAL) + (sticky ? "; dragging and releasing the bird" : ""));
        if (sticky) Start(k_sideDrag.Length, k_sideDrag);
        else s_step++;
    }

    /// <summary>The bird in the launcher, if a level is loaded and holds one.</summary>
    internal static BirdController LoadedBird()
    {
        Maybe<GameObject> loaded = LauncherSystem.GetInstance() != null ? LauncherSystem.GetInstance().GetCurrentLaunchable() : Maybe<GameObject>.None();
        return loaded.HasValue() ? loaded.GetValue().GetComponent<BirdController>() : null;
    }

    private static void Start(int in_touches, Vector2[] in_drag = null)
    {
        s_drag = in_drag ?? k_drag;
        s_touches = in_touches;
        s_touch = 0;
        if (RoomStreamingSystem.GetInstance().GetCurrentSegmentNumber() == 2) s_step++;
    }

    /// <summary>One touch a frame; after a shot, reports what it launched and spent.</summary>
    private static void Touch(BirdController in_bird)
    {
        if (s_touch < s_touches)
        {
            TouchPhase phase = s_touch == 0 ? TouchPhase.Began : s_touch == s_touches - 1 ? TouchPhase.Ended : TouchPhase.Moved;
            Input.SetTouches(new Touch { fingerId = 0, phase = phase, position = s_drag[s_touch] });
            s_touch++;
            return;
        }
        Input.SetTouches();
        s_touch = -1;
        s_wait = 0;
        if (s_step == 2)
        {
            Debug.Log("[host] launched " + in_bird.HasBeenLaunched() + "; POWERUP_STICKY spent: held " + InventoryStorageUtils.GetPlayerAndStagedStorageCount(InventoryItemType.POWERUP_STICKY));
        }
        else if (in_bird.IsRaging())
        {
            RageStorage rage = in_bird.GetComponent<RageStorage>();
            Debug.Log("[host] rage launched: raging " + in_bird.IsRaging() + ", rage " + rage.GetRageAsPercentage() + "%, next full at " + rage.GetCurrentRageTrigger() + " hits, bird " + in_bird.GetCurrentState());
        }
    }
}
