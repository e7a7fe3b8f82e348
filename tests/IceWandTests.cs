using UnityEngine;
using Xunit;

/// <summary>The IceWand power-up: after the launch, the bird's hit sets off its ice blast, which freezes what stands near.</summary>
public class IceWandTests : PowerUpHudTest
{
    private const string k_pig = "Pig#Pig SphereCollider Animator IceFreezeAnimationResponder HealthStorage HealthController ExplosionHealthAffector";

    static IceWandTests()
    {
        k_prefabs.TryAdd("PowerUps/IceWand", new[] { "IceWand SphereCollider IceExplodable IceWand" });
    }

    private readonly GameObject m_bird;

    public IceWandTests()
    {
        m_bird = LoadBird("Red", "", " Bird_mesh MeshRenderer");
    }

    protected override void Inspect(Component in_component)
    {
        base.Inspect(in_component);
        if (in_component is IceExplodable ice)
        {
            ice.m_interaction = Tags("Pig");
            ice.m_explosionRadius = 3f;
            ice.m_destroyOnExplode = false;
        }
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
        // Both of the pig's ice responders (its pose and its health) score.
        Assert.Equal(200, LevelScoreSystem.GetInstance().Score);
        Assert.False(PowerUpSystem.GetInstance().IsPowerUpActive());
        EngineLoop.Tick(0.02f);
        Assert.Null(Wand());
    }
}
