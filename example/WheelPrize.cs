// The wheel of fortune's prize in the start: the drop spot that each room of the levels with a wheel holds for the
// wheel's random box or TNT, the rooms' pools that the drop draws from, and the box and the TNT, in the table form that
// Program.cs reads.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class WheelPrize
{
    /// <summary>Each room scene's drop spot, built under its RoomContainer after the room template; the level's drop file (Metadata/WheelOfFortune/DropLocations) counts one a room.</summary>
    public static readonly Dictionary<string, string[]> k_rooms = new Dictionary<string, string[]>
    {
        { "Level_2_Room1", new[] { "WheelDropSpot LuckyDropLocation" } }, { "Level_2_Room2", new[] { "WheelDropSpot LuckyDropLocation" } },
        { "Level_2_Room3", new[] { "WheelDropSpot LuckyDropLocation" } }, { "Level_2_Room4", new[] { "WheelDropSpot LuckyDropLocation" } },
        { "Level_3_Room1", new[] { "WheelDropSpot LuckyDropLocation" } }, { "PI_Level1_Room1", new[] { "WheelDropSpot LuckyDropLocation" } },
        { "PI_Level2_Room1", new[] { "WheelDropSpot LuckyDropLocation" } },
    };

    /// <summary>The random box and the TNT that the drop takes from the room's pools (named after the drop type: "RANDOMPool", object "Dropped_RANDOM"; "TNTPool", "Dropped_TNT").</summary>
    public static readonly Dictionary<string, string[]> k_prefabs = new Dictionary<string, string[]>
    {
        { "LuckyDrops/RandomBox", new[] { "RandomBox PooledGameObject Rigidbody BoxCollider" } }, { "LuckyDrops/TNT", new[] { "TNT PooledGameObject Rigidbody BoxCollider" } },
    };

    /// <summary>The settings that the room and the prefab give these components in the inspector.</summary>
    public static void Inspect(Component in_component)
    {
        switch (in_component)
        {
            case RoomPoolsManager room:
                PoolsManagerComponent pools = room.m_poolsManagerComponent;
                pools.m_poolInitialisers = pools.m_poolInitialisers.Append(new PoolsManagerComponent.PoolInitialiser
                    { m_name = "RANDOMPool", m_size = 1, m_population = new[] { Resources.Load<GameObject>("LuckyDrops/RandomBox") } }).Append(new PoolsManagerComponent.PoolInitialiser
                    { m_name = "TNTPool", m_size = 1, m_population = new[] { Resources.Load<GameObject>("LuckyDrops/TNT") } }).ToArray();
                break;
            case LuckyDropLocation spot:
                // Aside from the bird's line and the rooms' mechanics.
                spot.transform.localPosition = new Vector3(-6, 0, 12);
                spot.m_luckyDropTypes = new[] { LuckyDropType.RANDOM, LuckyDropType.TNT };
                spot.m_probabilityWeighting = 1;
                break;
        }
    }

    private static bool s_reportedWheel;
    private static readonly HashSet<Transform> s_landed = new HashSet<Transform>();
    private static string s_blownRoom;
    private static int s_blownFrame = -1;
    private static Vector3 s_blownFrom;
    /// <summary>The frames over which the host reports the wind's push on a bird.</summary>
    private const int k_blownFrames = 5;

    /// <summary>Reports, once a frame, where the wheel on the level card has landed, each box or TNT of its prize that has landed at a room's drop spot, and its wind's first push on a room's bird.</summary>
    public static void Play()
    {
        WoFDataSystem wof = WoFDataSystem.GetInstance();
        if (wof == null) return;
        string scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        WoFController wheel = scene == "Map" ? Object.FindObjectOfType<WoFController>() : null;
        bool shown = wheel != null && wheel.GetComponent<LevelCardController>().IsVisible() && wheel.gameObject.FindChildByName("WoFGoButton").GetValue().activeInHierarchy && wof.GetCurrentOutcome().HasValue();
        if (shown && !s_reportedWheel)
        {
            Transform slots = wheel.gameObject.FindChildByName("OutcomeNodeMain").GetValue().transform;
            Debug.Log("[host] the wheel landed on " + wof.GetCurrentOutcome().GetValue() + ", turned " + wheel.gameObject.FindChildByName("Wheel_Position").GetValue().transform.localEulerAngles.z
                      + " degrees; its " + slots.childCount + " slots show " + string.Join(" ", Enumerable.Range(0, slots.childCount).Select(i => slots.GetChild(i).GetComponentInChildren<UISpriteSetter>())
                          .Select(icon => icon.GetComponent<UnityEngine.UI.Image>().enabled ? icon.m_spriteKey : "-")));
        }
        s_reportedWheel = shown;
        foreach (LuckyDropLocation spot in Object.FindObjectsOfType<LuckyDropLocation>())
        {
            Transform box = spot.transform.childCount > 0 ? spot.transform.GetChild(0) : null;
            if (box == null || !box.gameObject.activeSelf || box.localPosition != Vector3.zero || !s_landed.Add(box)) continue;
            Debug.Log("[host] the wheel's prize " + wof.GetCurrentOutcome().GetValueOrDefault(WoFOutcome.OutcomeType.NONE) + " in room " + RoomStreamingSystem.GetInstance().GetCurrentSegmentNumber()
                      + ": " + box.name + " landed at " + box.position);
        }
        WindSystem wind = wof.GetCurrentOutcome().GetValueOrDefault(WoFOutcome.OutcomeType.NONE) == WoFOutcome.OutcomeType.WIND ? Object.FindObjectOfType<WindSystem>() : null;
        Bounds blown = wind != null ? wind.GetComponentInChildren<WindTrigger>().GetComponent<Collider>().bounds : new Bounds();
        Rigidbody bird = Object.FindObjectsOfType<BirdController>().Where(b => wind != null && (b.GetCurrentState() == BirdController.State.RUNNING || b.GetCurrentState() == BirdController.State.FLYING) && blown.Contains(b.transform.position)).Select(b => b.GetComponent<Rigidbody>()).FirstOrDefault();
        string room = bird != null ? scene + "'s room " + RoomStreamingSystem.GetInstance().GetCurrentSegmentNumber() : null;
        if (bird == null || s_blownRoom == room)
        {
            s_blownFrame = -1;
            return;
        }
        // The bird's velocity on its first frame in the wind and k_blownFrames later, as the wind turns it.
        if (s_blownFrame < 0)
        {
            s_blownFrame = Time.frameCount;
            s_blownFrom = bird.velocity;
        }
        else if (Time.frameCount - s_blownFrame == k_blownFrames)
        {
            Debug.Log("[host] the wheel's WIND in " + room + " blows toward " + wind.transform.forward + " at " + wind.GetComponent<WindController>().m_fanComponent.MaxAcceleration
                      + ": the bird's velocity " + s_blownFrom + " -> " + bird.velocity + " over " + k_blownFrames + " frames");
            s_blownRoom = room;
        }
    }
}
