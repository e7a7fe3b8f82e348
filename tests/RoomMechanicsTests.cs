using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Level_2's rooms as the host builds them (example/RoomMechanics.cs): the bird shot straight ahead meets each
/// room's mechanics, which act on it, or it on them, through the physics step's messages and its aim line.
/// </summary>
public class RoomMechanicsTests : LevelPlayTest
{
    private readonly List<BirdController.State> m_states = new List<BirdController.State>();
    private GameObject m_bird;
    private float m_fastest;
    private float m_longestStep;

    public RoomMechanicsTests()
    {
        Build(new[] { "StagingInventory StagingInventory", "InLaunchableState InLaunchableState", "LaunchedState LaunchedState" });
        // The level's sound bank, so the mechanics' loops play.
        Build(new[] { "TaggedResourceLoadSystem TaggedResourceLoadSystem" }).GetComponent<TaggedResourceLoadSystem>().DetermineTags("English");
        AppSingleton<AudioSystem>.GetInstance().LoadBanks(new[] { "Audio/Banks/LevelAudioBank" }, AudioSystem.AudioBankType.LOCAL);
    }

    protected override void Inspect(Component in_component)
    {
        base.Inspect(in_component);
        RoomMechanics.Inspect(in_component);
    }

    /// <summary>Builds the room, shoots the bird (with the host prefab's Cannonball, Swingball and skinned body) and plays on, the host's taps included.</summary>
    private void ShootInto(int in_room, int in_frames)
    {
        Build(RoomMechanics.k_rooms["Level_2_Room" + in_room], m_room.transform);
        EngineLoop.Tick(0.02f);
        m_bird = m_magazine.PopNextBird().GetValue().m_object;
        m_bird.AddComponent<Cannonball>();
        m_bird.AddComponent<Swingball>();
        Build(new[] { "Body SkinnedMeshRenderer" }, m_bird.transform);
        Shoot(m_bird);
        for (int i = 0; i < in_frames; i++)
        {
            Vector3 at = m_bird.transform.position;
            EngineLoop.Tick(0.02f);
            RoomMechanics.Play();
            BirdController.State state = m_bird.GetComponent<BirdController>().GetCurrentState();
            if (m_states.Count == 0 || m_states[m_states.Count - 1] != state) m_states.Add(state);
            m_fastest = Mathf.Max(m_fastest, m_bird.GetComponent<Rigidbody>().velocity.magnitude);
            m_longestStep = Mathf.Max(m_longestStep, (m_bird.transform.position - at).magnitude);
        }
    }

    private GameObject Mechanic(string in_name)
    {
        Transform mechanic = m_room.transform.Find(in_name);
        return mechanic != null ? mechanic.gameObject : null;
    }

    [Fact]
    public void TheBirdCollectsTheGemIsBlownOnByTheFanScaresThePigAndSetsOffTheTNT()
    {
        ShootInto(1, 20);
        Assert.Equal(100, LevelScoreSystem.GetInstance().Score);
        Assert.True(m_fastest > 10.1f);
        Assert.True(Mechanic("Scaredy").GetComponent<Rigidbody>().velocity.x > 5f);
        Assert.Equal(0, Mechanic("TNT").GetComponent<HealthStorage>().GetHealth());
        // The blowing fan plays its loop, and the collected gem bounces up once (1.6) before it goes.
        Assert.Contains(AppSingleton<AudioSystem>.GetInstance().GetComponentsInChildren<AudioSource>(), in_source => in_source.name == "FanActive" && in_source.isPlaying);
        float gemHeight = 0f;
        for (int i = 0; i < 150; i++)
        {
            if (Mechanic("Gem") != null) gemHeight = Mathf.Max(gemHeight, Mechanic("Gem").transform.localPosition.y);
            EngineLoop.Tick(0.02f);
        }
        Assert.InRange(gemHeight, 1.6f, 2.2f);
        Assert.Null(Mechanic("Gem"));
        Assert.Null(Mechanic("TNT"));
    }

    [Fact]
    public void ThePortalSendsTheBirdOnFromItsPartnerAndTheRampLaunchesItIntoFlight()
    {
        ShootInto(2, 40);
        Assert.True(m_longestStep > 2f);
        Assert.Contains(BirdController.State.FLYING, m_states);
        Assert.True(m_bird.transform.position.z > 6f);
    }

    [Fact]
    public void TheBrokenIceFreezesThePatrollerNearItOneHitFromDeath()
    {
        ShootInto(3, 20);
        Assert.Equal(0, Mechanic("Ice").GetComponent<HealthStorage>().GetHealth());
        EngineLoop.RunFrames(200, 0.02f);
        Assert.Null(Mechanic("Ice"));
        Assert.Equal(1, Mechanic("Patroller").GetComponent<HealthStorage>().GetHealth());
    }

    /// <summary>The Level scene's wind (example/LevelScene.cs), which the wheel's WIND outcome starts, pushes the bird shot through the room along its blow.</summary>
    [Fact]
    public void TheWindThatTheWheelWonPushesTheBirdAlongItsBlow()
    {
        GameObject wind = Build(LevelScene.k_objects.SkipWhile(l => !l.StartsWith("WindSystem")).Take(2).ToArray());
        Build(new[] { "WoFDataSystem WoFDataSystem WOFDropGenerator" });
        EngineLoop.Tick(1f / 30);
        WoFDataSystem.GetInstance().SetCurrentOutcome(WoFOutcome.OutcomeType.WIND);
        WoFDataSystem.GetInstance().ApplyGeneratedOutcome(true);
        m_bird = m_magazine.PopNextBird().GetValue().m_object;
        // Shot across the room's length, so that the wind, whichever way it blows, turns the bird towards its blow.
        Shoot(m_bird, null, 200, 100);
        Vector3 shot = m_bird.GetComponent<Rigidbody>().velocity;
        EngineLoop.RunFrames(10, 1f / 30);
        Assert.True(Vector3.Dot(m_bird.GetComponent<Rigidbody>().velocity - shot, wind.transform.forward) > 0.01f);
        Assert.Contains(AppSingleton<AudioSystem>.GetInstance().GetComponentsInChildren<AudioSource>(), in_source => in_source.name == "WindActive" && in_source.isPlaying);
    }

    [Fact]
    public void TheCannonTakesTheBirdAndFiresItOnTheTapIntoTheSwingPole()
    {
        ShootInto(4, 120);
        Assert.Equal(new[] { BirdController.State.CANNON, BirdController.State.FLYING, BirdController.State.SWINGPOLE }, m_states.GetRange(0, 3));
    }
}
