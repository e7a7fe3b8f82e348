/*
 * Checks that a bouncer leaves a touching body's speed alone and speeds it up only once the body
 * leaves, with both events driven by the engine's physics frames.
 */
using UnityEngine;
using Xunit;

/// <summary>A bouncer in the room: the physics step's collision messages tell it of a body's touch and leaving.</summary>
public class BouncerTests : LevelTest
{
    [Fact]
    public void ABodyThatTouchesABouncerLeavesItFasterByTheBouncersPercentage()
    {
        InRoom("Bouncer", typeof(BoxCollider), typeof(Bouncer)).transform.position = new Vector3(0, 0, 10);
        m_room.GetComponentInChildren<Bouncer>().m_percentageSpeedIncrease = 200;
        GameObject ball = InRoom("Ball", typeof(Rigidbody), typeof(SphereCollider));
        ball.transform.position = new Vector3(0, 0, 9.1f);
        ball.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, -5);
        // Two frames let the physics step report the touch, so the speed is still 5.
        EngineLoop.RunFrames(2, 0.02f);
        Assert.Equal(5f, ball.GetComponent<Rigidbody>().velocity.magnitude, 3);

        // Moving the ball clear of the bouncer makes the next step report it leaving.
        ball.transform.position = new Vector3(0, 0, 7);
        EngineLoop.RunFrames(2, 0.02f);
        // At 200 the expected speed doubles, from 5 to 10.
        Assert.Equal(10f, ball.GetComponent<Rigidbody>().velocity.magnitude, 3);
    }
}
