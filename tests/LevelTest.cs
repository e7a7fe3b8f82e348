using System;
using UnityEngine;
using Xunit;

/// <summary>
/// A level scene as the game holds it, cut to the smallest set: the level's systems, a segment container, and
/// room 1 ("TestLevel_Room1") streamed in by RoomStreamingSystem as an additive scene built here, so that
/// RoomSystemManager sends the room's behaviours their room awake/start/update.
/// </summary>
public abstract class LevelTest : EngineTest
{
    protected const string k_level = "TestLevel";
    protected GameObject m_room;
    protected GameObject m_roomSystems;

    protected LevelTest()
    {
        // The level's scene is loaded by its name, which the level's systems read back through SceneLoadSystem.
        UnityEngine.SceneManagement.SceneManager.LoadSceneNow(k_level);
        new GameObject("SceneLoadSystem").AddComponent<SceneLoadSystem>();
        // The room's own objects, as its additive scene holds them, built before streaming starts.
        m_room = new GameObject(k_level + "_Room1_Container");
        m_room.AddComponent<RoomContainer>().m_index = 0;
        GameObject ground = new GameObject("ArenaGround");
        ground.AddComponent<BoxCollider>();
        ground.transform.SetParent(m_room.transform);
        m_roomSystems = new GameObject(RoomSystemManager.k_roomSystemsContainer);
        m_roomSystems.transform.SetParent(m_room.transform);
        new GameObject("AnalyticsEventSystem").AddComponent<AnalyticsEventSystem>();
        new GameObject("SegmentContainer");
        new GameObject("RoomStreamingSystem").AddComponent<RoomStreamingSystem>();
        new GameObject("RoomSystemManager").AddComponent<RoomSystemManager>();
        new GameObject("LevelScoreSystem").AddComponent<LevelScoreSystem>();
        EngineLoop.Tick(0.02f);

        LevelsListSystem.LevelInfo info = new LevelsListSystem.LevelInfo("Island", k_level, 0, 0, 1, LevelsListSystem.LevelType.NONE);
        int rooms = RoomStreamingSystem.GetInstance().InitialiseSegments(info).Count;
        RoomSystemManager.GetInstance().InitialiseWithConfig(LevelConfigUtil.Load(k_level));
        RoomStreamingSystem.GetInstance().StartStreaming(rooms, 1);
        EngineLoop.RunUntil(() => RoomSystemManager.GetInstance().IsActiveRoom(0), 20);
        Assert.True(RoomSystemManager.GetInstance().IsActiveRoom(0));
    }

    /// <summary>Builds an object in the room with its components woken together, as the room's scene holds it.</summary>
    protected GameObject InRoom(string in_name, params Type[] in_components)
    {
        GameObject go = new GameObject(in_name);
        go.SetActive(false);
        go.transform.SetParent(m_room.transform);
        foreach (Type t in in_components) go.AddComponent(t);
        go.SetActive(true);
        return go;
    }

    protected static InteractionRestricter Tags(params string[] in_tags)
    {
        InteractionRestricter r = ScriptableObject.CreateInstance<InteractionRestricter>();
        r.m_interactingTags = in_tags;
        return r;
    }
}
