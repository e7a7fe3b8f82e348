/*
 * Places TNT, wood, ice and pig blocks in a room through Block, then steps the engine in 0.02 s
 * frames and reads health, destruction, velocity and score. Timings are checked by bracketing
 * frame counts. For example, 95 frames (1.9 s) after the killing hit the TNT still stands, and 10
 * more frames (2.1 s) later it is gone, so its fuse lies between the two.
 */
using UnityEngine;
using Xunit;

/// <summary>TNT and ice going off in a room: what lies within the blast (found by the physics overlap) takes its effect.</summary>
public class ExplosionTests : LevelPlayTest
{
    /// <summary>
    /// The TNT has the same components as the wood plus TNTExplodable and ExplodeHealthResponder,
    /// so a hit that empties its health leads to the blast.
    /// </summary>
    private const string k_tnt = "TNT BoxCollider HealthStorage HealthController CollisionHealthAffector TNTExplodable ExplodeHealthResponder";
    private const string k_wood = "Wood BoxCollider HealthStorage HealthController CollisionHealthAffector";

    [Fact]
    public void AKilledTNTBlowsUpAfterItsDelayDamagingAndPushingWhatIsInRangeOnly()
    {
        GameObject tnt = Block(k_tnt, new Vector3(0, 0.5f, 6), 1);
        GameObject near = Block(k_wood, new Vector3(2, 0.5f, 6));
        GameObject far = Block(k_wood, new Vector3(8, 0.5f, 6));
        // The crate sits at z 4, two units behind the TNT at z 6, so a push away from the blast
        // shows up as a negative z velocity.
        GameObject crate = Block("Crate SphereCollider Rigidbody", new Vector3(0, 0.5f, 4));
        EngineLoop.Tick(0.02f);

        Hit(tnt, 2);
        Assert.True(tnt != null);
        // At 1.9 s the TNT still stands, and the wood two units away is untouched at 3.
        EngineLoop.RunFrames(95, 0.02f);
        Assert.True(tnt != null);
        Assert.Equal(3, near.GetComponent<HealthStorage>().GetHealth());

        // At 2.1 s the TNT is gone. The near wood lost 1 (3 to 2), and the far wood, eight units
        // off, keeps 3.
        EngineLoop.RunFrames(10, 0.02f);
        Assert.True(tnt == null);
        Assert.Equal(2, near.GetComponent<HealthStorage>().GetHealth());
        Assert.Equal(3, far.GetComponent<HealthStorage>().GetHealth());
        Assert.True(crate.GetComponent<Rigidbody>().velocity.z < 0f);
    }

    [Fact]
    public void ABlastSetsOffTheNextTNTAfterItsOwnAndTheChainDelayAndSkipsRejectedTags()
    {
        GameObject first = Block(k_tnt, new Vector3(0, 0.5f, 6), 1);
        GameObject second = Block(k_tnt, new Vector3(2, 0.5f, 6), 1);
        GameObject guarded = Block(k_wood, new Vector3(-2, 0.5f, 6));
        guarded.tag = "Bird";
        first.GetComponent<TNTExplodable>().m_nonCollisionExplosionDelay = 1f;
        EngineLoop.Tick(0.02f);

        // Calling Explode directly skips any fuse, so three frames are enough for the blast to
        // land.
        first.GetComponent<TNTExplodable>().Explode();
        EngineLoop.RunFrames(3, 0.02f);
        Assert.True(first == null);
        // The second TNT is already at 0 health yet still stands, waiting out its delay. The wood
        // tagged Bird keeps its 3 despite lying within range.
        Assert.Equal(0, second.GetComponent<HealthStorage>().GetHealth());
        Assert.Equal(3, guarded.GetComponent<HealthStorage>().GetHealth());

        // The second goes off after its own 2 s plus the 1 s that the first gave to what it caught.
        EngineLoop.RunFrames(140, 0.02f);
        // 143 frames in total is 2.86 s, still short of 3 s.
        Assert.True(second != null);
        EngineLoop.RunFrames(20, 0.02f);
        // 163 frames is 3.26 s, past 3 s.
        Assert.True(second == null);
    }

    [Fact]
    public void ADeadTNTWaitsWhileDeferredTimeRuns()
    {
        GameObject tnt = Block(k_tnt, new Vector3(0, 0.5f, 6), 1);
        EngineLoop.Tick(0.02f);
        // Deferring TIME before the killing hit holds the response back.
        tnt.GetComponent<ExplodeHealthResponder>().Defer(DeferredResponse.AffectedBy.TIME);
        Hit(tnt, 1);
        // 150 frames (3 s) is well beyond the 2 s fuse, yet the TNT remains.
        EngineLoop.RunFrames(150, 0.02f);
        Assert.True(tnt != null);

        tnt.GetComponent<ExplodeHealthResponder>().UnDefer(DeferredResponse.AffectedBy.TIME);
        // Once undeferred, 110 frames (2.2 s) let the pending blast go off.
        EngineLoop.RunFrames(110, 0.02f);
        Assert.True(tnt == null);
    }

    [Fact]
    public void IceLeavesLivingThingsInRangeOneHitFromDeathScoresEachAndSwapsExplosionDamageForCollisionDamage()
    {
        GameObject ice = Block("IceBomb BoxCollider IceExplodable", new Vector3(0, 0.5f, 6));
        // Keeping the ice object after it goes off lets the test check it again later.
        ice.GetComponent<IceExplodable>().m_destroyOnExplode = false;
        GameObject pig = Block("Pig SphereCollider HealthStorage HealthController ExplosionHealthAffector", new Vector3(1, 0.5f, 6), 5);
        GameObject dead = Block(k_wood, new Vector3(-1, 0.5f, 6), 1);
        EngineLoop.Tick(0.02f);
        // The wood is killed before the blast, so only the pig counts as living in range.
        Hit(dead, 1);

        ice.GetComponent<IceExplodable>().Explode();
        EngineLoop.RunFrames(3, 0.02f);
        // The pig goes from 5 health to 1.
        Assert.Equal(1, pig.GetComponent<HealthStorage>().GetHealth());
        Assert.Null(pig.GetComponent<ExplosionHealthAffector>());
        Assert.NotNull(pig.GetComponent<CollisionHealthAffector>());
        // Only the pig scores, so the total is 100.
        Assert.Equal(100, LevelScoreSystem.GetInstance().Score);

        // Kept after going off, it can go off again; the pig, now collision-damaged, dies to one hit.
        Assert.True(ice != null);
        // With CollisionHealthAffector swapped in, a single hit takes the pig from 1 to 0.
        Hit(pig, 1);
        Assert.Equal(0, pig.GetComponent<HealthStorage>().GetHealth());
    }
}
