using UnityEngine;
using Xunit;

/// <summary>The IceWand power-up as the host's prefab holds it: after the launch, the bird's hit sets off its ice blast, which freezes what stands near.</summary>
public class IceWandTests : PowerUpHudTest
{
    private const string k_pig = "Pig#Pig SphereCollider Animator IceFreezeAnimationResponder HealthStorage HealthController ExplosionHealthAffector";

    static IceWandTests()
    {
        k_prefabs.TryAdd("PowerUps/IceWand", LevelPowers.k_prefabs["PowerUps/IceWand"]);
    }

    private readonly GameObject m_bird;

    public IceWandTests()
    {
        m_bird = LoadBird("Red", "", " Bird_mesh MeshRenderer");
    }

    /// <summary>The wand prefab's settings are the host's (example/LevelPowers.cs).</summary>
    protected override void Inspect(Component in_component)
    {
        base.Inspect(in_component);
        LevelPowers.Inspect(in_component);
    }

    private IceWand Wand()
    {
        return m_bird.GetComponentInChildren<IceWand>();
    }

    [Fact]
    public void TheShotBirdsHitFreezesThePigBesideTheBlockScoresAndSpendsTheWand()
    {
        Block("Wood BoxCollider HealthStorage HealthController CollisionHealthAffector", new Vector3(0, 0.5f, 6)).GetComponent<BoxCollider>().size = new Vector3(2, 3, 2);
        GameObject pig = Block(k_pig, new Vector3(2, 0.5f, 6), 5);
        EngineLoop.Tick(0.02f);
        PowerUpSystem.GetInstance().Apply(InventoryItemType.POWERUP_ICEWAND);
        Assert.Equal(1, Wand().GetRemainingBounces());

        Shoot(m_bird);
        EngineLoop.RunUntil(() => !PowerUpSystem.GetInstance().IsPowerUpActive(), 200);

        Assert.Equal(0f, pig.GetComponent<Animator>().speed);
        Assert.Equal(1, pig.GetComponent<HealthStorage>().GetHealth());
        Assert.NotNull(pig.GetComponent<CollisionHealthAffector>());
        // Both of the pig's ice responders (its pose and its health) score, and the hit block's health.
        Assert.Equal(300, LevelScoreSystem.GetInstance().Score);
        Assert.False(PowerUpSystem.GetInstance().IsPowerUpActive());
        EngineLoop.Tick(0.02f);
        Assert.Null(Wand());
    }

    /// <summary>A hit reported by the bird's flight along the aim line against an object on in_layer.</summary>
    private void HitOn(LayerConstant in_layer)
    {
        GameObject other = new GameObject("Other");
        other.layer = (int)in_layer;
        Wand().OnAimLineTravellerInwardCollision(other, new SimpleCollisionData(null, Vector3.zero, Vector3.zero, Vector3.zero, other));
    }

    [Fact]
    public void ABuffedWandGoesOffOncePerUpdateAfterTheLaunchOnlyForSolidHitsAndIsReleasedWithItsLastBounce()
    {
        StagingInventory.GetInstance().GetStorage().AddItem(InventoryItemType.POWERUPBUFF_ICEWAND);
        PowerUpSystem.GetInstance().Apply(InventoryItemType.POWERUP_ICEWAND);
        Assert.Equal(2, Wand().GetRemainingBounces());
        Assert.Equal("UpgradedIceExplosion", Wand().GetComponent<IceExplodable>().m_explosionSfxId);
        Assert.Equal(1000f, AimingSystem.GetInstance().GetAimlineMarkerExtentParameters().m_maxDistance);

        // Before the launch a hit is nothing; after it, the ground is nothing either.
        HitOn(LayerConstant.WORLD_GEOMETRY);
        EngineLoop.RunFrames(2, 0.02f);
        m_bird.GetComponent<Launcherball>().NotifyLaunched();
        HitOn(LayerConstant.GROUND);
        EngineLoop.RunFrames(2, 0.02f);
        Assert.Equal(2, Wand().GetRemainingBounces());

        // Two hits before one update are one bounce; the wand stays on the bird.
        HitOn(LayerConstant.WORLD_GEOMETRY);
        HitOn(LayerConstant.WORLD_GEOMETRY_DESTRUCTIBLE);
        EngineLoop.RunFrames(3, 0.02f);
        Assert.Equal(1, Wand().GetRemainingBounces());
        Assert.True(PowerUpSystem.GetInstance().IsPowerUpActive(InventoryItemType.POWERUP_ICEWAND));

        HitOn(LayerConstant.WORLD_GEOMETRY);
        EngineLoop.RunFrames(3, 0.02f);
        Assert.False(PowerUpSystem.GetInstance().IsPowerUpActive());
        Assert.Null(Wand());
        Assert.Equal(6f, AimingSystem.GetInstance().GetAimlineMarkerExtentParameters().m_maxDistance);
    }
}
