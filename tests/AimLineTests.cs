/*
 * Each test lays out box colliders on chosen layers, then builds a fresh bird with a 0.5-radius
 * sphere on the character layer and generates its aim line. The tests then read the line's
 * recorded events, its bounce nodes, its terminus type and its distances. The ground box is
 * centred at y = -1 and is 1 deep, so its top face is at y = -0.5, level with the ball's lowest
 * point. The no-obstacle test still expects no event, so that contact is not reported as a
 * rebound.
 */
using UnityEngine;
using Xunit;

/// <summary>The aim line a launched bird follows, swept through the physics queries against the scene's colliders.</summary>
public class AimLineTests : EngineTest
{
    private static GameObject Box(string in_name, Vector3 in_pos, Vector3 in_size, LayerConstant in_layer)
    {
        GameObject go = new GameObject(in_name);
        go.layer = (int)in_layer;
        go.transform.position = in_pos;
        go.AddComponent<BoxCollider>().size = in_size;
        return go;
    }

    /// <summary>
    /// Makes a new bird and a new line on every call. The bounce count and the maximum distance go
    /// into ExtentParameters, and the wall boxes are what decide the result.
    /// </summary>
    private static AimLine Generate(Vector3 in_velocity, int in_bounces, float in_distance)
    {
        GameObject bird = new GameObject("Red");
        bird.layer = (int)LayerConstant.CHARACTER;
        bird.AddComponent<SphereCollider>().radius = 0.5f;
        AimLine line = new GameObject("AimLine").AddComponent<AimLine>();
        AimLineGenerator.GenerateAimLineForObject(bird, in_velocity, false,
            new AimLineGenerator.ExtentParameters(in_distance, 10f, in_bounces), line);
        return line;
    }

    [Fact]
    public void ABirdsLineReboundsOffAWallAndEndsALeadOutPastTheLastAllowedBounce()
    {
        Box("Ground", new Vector3(0, -1, 0), new Vector3(100, 1, 100), LayerConstant.WORLD_GEOMETRY);
        GameObject wall = Box("Wall", new Vector3(5, 0, 0), new Vector3(1, 4, 4), LayerConstant.WORLD_GEOMETRY);
        AimLine line = Generate(new Vector3(8, 0, 0), 1, 20f);

        Assert.Equal(1, line.GetEventCount());
        Assert.Equal(AimLine.AimLineEvent.AimLineEventType.REBOUND, line.GetEventAtIndex(0).m_type);
        Assert.Same(wall, line.GetEventAtIndex(0).m_target);
        AimLine.AimLineNode bounce = line.GetNodeAtIndex(line.GetEventAtIndex(0).m_nodeIndex);
        Assert.True(bounce.m_isBounce);
        // The ball's surface meets the wall's face at x = 4.5, and it comes back the way it came.
        Assert.Equal(4f, bounce.m_position.x, 1);
        Assert.True(bounce.m_velocity.x < 0f);

        Assert.Equal(AimLine.TerminusType.EXTENT, line.GetTerminusType());
        Assert.Equal(1, line.GetNumBouncesAtInsertionPoint());
        // The line runs about 4 units to the bounce point. It then goes on for at least the
        // default lead-out distance past the last allowed bounce, and is expected to stay under
        // 6.5.
        Assert.InRange(line.GetTotalDistance(), 4f + AimLineGenerator.k_defaultMaxBounceLeadOutDistance, 6.5f);
    }

    [Fact]
    public void MoreAllowedBouncesFollowTheLineBetweenWallsAndUncheckedLayersDoNotStopIt()
    {
        Box("Ground", new Vector3(0, -1, 0), new Vector3(100, 1, 100), LayerConstant.WORLD_GEOMETRY);
        Box("Wall", new Vector3(5, 0, 0), new Vector3(1, 4, 4), LayerConstant.WORLD_GEOMETRY);
        Box("BackWall", new Vector3(-3, 0, 0), new Vector3(1, 4, 4), LayerConstant.WORLD_GEOMETRY);
        // This box sits on the default layer between the bird and the first wall. The first event
        // is still expected on Wall, so this layer is not checked by the sweep.
        Box("Decoration", new Vector3(2, 0, 0), new Vector3(0.5f, 4, 4), LayerConstant.DEFAULT);
        AimLine line = Generate(new Vector3(8, 0, 0), 2, 40f);

        Assert.Equal(2, line.GetEventCount());
        Assert.Equal("Wall", line.GetEventAtIndex(0).m_target.name);
        Assert.Equal("BackWall", line.GetEventAtIndex(1).m_target.name);
        Assert.Equal(2, line.GetNumBouncesAtInsertionPoint());
        // BackWall's face is at x = -2.5. After bouncing there the ball heads back toward +x.
        Assert.True(line.GetNodeAtIndex(line.GetEventAtIndex(1).m_nodeIndex).m_velocity.x > 0f);
    }

    [Fact]
    public void WithNothingInTheWayTheLineStopsAtItsMaximumDistance()
    {
        Box("Ground", new Vector3(0, -1, 0), new Vector3(100, 1, 100), LayerConstant.WORLD_GEOMETRY);
        AimLine line = Generate(new Vector3(8, 0, 0), 1, 3f);

        Assert.Equal(0, line.GetEventCount());
        Assert.Equal(AimLine.TerminusType.EXTENT, line.GetTerminusType());
        // With a maximum distance of 3 and nothing to hit, the insertion point is expected between
        // 2.5 and 3 units along the line.
        Assert.InRange(line.GetDistanceAtInsertionPoint(), 2.5f, 3f);
    }
}
