/*
 * Builds a bird from a descriptor with a Braking component, whose curve Inspect sets to a flat
 * 0.5. It shoots the bird and runs 300 frames of physics, then checks that the bird stopped and
 * what its turns decided: aimed again or exhausted. A third test calls the braking function
 * directly with chosen speeds and time steps.
 */
using UnityEngine;
using Xunit;

/// <summary>A launched bird braking to rest: then it is aimed again while it has turns, and exhausted when it has none.</summary>
public class BirdRestTests : LevelPlayTest
{
    /// <summary>
    /// The first line builds the bird with its components; the second, starting with a space,
    /// builds its mesh child.
    /// </summary>
    private static readonly string[] k_bird =
    {
        "Red#Bird Rigidbody SphereCollider ExhaustedEvent CollisionDamagePayload Animator AnimationSpeedController AimLineVisualStyle VelocityChangedEvent Braking BirdController",
        " Bird_mesh MeshRenderer",
    };

    protected override void Inspect(Component in_component)
    {
        base.Inspect(in_component);
        if (in_component is Braking braking)
        {
            // The bird prefab's braking curve: half the braking power at every speed.
            braking.m_curve = new AnimationCurve(new Keyframe(0, 0.5f), new Keyframe(1, 0.5f));
        }
    }

    private GameObject ShootBird(int in_turns)
    {
        GameObject bird = Build(k_bird, m_room.transform);
        // The turns are set before the first frame runs.
        bird.GetComponent<SpeedData>().m_turnsInitial = in_turns;
        EngineLoop.Tick(0.02f);
        Shoot(bird);
        // Just after the shot the bird is still moving; 300 frames of 0.02 s, six seconds in all,
        // give the braking time to stop it.
        Assert.False(bird.GetComponent<BirdController>().CheckHasStopped());
        EngineLoop.RunFrames(300, 0.02f);
        return bird;
    }

    [Fact]
    public void ABrakingBirdComesToRestAndIsAimedAgainForItsNextTurn()
    {
        GameObject bird = ShootBird(2);
        BirdController controller = bird.GetComponent<BirdController>();
        Assert.True(controller.CheckHasStopped());
        Assert.Equal(Vector3.zero, bird.GetComponent<Rigidbody>().velocity);
        Assert.Equal(BirdController.State.AIMING, controller.GetCurrentState());
        // Coming to rest used one of its two turns, leaving 1, and with a turn left it is aimed
        // again.
        Assert.Equal(1, bird.GetComponent<TurnsController>().GetTurnsLeft());
    }

    [Fact]
    public void ABirdOnItsLastTurnIsExhaustedAtRest()
    {
        int exhausted = 0;
        GameObject bird = Build(k_bird, m_room.transform);
        // The counter is attached before the shot, so the single exhausted event is caught.
        bird.GetComponent<ExhaustedEvent>().OnExhausted += b => exhausted++;
        bird.GetComponent<SpeedData>().m_turnsInitial = 1;
        EngineLoop.Tick(0.02f);
        Shoot(bird);
        EngineLoop.RunFrames(300, 0.02f);
        Assert.Equal(BirdController.State.EXHAUSTED, bird.GetComponent<BirdController>().GetCurrentState());
        Assert.Equal(1, exhausted);
    }

    [Fact]
    public void BrakingFollowsTheCurveAndStopsSlowOrOverBrakedSpeedsDead()
    {
        GameObject bird = Build(k_bird, m_room.transform);
        Braking braking = bird.GetComponent<Braking>();
        EngineLoop.Tick(0.02f);
        float max = bird.GetComponent<SpeedData>().GetMaxSpeed();
        // 0.5 of the 10 braking power over 0.02 s takes a tenth off.
        Assert.Equal(max * 0.9f, braking.ApplyBrakeToSpeed(max, 0.02f), 3);
        // At 0.26, taking a tenth off would leave 0.234, yet the result is 0: a speed that low is
        // stopped outright.
        Assert.Equal(0f, braking.ApplyBrakeToSpeed(0.26f, 0.02f));
        // Over a whole second, 0.5 × 10 × 1 = 5 times the speed would come off; the result stops
        // at 0 instead of going negative.
        Assert.Equal(0f, braking.ApplyBrakeToSpeed(max, 1f));
    }
}
