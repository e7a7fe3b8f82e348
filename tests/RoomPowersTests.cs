using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Level_2's second room as the host builds it (example/RoomMechanics.cs), with its bouncer and its stickable block
/// behind and beside the launcher, under the level's camera and wind as the Level scene holds them (example/LevelScene.cs),
/// played at the host's 30 frames a second by the host's Red: a shot dragged up or across meets one of them with a
/// power-up applied, or as Red's rage.
/// </summary>
public class RoomPowersTests : PowerUpHudTest
{
    private const float k_frame = 1f / 30f;

    static RoomPowersTests()
    {
        foreach (string path in new[] { "PowerUps/StickyPowerUp", "PowerUps/BouncyPowerUp" }) k_prefabs.TryAdd(path, LevelPowers.k_prefabs[path]);
    }

    private readonly GameObject m_red;
    private AimLine m_line;

    public RoomPowersTests()
    {
        Build(RoomMechanics.k_rooms["Level_2_Room2"], m_room.transform);
        Build(new[] { "CutsceneManager CutsceneManager", "RageAvailableState RageAvailableState", "RageActivatingState RageActivatingState", "RageActiveState RageActiveState" });
        Build(LevelScene.k_objects.SkipWhile(l => !l.StartsWith("WindSystem ")).Take(2).ToArray());
        // The room's ground and the level's camera as the host sets them, the camera framing the room as a room's start does.
        LevelScene.Inspect(m_room.transform.Find("ArenaGround"));
        LevelScene.Inspect(m_room.transform.Find("ArenaGround").GetComponent<BoxCollider>());
        LevelScene.Inspect(Camera.main);
        LevelScene.Inspect(Camera.main.GetComponent<CameraController>());
        Camera.main.GetComponent<CameraController>().ShowRoom(0f);
        m_red = SceneTree.Build(LevelScene.k_prefabs["Birds/Red"], m_room.transform, Inspect);
        m_red.GetComponent<AimLineTraveller>().TravelStartedEvent += in_line => m_line = m_line ?? in_line;
        EngineLoop.Tick(k_frame);
    }

    protected override void Inspect(Component in_component)
    {
        base.Inspect(in_component);
        LevelScene.Inspect(in_component);
        LevelPowers.Inspect(in_component);
        RoomMechanics.Inspect(in_component);
    }

    /// <summary>Red aimed from the launcher, in_beforeDrag done while it is aimed, dragged to in_to and released, a touch a frame; the room plays on.</summary>
    private void ShootRed(Vector2 in_to, System.Action in_beforeDrag, int in_frames)
    {
        LauncherSystem.GetInstance().LoadLaunchable(m_red);
        LauncherSystem.GetInstance().BeginAiming();
        SceneStateSystem.GetInstance().SetActiveState(LauncherAimingState.GetInstance());
        EngineLoop.Tick(k_frame);
        in_beforeDrag();
        foreach (Touch touch in new[] { Touch(TouchPhase.Began, 960, 540), Touch(TouchPhase.Moved, 960, 540), Touch(TouchPhase.Moved, in_to.x, in_to.y), Touch(TouchPhase.Ended, in_to.x, in_to.y) })
        {
            Input.SetTouches(touch);
            EngineLoop.Tick(k_frame);
        }
        Input.SetTouches();
        EngineLoop.RunFrames(in_frames, k_frame);
    }

    /// <summary>The bounce off the bouncer on the line that the shot travels: the speed it met the bouncer at, and left it at.</summary>
    private Vector2 Bounce()
    {
        int node = Enumerable.Range(0, m_line.GetEventCount()).Select(m_line.GetEventAtIndex).First(e => e.m_target.name == "Bouncer").m_nodeIndex;
        return new Vector2(m_line.GetNodeAtIndex(node - 1).m_velocity.magnitude, m_line.GetNodeAtIndex(node).m_velocity.magnitude);
    }

    [Fact]
    public void BouncyAddsItsHalfAgainToTheBouncersSoTheBirdLeavesTheBouncerBehindTheLauncherAtTwiceAndAQuarterItsSpeed()
    {
        ShootRed(new Vector2(955, 740), () => PowerUpSystem.GetInstance().Apply(InventoryItemType.POWERUP_BOUNCY), 20);
        Vector2 bounce = Bounce();
        Assert.Equal(bounce.x * 1.5f * 1.5f, bounce.y, 2);
        // The bird leaves the bouncer faster than it was launched; on the ground its line then goes on at no more than its launch speed.
        Assert.True(bounce.y > m_red.GetComponent<SpeedData>().GetLaunchSpeed());
    }

    [Fact]
    public void RedsRageLeavesTheBouncerAtTheBouncersSpeedTimesRedsPowerLevel()
    {
        ShootRed(new Vector2(955, 740), () => m_red.GetComponent<BirdController>().StartRage(), 20);
        Assert.True(m_red.GetComponent<RageStorage>().GetRageAsPercentage() < 100f);
        // The rage scales the bounce only for a bird with a CollisionHealthAffector (RedRageController), which Red has not.
        Vector2 bounce = Bounce();
        Assert.Equal(bounce.x * 1.5f, bounce.y, 0.001f);
    }

    [Fact]
    public void AStickyBirdShotAtTheStickableBlockSticksToItScoresAndTheBlocksDamageWaitsUntilItIsLaunchedOff()
    {
        GameObject block = m_room.transform.Find("StickyBlock").gameObject;
        ShootRed(new Vector2(1160, 530), () => PowerUpSystem.GetInstance().Apply(InventoryItemType.POWERUP_STICKY), 0);
        Assert.True(EngineLoop.RunUntil(() => m_red.GetComponent<BirdController>().IsInStuckState(), 60, k_frame));

        Assert.Same(block, ((StickyPowerUp)PowerUpSystem.GetInstance().GetActivePowerUp().GetValue()).GetObjectStuckTo());
        Assert.Equal(100, LevelScoreSystem.GetInstance().Score);
        EngineLoop.RunFrames(10, k_frame);
        Assert.Equal(3, block.GetComponent<HealthStorage>().GetHealth());

        // Launched off again, away from the block, with its only stick: the power-up is spent and the block takes the waiting hit.
        Input.SetTouches(Touch(TouchPhase.Began, 960, 540));
        EngineLoop.Tick(k_frame);
        Input.SetTouches(Touch(TouchPhase.Moved, 960, 340));
        EngineLoop.RunFrames(5, k_frame);
        Input.SetTouches(Touch(TouchPhase.Ended, 960, 340));
        EngineLoop.RunFrames(4, k_frame);
        Assert.False(PowerUpSystem.GetInstance().IsPowerUpActive());
        Assert.Equal(1, block.GetComponent<HealthStorage>().GetHealth());
    }
}
