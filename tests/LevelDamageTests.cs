/*
 * Tests structure damage without physics. Block builds a room block with health, damage response,
 * destruction and scoring. Bird builds a tagged collider that carries a damage payload. Hit calls
 * each collision responder on the block directly, then runs frames so the responses take effect.
 * The tests then check health, deferral, static-geometry opt-in, ice and the score awarded.
 */
using UnityEngine;
using Xunit;

/// <summary>Structures in a room taking hits: health, damage payloads, destruction and the score they award.</summary>
public class LevelDamageTests : LevelTest
{
    private GameObject Block(int in_health)
    {
        GameObject block = InRoom("WoodBlock", typeof(HealthStorage), typeof(HealthController), typeof(CollisionHealthAffector),
                                  typeof(DestroyHealthResponder), typeof(ScoreGiver));
        block.GetComponent<HealthStorage>().m_maxHealth = in_health;
        block.GetComponent<ScoreGiver>().m_ScoreDataJson = "WoodBlockScores";
        // Only colliders tagged "Bird" count for the collision award.
        block.GetComponent<ScoreGiver>().m_interactionRestricter = Tags("Bird");
        // One tick lets the new components start before any hit.
        EngineLoop.Tick(0.02f);
        return block;
    }

    private Collider Bird(int in_damage, int in_layer = 0)
    {
        GameObject bird = new GameObject("Red");
        bird.tag = "Bird";
        bird.layer = in_layer;
        bird.AddComponent<CollisionDamagePayload>().DefaultDamage = in_damage;
        // The payload is set from DefaultDamage, so DefaultDamage must be assigned first.
        bird.GetComponent<CollisionDamagePayload>().SetDefaultDamagePayload();
        return bird.AddComponent<SphereCollider>();
    }

    private static void Hit(GameObject in_block, Collider in_bird)
    {
        // Every responder on the block gets the same collider, as one collision would reach all of
        // them.
        foreach (IExternalCollisionResponder r in in_block.GetComponents<IExternalCollisionResponder>()) r.OnExternalTriggerResponse(in_bird);
        EngineLoop.RunFrames(3, 0.02f);
    }

    [Fact]
    public void BirdHitsDamageThenDestroyABlockAndScoreWithTheMultiplier()
    {
        GameObject block = Block(3);
        Collider bird = Bird(2);
        LevelScoreSystem score = LevelScoreSystem.GetInstance();

        Hit(block, bird);
        Assert.Equal(1, block.GetComponent<HealthStorage>().GetHealth());
        // Health goes from 3 to 1 after 2 damage; the score is the 10 collision award plus the 100
        // damage award.
        Assert.Equal(10 + 100, score.Score);

        // The damage award raised the multiplier to 2; the collision award ignores it, destruction does not.
        Hit(block, bird);
        Assert.Equal(110 + 10 + 1000, score.Score);
        EngineLoop.RunFrames(2, 0.02f);
        // Unity's == null is true once the destroyed block is gone, two frames later.
        Assert.True(block == null);
    }

    [Fact]
    public void HealthWaitsWhileAStickyBallHoldsTheBlockButNotForDeferredTime()
    {
        GameObject block = Block(3);
        HealthController health = block.GetComponent<HealthController>();
        // Two sticky holds and one time hold are stacked on the same controller.
        health.Defer(DeferredResponse.AffectedBy.STICKY);
        health.Defer(DeferredResponse.AffectedBy.STICKY);
        health.Defer(DeferredResponse.AffectedBy.TIME);

        Hit(block, Bird(1));
        // While held, the 1 damage is not applied.
        Assert.Equal(3, block.GetComponent<HealthStorage>().GetHealth());

        // Each Defer needs its own UnDefer; the time hold does not apply to health.
        health.UnDefer(DeferredResponse.AffectedBy.STICKY);
        EngineLoop.RunFrames(2, 0.02f);
        Assert.Equal(3, block.GetComponent<HealthStorage>().GetHealth());
        health.UnDefer(DeferredResponse.AffectedBy.STICKY);
        EngineLoop.RunFrames(2, 0.02f);
        // After the last sticky release the held damage lands, taking health from 3 to 2, although
        // the time hold was never released.
        Assert.Equal(2, block.GetComponent<HealthStorage>().GetHealth());
    }

    [Fact]
    public void StaticGeometryDamagesOnlyBlocksThatOptInAndUntaggedHitsScoreNothing()
    {
        GameObject block = Block(3);
        // An untagged collider on the world-geometry layer acts as static scenery.
        Collider wall = Bird(1, (int)LayerConstant.WORLD_GEOMETRY);
        wall.gameObject.tag = "Untagged";

        Hit(block, wall);
        Assert.Equal(3, block.GetComponent<HealthStorage>().GetHealth());
        // Without the opt-in there is no damage and no award at all.
        Assert.Equal(0, LevelScoreSystem.GetInstance().Score);

        block.GetComponent<CollisionHealthAffector>().m_takeDamageOnCollisionWithStaticObjects = true;
        Hit(block, wall);
        Assert.Equal(2, block.GetComponent<HealthStorage>().GetHealth());
        // Damage still scores; collision awards need a tag the score giver interacts with.
        Assert.Equal(100, LevelScoreSystem.GetInstance().Score);
    }

    [Fact]
    public void IceLeavesALivingBlockOneHitFromDestructionAndSparesADeadOne()
    {
        GameObject block = Block(5);
        HealthStorage storage = block.GetComponent<HealthStorage>();
        // Ice on a living block returns true; a single 1-damage hit then takes a 5-health block to
        // 0.
        Assert.True(storage.OnIceExplosionResponse());
        Hit(block, Bird(1));
        Assert.Equal(0, storage.GetHealth());
        // On a block at 0 health, ice returns false.
        Assert.False(storage.OnIceExplosionResponse());
        EngineLoop.RunFrames(2, 0.02f);
        Assert.True(block == null);
    }

    [Fact]
    public void AMissingScoreFileAwardsNothing()
    {
        LevelScoreSystem score = LevelScoreSystem.GetInstance();
        // A score file that is missing gives a zero destruction award, so the 500 total comes only
        // from the RageScores general award.
        score.AddScore(score.GetCollidableScoreData("NoSuchScores").Destruction, Vector3.zero);
        score.AddScore(score.GetGeneralScoreData("RageScores").General, Vector3.zero);
        Assert.Equal(500, score.Score);
    }
}
