using UnityEngine;
using Xunit;

/// <summary>
/// The Warp power-up: WarpDrive puts the bird on the warping layer, which the project's collision matrix (set as the
/// engine starts, example/BootScene.cs) lets pass through blocks and characters, and its mock bird trigger hurts the
/// characters it passes, until the time runs out.
/// </summary>
public class WarpPowerUpTests : PowerUpHudTest
{
    static WarpPowerUpTests()
    {
        k_prefabs.TryAdd("PowerUps/WarpPowerup", LevelPowers.k_prefabs["PowerUps/WarpPowerup"]);
    }

    private readonly GameObject m_bird;

    public WarpPowerUpTests()
    {
        m_bird = LoadBird("Red", "SecondaryLayerObserver WarpDrive", " Bird_mesh MeshRenderer", " WarpMockBird SphereCollider WarpMockBirdTrigger");
    }

    protected override void Inspect(Component in_component)
    {
        base.Inspect(in_component);
        LevelPowers.Inspect(in_component);
    }

    [Fact]
    public void AWarpingBirdFliesOnThroughTheBlockInItsWayAndLandsBackOnItsLayerWhenTheTimeRunsOut()
    {
        GameObject block = Block("Wood BoxCollider HealthStorage HealthController CollisionHealthAffector", new Vector3(0, 0.5f, 6));
        block.GetComponent<BoxCollider>().size = new Vector3(2, 3, 2);
        EngineLoop.Tick(0.02f);
        PowerUpSystem.GetInstance().Apply(InventoryItemType.POWERUP_WARP);
        Assert.Equal((int)LayerConstant.CHARACTER_WARPING, m_bird.layer);

        Shoot(m_bird);
        EngineLoop.RunUntil(() => m_bird.transform.position.z > 8f, 100);
        Assert.True(m_bird.transform.position.z > 8f);
        // The block it passes through still takes the bird's hit, reported on the bird's own layer.
        Assert.Equal(1, block.GetComponent<HealthStorage>().GetHealth());
        Assert.True(PowerUpSystem.GetInstance().IsPowerUpActive(InventoryItemType.POWERUP_WARP));

        EngineLoop.RunFrames(50, 0.02f);
        Assert.False(PowerUpSystem.GetInstance().IsPowerUpActive());
        Assert.Equal((int)LayerConstant.CHARACTER, m_bird.layer);
    }

    [Fact]
    public void StackedWarpsTakeTheFirstPrioritysLayerAndTheMockBirdDealsTheirSummedDamageToAPigItPasses()
    {
        PowerUpSystem.GetInstance().Apply(InventoryItemType.POWERUP_WARP);
        WarpDrive drive = m_bird.GetComponent<WarpDrive>();
        WarpDrive.InstanceParameters rage = drive.RequestActivation(0, WarpDrive.WarpType.RAGEPOWER, LayerConstant.TERENCE_RAGE, 5f, 3);
        Assert.Equal((int)LayerConstant.TERENCE_RAGE, m_bird.layer);

        GameObject pig = Block("Pig SphereCollider HealthStorage HealthController", m_bird.transform.position, 5);
        pig.layer = (int)LayerConstant.CHARACTER;
        EngineLoop.RunFrames(3, 0.02f);
        Assert.Equal(1, pig.GetComponent<HealthStorage>().GetHealth());
        Assert.Equal(200, LevelScoreSystem.GetInstance().Score);

        // The rage's warp given back, the power-up's layer is the bird's again.
        drive.RequestDeactivation(rage);
        Assert.Equal((int)LayerConstant.CHARACTER_WARPING, m_bird.layer);
        Assert.True(PowerUpSystem.GetInstance().IsPowerUpActive(InventoryItemType.POWERUP_WARP));
    }

    [Fact]
    public void AWarpThatRunsOutInsideAWallLastsUntilTheBirdIsOutOfIt()
    {
        GameObject wall = Block("Wall BoxCollider", m_bird.transform.position);
        wall.layer = (int)LayerConstant.WORLD_GEOMETRY;
        PowerUpSystem.GetInstance().Apply(InventoryItemType.POWERUP_WARP);
        m_bird.GetComponent<Launcherball>().NotifyLaunched();
        EngineLoop.RunFrames(60, 0.02f);
        Assert.True(PowerUpSystem.GetInstance().IsPowerUpActive(InventoryItemType.POWERUP_WARP));
        Assert.Equal((int)LayerConstant.CHARACTER_WARPING, m_bird.layer);

        wall.transform.position += new Vector3(0, 0, 20);
        EngineLoop.RunFrames(3, 0.02f);
        Assert.False(PowerUpSystem.GetInstance().IsPowerUpActive());
        Assert.Equal((int)LayerConstant.CHARACTER, m_bird.layer);
    }
}
