/*
 * Checks the bomb bird's rage from the full meter to the blast. Each test builds the bomb from
 * k_bomb under the room, ticks once so its components start, and then reads the rage meter, the
 * fuse sprite and the blocks' health. Inspect makes every TNTExplodable act on untagged objects
 * and stay in the scene after it explodes, so the bomb can still be read after its blast. The fuse
 * sprite's enabled flag marks a rage under way. The last test drives a bare RageStorage to trace
 * how its trigger grows with each spend.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>A bird's rage: the full meter lets it rage, the rage aim is released, and the bird's rage effect follows.</summary>
public class RageTests : LevelPlayTest
{
    /// <summary>
    /// The bomb's tree in the table form that SceneTree.Build reads: the root named Bomb with the
    /// tag Bird and its components, then two children indented one space.
    /// </summary>
    private static readonly string[] k_bomb =
    {
        "Bomb#Bird Rigidbody SphereCollider ExhaustedEvent CollisionDamagePayload Animator AnimationSpeedController AimLineVisualStyle RageStorage TNTExplodable BombRageController BirdController",
        " FuseDummy", " Bird_mesh MeshRenderer",
    };
    /// <summary>
    /// A block from this line starts at 3 health, as the untouched block's assertion in the first
    /// test shows.
    /// </summary>
    private const string k_wood = "Wood BoxCollider HealthStorage HealthController CollisionHealthAffector";

    static RageTests()
    {
        // TryAdd leaves an entry in place if the shared table already holds this path, so a second
        // registration does not throw.
        k_prefabs.TryAdd("Art/Rage/FuseSprite", new[] { "FuseSprite SpriteRenderer" });
    }

    protected override void Inspect(Component in_component)
    {
        base.Inspect(in_component);
        if (in_component is TNTExplodable bomb)
        {
            // The blocks carry no tag, so they have Unity's default tag Untagged, and this lets
            // the blast act on them.
            bomb.m_interaction = Tags("Untagged");
            // Kept alive after the blast so FuseLit and IsRaging can still be called on the bomb
            // afterwards.
            bomb.m_destroyOnExplode = false;
        }
    }

    private GameObject Bomb()
    {
        GameObject bomb = Build(k_bomb, m_room.transform);
        // One tick lets the components start before a test reads them, such as the full meter it
        // asserts straight after.
        EngineLoop.Tick(0.02f);
        return bomb;
    }

    private static bool FuseLit(GameObject in_bomb)
    {
        // Lit means the first active SpriteRenderer in the bomb's hierarchy is enabled.
        return in_bomb.GetComponentInChildren<SpriteRenderer>().enabled;
    }

    [Fact]
    public void ABombRagedAtABlockSpendsItsRageAndBlowsUpWhatIsAroundTheBlock()
    {
        GameObject bomb = Bomb();
        GameObject block = Block(k_wood, new Vector3(0, 0.5f, 6));
        // Widens the block to 2 by 3 by 2 so that the straight shot meets it.
        block.GetComponent<BoxCollider>().size = new Vector3(2, 3, 2);
        // The blast's radius is the bird's power level (1 here): it reaches the block beside the bird's path, not the one further out.
        GameObject beside = Block(k_wood, new Vector3(1.2f, 0.5f, 4.5f));
        // This block sits 2.5 from the path, beyond the radius of 1; the block beside sits at 1.2.
        GameObject further = Block(k_wood, new Vector3(2.5f, 0.5f, 4.5f));
        RageStorage rage = bomb.GetComponent<RageStorage>();
        Assert.Equal(100f, rage.GetRageAsPercentage());

        Shoot(bomb, () =>
        {
            // The rage starts inside the shot's callback, and the fuse lights at once.
            bomb.GetComponent<BirdController>().StartRage();
            Assert.True(FuseLit(bomb));
        });
        Assert.True(bomb.GetComponent<BirdController>().IsRaging());
        Assert.Equal(0f, rage.GetRageAsPercentage());
        // Spending the rage empties the meter and raises the next trigger to 6, the first value
        // traced in the last test.
        Assert.Equal(6, rage.GetCurrentRageTrigger());

        // 100 frames of 0.02 s give the fuse two seconds to burn down.
        EngineLoop.RunFrames(100, 0.02f);
        Assert.False(FuseLit(bomb));
        Assert.False(bomb.GetComponent<BirdController>().IsRaging());
        // The block in reach drops from 3 to 2; the one further out keeps its 3.
        Assert.Equal(2, beside.GetComponent<HealthStorage>().GetHealth());
        Assert.Equal(3, further.GetComponent<HealthStorage>().GetHealth());
    }

    [Fact]
    public void ALockedOrSpentRageDoesNotStart()
    {
        GameObject bomb = Bomb();
        BirdController bird = bomb.GetComponent<BirdController>();
        // A locked rage stays unlit even though the meter is full.
        bird.SetRageLocked(true);
        bird.StartRage();
        Assert.False(FuseLit(bomb));

        bird.SetRageLocked(false);
        // With the lock lifted, an unavailable rage still does not start.
        bird.SetRageAvailable(false);
        bird.StartRage();
        Assert.False(FuseLit(bomb));
    }

    [Fact]
    public void TheBombsBlastWaitsForAStickyHoldButNotForDeferredTime()
    {
        GameObject bomb = Bomb();
        GameObject block = Block(k_wood, new Vector3(0, 0.5f, 6), 5);
        block.GetComponent<BoxCollider>().size = new Vector3(2, 3, 2);
        GameObject beside = Block(k_wood, new Vector3(1.2f, 0.5f, 4.5f));
        BombRageController controller = bomb.GetComponent<BombRageController>();
        Shoot(bomb, () =>
        {
            bomb.GetComponent<BirdController>().StartRage();
            controller.Defer(DeferredResponse.AffectedBy.STICKY);
            // Both holds are set; only the sticky one keeps the blast waiting.
            controller.Defer(DeferredResponse.AffectedBy.TIME);
        });
        EngineLoop.RunFrames(100, 0.02f);
        // After two seconds the fuse still burns and the nearby block is unhurt.
        Assert.True(FuseLit(bomb));
        Assert.Equal(3, beside.GetComponent<HealthStorage>().GetHealth());

        // Released, it goes off where the bomb now is.
        beside.transform.position = bomb.transform.position + new Vector3(1.2f, 0, 0);
        // Only the sticky hold is lifted, and TIME stays deferred, yet the blast goes off within
        // the next 5 frames (0.1 s).
        controller.UnDefer(DeferredResponse.AffectedBy.STICKY);
        EngineLoop.RunFrames(5, 0.02f);
        Assert.False(FuseLit(bomb));
        Assert.Equal(2, beside.GetComponent<HealthStorage>().GetHealth());
    }

    [Fact]
    public void EachRageSpentRaisesTheNextTriggerAndOnlyARefillAfterASpendAnnouncesItself()
    {
        RageStorage rage = new GameObject("Rage").AddComponent<RageStorage>();
        List<RageStorage.RageActionSource> available = new List<RageStorage.RageActionSource>();
        // Records each announcement together with its source, so the count can be checked after
        // the refills.
        rage.OnRageAvailable += s => available.Add(s);
        Assert.True(rage.IsInitialRage());

        List<int> triggers = new List<int>();
        for (int i = 0; i < 3; i++)
        {
            // Each pass spends at the current trigger and then refills by 100: the triggers read
            // 6, 8 and 11, rising by 2 and then by 3.
            rage.ConsumeRage(rage.m_intialRageTrigger, rage.m_rageTriggerIncrease);
            triggers.Add(rage.GetCurrentRageTrigger());
            rage.IncreaseRage(100, RageStorage.RageActionSource.GAMEPLAY);
        }
        Assert.Equal(new[] { 6, 8, 11 }, triggers);
        // The 100 added on each refill is held to the trigger, so the meter ends at 11.
        Assert.Equal(11, rage.GetCurrentRageAmount());
        // One announcement for each refill that followed a spend.
        Assert.Equal(3, available.Count);
        rage.IncreaseRage(1, RageStorage.RageActionSource.GAMEPLAY);
        // A meter that is already full and has seen no spend since does not announce again.
        Assert.Equal(3, available.Count);
    }
}
