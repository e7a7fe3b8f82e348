/*
 * Tests the rages of three birds along the path a player takes. Each bird is built with its rage
 * storage, its rage controller, and its trail and effect children; Inspect adjusts the trail and
 * sprite animator components as they are built. Aim and Touches drive the rage offer through the
 * scene states with touch input. Rage and the cancel tests go through the base class's Shoot, with
 * a callback that starts the rage. Results come from the scene state, the bird's controller and
 * rage storage, block health, the time scale system, the pooled trail sprites that Drops counts,
 * and Terence's layer and damage.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The rages of Red, Chuck and Terence, started as the Bomb's (RageTests): full meter, rage aim released through
/// the input, the bird's effect; each bird built as its prefab holds it, with its trail and effect children.
/// </summary>
public class BirdRageTests : PowerUpHudTest
{
    /// <summary>
    /// Component names added to every bird's line after the shared bird components.
    /// </summary>
    private const string k_rage = "RageStorage";
    private const string k_stone = "Stone BoxCollider HealthStorage HealthController RageOnlyHealthAffector";
    private const string k_wood = "Wood BoxCollider HealthStorage HealthController CollisionHealthAffector";

    /// <summary>
    /// Runs for each component as a bird is built: the base handling first, then the settings for
    /// the two component types below.
    /// </summary>
    protected override void Inspect(Component in_component)
    {
        base.Inspect(in_component);
        if (in_component is SpriteTrailEffect trail)
        {
            // Each trail draws from the "Feathers" pool under its child's name plus "Sprite", for
            // example DustTrailSprite for Red; Drops counts by that same name.
            trail.m_effectPoolName = "Feathers";
            trail.m_effectName = trail.name + "Sprite";
        }
        if (in_component is SpriteAnimator rubble)
        {
            // The rubble animation must not start on its own, so the Terence test can see it start
            // only with the rage; both of its frames are one blank 64 by 64 sprite.
            rubble.m_playAutomatically = false;
            rubble.m_playMode = SpriteAnimator.PlayMode.LOOPING;
            Sprite frame = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), Vector2.zero);
            rubble.m_frames = new[] { frame, frame };
        }
    }

    private GameObject Bird(string in_name, string in_controller, params string[] in_children)
    {
        string[] lines = new string[in_children.Length + 1];
        // The first line builds the bird itself, named with in_name and carrying the shared bird
        // components, RageStorage, the controller components and BirdController. The child lines
        // follow, each starting with a space, which makes it a child, such as the Rubble that
        // Terence's test finds by name.
        lines[0] = in_name + "#Bird " + k_birdComponents + " " + k_rage + " " + in_controller + " BirdController";
        in_children.CopyTo(lines, 1);
        GameObject bird = Build(lines, m_room.transform);
        // One frame lets the new bird's components start before it is aimed or shot.
        EngineLoop.Tick(0.02f);
        return bird;
    }

    private GameObject Red()
    {
        return Bird("Red", "RedRageController", " DustTrail SpriteTrailEffect", " Bird_mesh MeshRenderer");
    }

    private GameObject Chuck(out GameObject out_particles)
    {
        // The particle object is built on its own, not as a child of Chuck, and is handed back so
        // tests can see the rage switch it on and off.
        out_particles = Build(new[] { "ChuckRageParticleEffects ParticleSystem" });
        return Bird("Chuck", "ChuckRageController", " ElectricityTrail SpriteTrailEffect", " Bird_mesh MeshRenderer");
    }

    private GameObject Terence()
    {
        return Bird("Terence", "SecondaryLayerObserver WarpDrive TerenceRageController", " CrackedTrail SpriteTrailEffect", " Rubble SpriteRenderer SpriteAnimator",
                    " WarpMockBird SphereCollider WarpMockBirdTrigger", " Bird_mesh MeshRenderer");
    }

    /// <summary>Loads the bird as the bird selection does, with the level's rage states, and lets it wait to be aimed.</summary>
    private static void Aim(GameObject in_bird)
    {
        // The cutscene manager and the three rage states are built before the bird is loaded, so
        // the rage offer can move into them.
        SceneTree.Build(new[] { "CutsceneManager CutsceneManager", "RageAvailableState RageAvailableState", "RageActivatingState RageActivatingState", "RageActiveState RageActiveState" }, null);
        LauncherSystem.GetInstance().LoadLaunchable(in_bird);
        // The aiming state is made active before BeginAiming; with a full meter the state then
        // moves on to RageAvailableState, as the first test checks.
        SceneStateSystem.GetInstance().SetActiveState(LauncherAimingState.GetInstance());
        LauncherSystem.GetInstance().BeginAiming();
        EngineLoop.Tick(0.02f);
    }

    /// <summary>The player's touch: pressed at the screen centre, moved down by in_drag pixels over frames (0: a tap), released.</summary>
    internal static void Touches(float in_drag)
    {
        Input.SetTouches(Touch(TouchPhase.Began, 960, 540));
        EngineLoop.Tick(0.02f);
        // The moved point is 5 pixels left of the press and in_drag pixels lower. With in_drag 0
        // the move gets no frames of its own, so the press and the release make a tap.
        Input.SetTouches(Touch(TouchPhase.Moved, 955, 540 - in_drag));
        EngineLoop.RunFrames(in_drag > 0 ? 5 : 0, 0.02f);
        Input.SetTouches(Touch(TouchPhase.Ended, 955, 540 - in_drag));
        EngineLoop.Tick(0.02f);
        Input.SetTouches();
        // Three frames after the touches are cleared let the release take effect before a test
        // checks the state.
        EngineLoop.RunFrames(3, 0.02f);
    }

    private static ISceneState State()
    {
        return SceneStateSystem.GetInstance().GetCurrentActiveState();
    }

    [Fact]
    public void AFullRageIsOfferedWhileAimingATapActivatesItAndItsShotSpendsItThenAimingGoesOn()
    {
        GameObject red = Red();
        GameObject stone = Block(k_stone, new Vector3(0, 0.5f, 6));
        stone.GetComponent<BoxCollider>().size = new Vector3(2, 3, 2);
        Aim(red);
        Assert.Same(RageAvailableState.GetInstance(), State());

        // A tap while the rage is offered activates it; the 200-pixel drag that follows is the
        // rage shot, and it spends the whole meter.
        Touches(0);
        Assert.Same(RageActiveState.GetInstance(), State());
        Touches(200);
        Assert.True(red.GetComponent<BirdController>().IsRaging());
        Assert.Equal(0f, red.GetComponent<RageStorage>().GetRageAsPercentage());
        EngineLoop.RunFrames(100, 0.02f);
        Assert.Equal(2, Health(stone));
        // After 100 frames the stone is down to 2 health and the scene state is back to plain
        // aiming.
        Assert.Same(LauncherAimingState.GetInstance(), State());
    }

    [Fact]
    public void ASpentRageIsNotOfferedSoATapOnlyAimsAgainUntilARefillOffersIt()
    {
        GameObject red = Red();
        RageStorage rage = red.GetComponent<RageStorage>();
        // Consuming the initial trigger empties the meter before aiming, so the aiming state does
        // not offer the rage.
        rage.ConsumeRage(rage.m_intialRageTrigger, rage.m_rageTriggerIncrease);
        Aim(red);
        Assert.Same(LauncherAimingState.GetInstance(), State());

        Touches(0);
        Assert.Same(LauncherAimingState.GetInstance(), State());
        Assert.Equal(BirdController.State.AIMING, red.GetComponent<BirdController>().GetCurrentState());
        // Filling the meter by the current trigger offers the rage at once, without another aim.
        rage.IncreaseRage(rage.GetCurrentRageTrigger(), RageStorage.RageActionSource.GAMEPLAY);
        Assert.Same(RageAvailableState.GetInstance(), State());
    }

    private void Rage(GameObject in_bird)
    {
        // StartRage runs in the callback Shoot is given.
        Shoot(in_bird, () => in_bird.GetComponent<BirdController>().StartRage());
    }

    private static int Drops(string in_trail)
    {
        int count = 0;
        foreach (PooledGameObject item in Object.FindObjectsOfType<PooledGameObject>())
        {
            // Inactive pooled items are not counted, so only trail sprites in use add to the
            // count.
            if (item.name == in_trail + "Sprite" && item.gameObject.activeInHierarchy) count++;
        }
        return count;
    }

    private static int Health(GameObject in_block)
    {
        return in_block.GetComponent<HealthStorage>().GetHealth();
    }

    [Fact]
    public void RedsRageBreaksARageOnlyBlockInItsPathAndLeavesADustTrail()
    {
        GameObject red = Red();
        GameObject stone = Block(k_stone, new Vector3(0, 0.5f, 6));
        // A 2 by 3 by 2 box at z 6 stands in the bird's path.
        stone.GetComponent<BoxCollider>().size = new Vector3(2, 3, 2);

        Rage(red);
        Assert.True(red.GetComponent<BirdController>().IsRaging());
        Assert.Equal(0f, red.GetComponent<RageStorage>().GetRageAsPercentage());
        EngineLoop.RunFrames(100, 0.02f);

        Assert.Equal(2, Health(stone));
        // By then the rage has ended, and its dust trail has left at least one sprite in use.
        Assert.True(Drops("DustTrail") > 0);
        Assert.False(red.GetComponent<BirdController>().IsRaging());
    }

    [Fact]
    public void ChucksRageHoldsTheGameWhileHeDashesOnUnscaledTimeThenLetsItGo()
    {
        GameObject chuck = Chuck(out GameObject particles);
        Assert.False(particles.activeSelf);
        TimeScaleSystem time = SceneSingleton<TimeScaleSystem>.GetInstance();

        Rage(chuck);
        Assert.True(particles.activeSelf);
        Vector3 start = chuck.transform.position;
        EngineLoop.RunFrames(3, 0.02f);
        // Three frames into the rage, deferred time is on and the game channel's delta is 0, yet
        // Chuck has moved more than 0.1; his dash runs on unscaled time.
        Assert.True(time.IsDeferredTimeEnabled());
        Assert.Equal(0f, Time.getDeltaTime(Time.Channel.GAME));
        Assert.True((chuck.transform.position - start).magnitude > 0.1f);

        EngineLoop.RunFrames(200, 0.02f);
        Assert.False(chuck.GetComponent<BirdController>().IsRaging());
        Assert.False(particles.activeSelf);
        Assert.True(Drops("ElectricityTrail") > 0);
        // After 200 more frames the rage, its particles and deferred time are all off, and game
        // time runs again.
        Assert.False(time.IsDeferredTimeEnabled());
        Assert.True(Time.getDeltaTime(Time.Channel.GAME) > 0f);
    }

    [Fact]
    public void TerencesRageWarpsHimAndSmashesTheBlockInHisPathWithItsRageDamage()
    {
        GameObject terence = Terence();
        GameObject wood = Block(k_wood, new Vector3(0, 0.5f, 6), 5);
        wood.GetComponent<BoxCollider>().size = new Vector3(2, 3, 2);
        SpriteAnimator rubble = terence.transform.Find("Rubble").GetComponent<SpriteAnimator>();
        Assert.False(rubble.IsPlaying);

        Shoot(terence, () =>
        {
            terence.GetComponent<BirdController>().StartRage();
            // Right after StartRage, inside the shot callback, Terence is already on the rage
            // layer and his warp trigger collider is on.
            Assert.Equal((int)LayerConstant.TERENCE_RAGE, terence.layer);
            Assert.True(terence.GetComponentInChildren<WarpMockBirdTrigger>().GetComponent<SphereCollider>().enabled);
        });
        EngineLoop.RunFrames(3, 0.02f);
        // The rubble starts playing within three frames of the rage.
        Assert.True(rubble.IsPlaying);
        EngineLoop.RunFrames(100, 0.02f);

        // The wood block's health ends at 0, and the rubble stops with the rage.
        Assert.Equal(0, Health(wood));
        Assert.True(Drops("CrackedTrail") > 0);
        Assert.False(terence.GetComponent<BirdController>().IsRaging());
        Assert.False(rubble.IsPlaying);
        // The layer is checked only after 200 more frames: the rage is over after the first 100,
        // but his return to CHARACTER is awaited separately.
        EngineLoop.RunFrames(200, 0.02f);
        Assert.Equal((int)LayerConstant.CHARACTER, terence.layer);
    }

    [Fact]
    public void ACancelledChuckRageAimPutsBackTheAimLineTimeAndChargeAndKeepsTheRage()
    {
        GameObject chuck = Chuck(out GameObject particles);
        AimingSystem aiming = SceneSingleton<AimingSystem>.GetInstance();
        // The extents object in use before the rage is kept so it can be compared by reference
        // after the cancel.
        AimLineGenerator.ExtentParameters extents = aiming.GetAimlineActualExtentParameters();

        // Released inside the dead zone, the rage aim is cancelled.
        Shoot(chuck, () =>
        {
            chuck.GetComponent<BirdController>().StartRage();
            // While the rage aim is up, the actual aim line allows 100 bounces.
            Assert.Equal(100, aiming.GetAimlineActualExtentParameters().m_maxBounces);
        }, 2);
        EngineLoop.RunFrames(3, 0.02f);
        Assert.False(chuck.GetComponent<BirdController>().IsRaging());
        // Assert.Same checks that the very same extents object is back, not an equal copy.
        Assert.Same(extents, aiming.GetAimlineActualExtentParameters());
        Assert.False(SceneSingleton<TimeScaleSystem>.GetInstance().IsDeferredTimeEnabled());
        Assert.False(particles.activeSelf);
        // Cancelling spends no rage: the meter is still full.
        Assert.Equal(100f, chuck.GetComponent<RageStorage>().GetRageAsPercentage());

        // The next release is a plain shot.
        Shoot(chuck);
        Assert.True(chuck.GetComponent<BirdController>().HasBeenLaunched());
        Assert.False(chuck.GetComponent<BirdController>().IsRaging());
    }

    [Fact]
    public void ACancelledTerenceRageAimPutsBackHisDamageAndEndsTheWarp()
    {
        GameObject terence = Terence();
        CollisionDamagePayload payload = terence.GetComponent<CollisionDamagePayload>();
        SphereCollider mock = terence.GetComponentInChildren<WarpMockBirdTrigger>().GetComponent<SphereCollider>();
        Shoot(terence, () =>
        {
            terence.GetComponent<BirdController>().StartRage();
            // During the rage aim Terence's damage payload is 5; after the cancel it is back to 2.
            Assert.Equal(5, payload.GetDamagePayload());
        }, 2);
        EngineLoop.RunFrames(3, 0.02f);

        Assert.False(terence.GetComponent<BirdController>().IsRaging());
        Assert.Equal(2, payload.GetDamagePayload());
        // The cancel also undoes the rest of the warp set-up: his layer, the mock bird trigger and
        // the secondary layer observer.
        Assert.Equal((int)LayerConstant.CHARACTER, terence.layer);
        Assert.False(mock.enabled);
        Assert.False(terence.GetComponent<SecondaryLayerObserver>().m_enabled);
    }
}
