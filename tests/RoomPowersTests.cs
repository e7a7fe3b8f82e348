using UnityEngine;
using Xunit;

/// <summary>
/// Level_2's second room as the host builds it (example/RoomMechanics.cs), with its bouncer and its stickable block
/// behind and beside the launcher: a shot dragged up or across meets one of them with a power-up applied, or as Red's rage.
/// </summary>
public class RoomPowersTests : PowerUpHudTest
{
    static RoomPowersTests()
    {
        foreach (string path in new[] { "PowerUps/StickyPowerUp", "PowerUps/BouncyPowerUp" }) k_prefabs.TryAdd(path, LevelPowers.k_prefabs[path]);
    }

    private readonly GameObject m_red;
    private float m_fastest;

    public RoomPowersTests()
    {
        Build(RoomMechanics.k_rooms["Level_2_Room2"], m_room.transform);
        Build(new[] { "CutsceneManager CutsceneManager", "RageAvailableState RageAvailableState", "RageActivatingState RageActivatingState", "RageActiveState RageActiveState" });
        m_red = LoadBird("Red", "RageStorage RedRageController", " DustTrail SpriteTrailEffect", " Bird_mesh MeshRenderer");
    }

    protected override void Inspect(Component in_component)
    {
        base.Inspect(in_component);
        LevelPowers.Inspect(in_component);
        RoomMechanics.Inspect(in_component);
    }

    private GameObject Mechanic(string in_name)
    {
        return m_room.transform.Find(in_name).gameObject;
    }

    /// <summary>Red shot from the launcher, dragged by in_drag pixels down and in_side across, with in_beforeDrag done while it is aimed; the room plays on.</summary>
    private void ShootRed(float in_drag, float in_side, System.Action in_beforeDrag, int in_frames)
    {
        Shoot(m_red, in_beforeDrag, in_drag, in_side);
        for (int i = 0; i < in_frames; i++)
        {
            EngineLoop.Tick(0.02f);
            m_fastest = Mathf.Max(m_fastest, m_red.GetComponent<Rigidbody>().velocity.magnitude);
        }
    }

    [Fact]
    public void BouncyAddsItsHalfAgainToTheBouncersSoTheBirdLeavesTheBouncerBehindTheLauncherAtTwiceAndAQuarterItsSpeed()
    {
        ShootRed(-200, 5, () => PowerUpSystem.GetInstance().Apply(InventoryItemType.POWERUP_BOUNCY), 20);
        Assert.Equal(10f * 1.5f * 1.5f, m_fastest, 1);
    }

    [Fact]
    public void RedsRageLeavesTheBouncerAtTheBouncersSpeedTimesRedsPowerLevel()
    {
        ShootRed(-200, 5, () => m_red.GetComponent<BirdController>().StartRage(), 20);
        Assert.Equal(0f, m_red.GetComponent<RageStorage>().GetRageAsPercentage());
        // The rage scales the bounce only for a bird with a CollisionHealthAffector (RedRageController), which Red has not.
        Assert.Equal(10f * 1.5f * m_red.GetComponent<BirdController>().GetPowerLevel(), m_fastest, 1);
    }

    [Fact]
    public void AStickyBirdShotAtTheStickableBlockSticksToItScoresAndTheBlocksDamageWaitsUntilItIsLaunchedOff()
    {
        GameObject block = Mechanic("StickyBlock");
        ShootRed(0, 200, () => PowerUpSystem.GetInstance().Apply(InventoryItemType.POWERUP_STICKY), 0);
        EngineLoop.RunUntil(() => m_red.GetComponent<BirdController>().IsInStuckState(), 100);

        Assert.Same(block, ((StickyPowerUp)PowerUpSystem.GetInstance().GetActivePowerUp().GetValue()).GetObjectStuckTo());
        Assert.Equal(100, LevelScoreSystem.GetInstance().Score);
        EngineLoop.RunFrames(10, 0.02f);
        Assert.Equal(3, block.GetComponent<HealthStorage>().GetHealth());

        // Launched off again, away from the block, with its only stick: the power-up is spent and the block takes the waiting hit.
        Input.SetTouches(Touch(TouchPhase.Began, 960, 540));
        EngineLoop.Tick(0.02f);
        Input.SetTouches(Touch(TouchPhase.Moved, 960, 340));
        EngineLoop.RunFrames(5, 0.02f);
        Input.SetTouches(Touch(TouchPhase.Ended, 960, 340));
        EngineLoop.RunFrames(4, 0.02f);
        Assert.False(PowerUpSystem.GetInstance().IsPowerUpActive());
        Assert.Equal(1, block.GetComponent<HealthStorage>().GetHealth());
    }
}
