/*
 * Checks the Aimline power-up through the input a player gives. The static constructor registers
 * the prefabs the power-ups need, and each test instance loads a bird. Aim and Release then drive
 * the launcher's aiming state and touch input frame by frame. Aim must run before Release, since
 * Release only ends a touch that Aim began and then clears the touches. Results are read back from
 * the singleton power-up and aiming systems: the aim line's length, its extent parameters and its
 * sound ID.
 */
using UnityEngine;
using Xunit;

/// <summary>The Aimline power-up: the player's aim line reaches as far and bounces as often as its config says, until a launch spends it.</summary>
public class AimlinePowerUpTests : PowerUpHudTest
{
    /// <summary>
    /// A static constructor runs once for the type before its first instance, so this registration
    /// is shared by every test here.
    /// </summary>
    static AimlinePowerUpTests()
    {
        k_prefabs.TryAdd("PowerUps/AimLine", new[] { "AimLine AimlinePowerUp" });
        k_prefabs.TryAdd("PowerUps/StickyPowerUp", new[] { "StickyPowerUp SphereCollider StickyPowerUp" });
    }

    private readonly GameObject m_bird;

    public AimlinePowerUpTests()
    {
        m_bird = LoadBird("Red", "", " Bird_mesh MeshRenderer");
    }

    /// <summary>The player's drag from the screen centre, held; returns the length of the aim line shown.</summary>
    private float Aim()
    {
        // The launcher and the scene state are both put into aiming, and a frame runs, before any
        // touch arrives, so the first touch is read as the start of an aim.
        LauncherSystem.GetInstance().BeginAiming();
        SceneStateSystem.GetInstance().SetActiveState(LauncherAimingState.GetInstance());
        EngineLoop.Tick(0.02f);
        Input.SetTouches(Touch(TouchPhase.Began, 960, 540));
        EngineLoop.Tick(0.02f);
        // The drag goes from (960, 540) to (960, 340), 200 pixels straight down; RunFrames then
        // holds it for five frames so the aim line is rebuilt before its length is read.
        Input.SetTouches(Touch(TouchPhase.Moved, 960, 340));
        EngineLoop.RunFrames(5, 0.02f);
        return AimingSystem.GetInstance().GetComponent<AimLine>().GetTotalDistance();
    }

    private static void Release()
    {
        Input.SetTouches(Touch(TouchPhase.Ended, 960, 340));
        EngineLoop.Tick(0.02f);
        // With no touches passed, later frames see the finger lifted rather than a repeated Ended
        // phase.
        Input.SetTouches();
    }

    [Fact]
    public void TheAimLineReachesTheConfigsDistanceWhileAimingAndTheLaunchSpendsThePowerUp()
    {
        PowerUpSystem.GetInstance().Apply(InventoryItemType.POWERUP_AIMLINE);
        // The range allows the drawn line's total distance to fall just short of the configured
        // 20.
        Assert.InRange(Aim(), 19f, 20f);
        Release();

        // Release's single tick is enough for the bird to leave the launcher; either of the two
        // moving states is accepted.
        Assert.Contains(m_bird.GetComponent<BirdController>().GetCurrentState(), new[] { BirdController.State.RUNNING, BirdController.State.FLYING });
        Assert.False(PowerUpSystem.GetInstance().IsPowerUpActive());
        // Once the launch spends the power-up, the marker extent is back at 6 and the sound ID is
        // the plain one.
        Assert.Equal(6f, AimingSystem.GetInstance().GetAimlineMarkerExtentParameters().m_maxDistance);
        Assert.Equal("AimlineExtend", AimingSystem.GetInstance().AimlineExtendAudioID);
    }

    [Fact]
    public void ABuffedAimlineSetsAllThreeLinesToItsNextLevelAndPlaysTheUpgradedSound()
    {
        // The buff goes into the staging inventory before Apply, so Apply already sees it.
        StagingInventory.GetInstance().GetStorage().AddItem(InventoryItemType.POWERUPBUFF_AIMLINE);
        PowerUpSystem.GetInstance().Apply(InventoryItemType.POWERUP_AIMLINE);
        AimingSystem aiming = AimingSystem.GetInstance();
        foreach (AimLineGenerator.ExtentParameters extents in new[] { aiming.GetAimlineVisualExtentParameters(), aiming.GetAimlineMarkerExtentParameters(), aiming.GetAimlineActualExtentParameters() })
        {
            Assert.Equal(40f, extents.m_maxDistance);
            Assert.Equal(3, extents.m_maxBounces);
        }
        Assert.Equal("UpgradedAimlinePowerUp", aiming.AimlineExtendAudioID);
    }

    [Fact]
    public void AnAimlineSwappedForStickyBeforeTheLaunchLeavesStickysLongMarkersThroughIt()
    {
        PowerUpSystem.GetInstance().Apply(InventoryItemType.POWERUP_AIMLINE);
        PowerUpSystem.GetInstance().Apply(InventoryItemType.POWERUP_STICKY);
        // Sticky applied after Aimline replaces it, and Sticky's marker distance of 1000 is in
        // place before the launch.
        Assert.Equal(1000f, AimingSystem.GetInstance().GetAimlineMarkerExtentParameters().m_maxDistance);

        // The launch is signalled directly on the bird's Launcherball, without input; Sticky stays
        // active and its markers stay unchanged afterwards.
        m_bird.GetComponent<Launcherball>().NotifyLaunched();
        Assert.True(PowerUpSystem.GetInstance().IsPowerUpActive(InventoryItemType.POWERUP_STICKY));
        Assert.Equal(1000f, AimingSystem.GetInstance().GetAimlineMarkerExtentParameters().m_maxDistance);
    }
}
