// The rooms' mechanics: Level_2's rooms, each holding some of the mechanics that act on the bird in play (fan,
// TNT, ice, portal, cannon, swing pole, ramp, bouncer, stickable block, patroller, roamer, spookable pig, collectable), the pools and
// inspector settings they need, and the host's report of what each did, in the table form that Program.cs reads.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Sets up Level_2's room mechanics and reports on them once the game runs. k_rooms gives each room
/// scene's objects as tree tables for the host to build. Inspect is run on every component of each
/// built object and sets its trigger, layer, placement and tuning. It also records each placed
/// top-level mechanic in s_watched, which Play reads. Play runs every frame: it logs a watched
/// mechanic's state only when the state changes, logs the bird's state and jumps, and taps the
/// screen to fire once a cannon or swing pole has held the bird for 15 frames.
/// </summary>
public static class RoomMechanics
{
    /// <summary>The Level scene's systems that the rooms' play adds: the aim reminder that shows the tutorial finger to a player who waits.</summary>
    public static readonly string[] k_systems = { "AimReminderSystem" };

    /// <summary>Each room scene's mechanics, built under its RoomContainer after the room template (see Program.k_sceneObjects).</summary>
    public static readonly Dictionary<string, string[]> k_rooms = new Dictionary<string, string[]>
    {
        { "Level_2_Room1", new[] { "Gem Rigidbody", " Sparkle SphereCollider LootCollectable",
                                   "Fan AimLineTransfromInvalidator Fan", " Trigger BoxCollider FanTrigger", " Blades Animator SimpleViewController",
                                   "Scaredy#Pig Rigidbody SphereCollider SpeedData Braking Spookable HealthStorage HealthController CollisionHealthAffector", " Scare SphereCollider SpookableTrigger",
                                   "TNT BoxCollider " + k_hit + " TNTExplodable ExplodeHealthResponder" } },
        { "Level_2_Room2", new[] { "PortalA BoxCollider PortalController", " TeleportNode", "PortalB BoxCollider PortalController", " TeleportNode", "Ramp BoxCollider RampTriggerController",
                                   "Bouncer BoxCollider Stickable Bouncer", "StickyBlock BoxCollider " + k_hit + " Stickable" } },
        { "Level_2_Room3", new[] { "Ice BoxCollider " + k_hit + " IceExplodable ExplodeHealthResponder",
                                   "Path CurvySpline", " P0 CurvySplineSegment", " P1 CurvySplineSegment", "Patroller#Pig Rigidbody SphereCollider PatrollerController " + k_hit,
                                   "Zone BoxCollider", "Roamer#Pig Rigidbody SphereCollider RoamerController " + k_hit,
                                   " LeftTrigger SphereCollider SidePodTrigger", " RightTrigger SphereCollider SidePodTrigger", " CentreTrigger SphereCollider CentrePodTrigger" } },
        { "Level_2_Room4", new[] { "Cannon AimLine AimLineRenderer Cannon", " Pivot", "  Barrel", "   Node", " Entry SphereCollider CannonActivationTrigger", "Pole SphereCollider HealthStorage HealthController Swingpole" } },
    };

    /// <summary>The parts of what a hit damages.</summary>
    private const string k_hit = "HealthStorage HealthController CollisionHealthAffector";

    /// <summary>The pools that the rooms' explosions take their effects from.</summary>
    private static readonly string[] k_pools = { "TNTExplosionDecalPool", "TNTExplosionParticleEffects", "IceExplosion2DPool", "IceExplosionDecalPool" };

    /// <summary>Where the mechanics stand in their room ("Parent/Name" for a child): position, box size or sphere radius (x), rotation about y.</summary>
    private static readonly Dictionary<string, Vector3[]> k_placing = new Dictionary<string, Vector3[]>
    {
        { "Gem", new[] { new Vector3(0, 0.5f, 1.5f) } }, { "Gem/Sparkle", new[] { Vector3.zero, new Vector3(0.4f, 0, 0) } },
        { "Fan", new[] { new Vector3(0, 0.5f, 1.5f) } }, { "Fan/Trigger", new[] { new Vector3(0, 0, 1.5f), new Vector3(2, 2, 2) } }, { "Fan/Blades", new[] { Vector3.zero } },
        { "Scaredy", new[] { new Vector3(3, 0.5f, 3), new Vector3(0.5f, 0, 0) } }, { "Scaredy/Scare", new[] { Vector3.zero, new Vector3(3.2f, 0, 0) } },
        { "TNT", new[] { new Vector3(0, 0.5f, 4), Vector3.one } },
        { "PortalA", new[] { new Vector3(0, 0.5f, 1.5f), new Vector3(2, 2, 0.5f), new Vector3(0, 180, 0) } },
        { "PortalB", new[] { new Vector3(0, 0.5f, 2.5f), new Vector3(2, 2, 0.5f), new Vector3(0, 180, 0) } }, { "PortalB/TeleportNode", new[] { new Vector3(0, 0, -1.5f) } },
        { "Ramp", new[] { new Vector3(0, 0, 4.5f), new Vector3(2, 1, 1), new Vector3(0, 180, 0) } },
        { "Bouncer", new[] { new Vector3(-1, 0.5f, -1.2f), new Vector3(4, 1, 0.3f) } }, { "StickyBlock", new[] { new Vector3(-2.5f, 0.5f, 0), new Vector3(2, 1, 0.3f), new Vector3(0, 90, 0) } },
        { "Ice", new[] { new Vector3(0, 0.5f, 2.5f), Vector3.one } },
        { "Path/P0", new[] { new Vector3(-1.5f, 0.5f, 4) } }, { "Path/P1", new[] { new Vector3(1.5f, 0.5f, 4) } }, { "Patroller", new[] { new Vector3(-1.5f, 0.5f, 4), new Vector3(0.5f, 0, 0) } },
        { "Zone", new[] { new Vector3(2, 0.5f, 3.5f), new Vector3(3, 1, 3) } }, { "Roamer", new[] { new Vector3(2, 0.5f, 3.5f), new Vector3(0.5f, 0, 0) } },
        { "Roamer/LeftTrigger", new[] { new Vector3(-0.5f, 0, 0.5f), new Vector3(0.2f, 0, 0) } }, { "Roamer/RightTrigger", new[] { new Vector3(0.5f, 0, 0.5f), new Vector3(0.2f, 0, 0) } },
        { "Roamer/CentreTrigger", new[] { new Vector3(0, 0, 0.7f), new Vector3(0.2f, 0, 0) } },
        { "Cannon", new[] { new Vector3(0, 0.5f, 1.2f) } }, { "Cannon/Entry", new[] { Vector3.zero, new Vector3(0.6f, 0, 0) } },
        { "Pole", new[] { new Vector3(0, 0.5f, 4.5f), new Vector3(0.3f, 0, 0) } },
        { "WindSystem/Trigger", new[] { Vector3.zero, new Vector3(44, 24, 44) } },
    };

    /// <summary>The mechanics that the host reports on, by name, and what it last reported.</summary>
    private static readonly Dictionary<string, GameObject> s_watched = new Dictionary<string, GameObject>();
    /// <summary>
    /// Keyed like s_watched. The first state seen for a mechanic is stored without a log line, so
    /// only later changes are reported.
    /// </summary>
    private static readonly Dictionary<string, string> s_reported = new Dictionary<string, string>();

    /// <summary>The settings that the rooms give these components in the inspector.</summary>
    public static void Inspect(Component in_component)
    {
        // Triggers that the aim line meets are on the collectable trigger layer; those that only the engine's messages reach, on the default one.
        if (in_component is FanTrigger || in_component is CannonActivationTrigger || in_component is PortalController || in_component is RampTriggerController || in_component is Collectable || in_component is WindTrigger)
        {
            in_component.GetComponent<Collider>().isTrigger = true;
            in_component.gameObject.layer = (int)LayerConstant.COLLECTABLE_TRIGGER;
        }
        else if (in_component is SpookableTrigger || in_component is SidePodTrigger || in_component is CentrePodTrigger)
        {
            in_component.GetComponent<Collider>().isTrigger = true;
        }
        if (in_component is WindSystem wind)
        {
            // The level's wind, moved into each room as it comes in and covering it (k_placing), which the wheel's WIND outcome
            // starts: it blows on birds as a fan does, at a medium strength and turn speed that the player's straight shot still carries through.
            wind.GetComponent<WindController>().m_fanComponent.m_interactionRestrictor = Tags("Bird");
            wind.m_mediumWindStrength = 2f;
            wind.m_mediumWindTurnSpeed = 20f;
        }
        Transform parent = in_component.transform.parent;
        bool top = parent == null || parent.GetComponent<RoomContainer>() != null;
        // A top-level object has no parent, or a parent holding a RoomContainer, and is looked up
        // by its own name; a child is looked up as "Parent/Name". For example, the fan's child
        // Trigger uses "Fan/Trigger": local position (0, 0, 1.5) and a box of 2×2×2. Every
        // component of the object comes through here, so the Transform case and the collider case
        // both read the same entry.
        if (!k_placing.TryGetValue(top ? in_component.name : parent.name + "/" + in_component.name, out Vector3[] place))
        {
            if (in_component is RoomPoolsManager room)
            {
                PoolsManagerComponent pools = room.m_poolsManagerComponent;
                // Appends only the pool names that are not already present. Inspecting the same
                // RoomPoolsManager twice therefore adds nothing new. Each added pool holds 4
                // copies of the Pools/PoolItem prefab.
                pools.m_poolInitialisers = pools.m_poolInitialisers.Concat(k_pools.Where(n => pools.m_poolInitialisers.All(p => p.m_name != n))
                    .Select(n => new PoolsManagerComponent.PoolInitialiser { m_name = n, m_size = 4, m_population = new[] { Resources.Load<GameObject>("Pools/PoolItem") } })).ToArray();
            }
            // Objects without a placing entry get no other settings from this method, apart from
            // the trigger and wind settings above.
            return;
        }
        switch (in_component)
        {
            // Objects here get a RectTransform, which is a Transform, so this case places every
            // object that has an entry.
            case Transform transform:
                transform.localPosition = place[0];
                // Only rotation about y is kept, and only when the entry has a third value.
                // PortalA's (0, 180, 0) turns it to face back along z; entries with one or two
                // values leave the object unrotated.
                transform.localRotation = Quaternion.Euler(0, place.Length > 2 ? place[2].y : 0, 0);
                // Only top-level mechanics are watched. Children such as Fan/Trigger are placed
                // but not reported separately.
                if (top) s_watched[transform.name] = transform.gameObject;
                break;
            case BoxCollider box:
                // Any object with a collider and an entry needs a second value in that entry for
                // the size or radius. For example, TNT's Vector3.one gives a 1×1×1 box.
                box.size = place[1];
                break;
            case SphereCollider sphere:
                // Only x is used: Scaredy/Scare's (3.2, 0, 0) gives a scare radius of 3.2 around
                // the pig, against the pig's own 0.5.
                sphere.radius = place[1].x;
                break;
            case Rigidbody body:
                // Among the tables' bodies (Gem, Scaredy, Patroller, Roamer), only Scaredy holds a
                // Spookable. It is the only one left to physics; the others stay kinematic and are
                // moved by their own controllers.
                body.isKinematic = !body.GetComponent<Spookable>();
                break;
            case HealthStorage health:
                health.gameObject.layer = (int)LayerConstant.WORLD_GEOMETRY_DESTRUCTIBLE;
                // An object holding an Explodable breaks at one hit. Others with health, such as
                // the pigs, the sticky block and the pole, take 3.
                health.m_maxHealth = health.GetComponent<Explodable>() ? 1 : 3;
                break;
            case LootCollectable loot:
                loot.m_lootType = LootType.INVENTORY;
                loot.m_inventoryType = InventoryItemType.GRIND_CURRENCY;
                // Logs who collected the gem and the level score at that moment.
                loot.OnCollected += in_by => Debug.Log("[host] Gem: collected by " + in_by.name + ", score " + LevelScoreSystem.GetInstance().Score);
                break;
            case Fan fan:
                fan.m_fanComponent.m_maxAcceleration = 15f;
                fan.m_fanComponent.m_minAcceleration = 10f;
                fan.m_fanComponent.m_interactionRestrictor = Tags("Bird");
                break;
            case SimpleViewController view:
                view.m_sfxId = string.Empty;
                break;
            case Spookable spookable:
                spookable.m_interactionRestricter = Tags("Bird");
                // A flat curve at 0.5 at both ends, so the braking factor does not change over the
                // curve.
                spookable.GetComponent<Braking>().m_curve = new AnimationCurve(new Keyframe(0, 0.5f), new Keyframe(1, 0.5f));
                break;
            case Explodable explodable:
                // Explosions act on untagged objects and on pigs.
                explodable.m_interaction = Tags("Untagged", "Pig");
                explodable.OnExploded += () => Debug.Log("[host] " + explodable.name + ": explodes");
                break;
            case PortalController portal when portal.name == "PortalB":
                // PortalA appears before PortalB in Level_2_Room2's table, so it already exists
                // under the same parent when PortalB is inspected. Only PortalA is given a
                // destination here.
                parent.Find("PortalA").GetComponent<PortalController>().m_destinationPortal = portal;
                break;
            case PatrollerController patroller:
                // Path and its points come before Patroller in the table, so the spline is in
                // place to be found. PingPong sends the patroller back and forth between P0 (-1.5,
                // 0.5, 4) and P1 (1.5, 0.5, 4).
                patroller.m_spline = parent.Find("Path").GetComponent<CurvySpline>();
                patroller.m_clamping = CurvyClamping.PingPong;
                break;
            case RoamerController roamer:
                roamer.m_inclusiveRoamingZones.Add(parent.Find("Zone").GetComponent<Collider>());
                // The zone is made a trigger so that it bounds the roamer without acting as a
                // solid wall.
                roamer.m_inclusiveRoamingZones[0].isTrigger = true;
                break;
            case CannonActivationTrigger entry:
                // The entry trigger is a child of the cannon. Pivot, Barrel and Node come before
                // Entry in the table, so the paths below already resolve.
                Cannon cannon = entry.m_cannon = parent.GetComponent<Cannon>();
                cannon.m_pivot = cannon.transform.Find("Pivot").gameObject;
                cannon.m_barrel = cannon.transform.Find("Pivot/Barrel").gameObject;
                cannon.m_cannonballAttachmentNode = cannon.transform.Find("Pivot/Barrel/Node").gameObject;
                // Min and max swing both set to 0 keep the barrel fixed. With a pitch of 80
                // degrees, it fires steeply upward at 10.
                cannon.m_swingDegreesMin = cannon.m_swingDegreesMax = 0;
                cannon.m_launchSpeed = 10f;
                cannon.m_pitchAngle = 80f;
                break;
            case Bouncer bouncer:
                bouncer.gameObject.layer = (int)LayerConstant.WORLD_GEOMETRY;
                bouncer.m_percentageSpeedIncrease = 150;
                break;
            case Swingpole pole:
                // All four percentages at 100, so exit speed and spin do not vary between swings.
                pole.m_minExitSpeedPercent = pole.m_maxExitSpeedPercent = pole.m_minSpinSpeedPercent = pole.m_maxSpinSpeedPercent = 100f;
                break;
        }
    }

    /// <summary>
    /// Creates a new restricter on each call, so no two components share one.
    /// </summary>
    private static InteractionRestricter Tags(params string[] in_tags)
    {
        InteractionRestricter restricter = ScriptableObject.CreateInstance<InteractionRestricter>();
        restricter.m_interactingTags = in_tags;
        return restricter;
    }

    /// <summary>
    /// The bird's state and position as logged on the previous frame.
    /// </summary>
    private static string s_bird;
    private static Vector3 s_birdAt;
    /// <summary>
    /// The frame on which the fire tap begins, or -1 when no tap is scheduled.
    /// </summary>
    private static int s_tapFrame = -1;

    /// <summary>
    /// The player's part and the host's report, once a frame: taps to fire when a cannon or swing pole holds the bird,
    /// and reports each mechanic's state as it changes and the bird's as a mechanic takes it over, moves it or lets it go.
    /// </summary>
    public static void Play()
    {
        foreach (KeyValuePair<string, GameObject> watched in s_watched.ToArray())
        {
            // A destroyed mechanic compares equal to null and is reported as "gone".
            string state = watched.Value == null ? "gone" : Report(watched.Value);
            if (s_reported.TryGetValue(watched.Key, out string was) && was == state) continue;
            s_reported[watched.Key] = state;
            if (was != null) Debug.Log("[host] " + watched.Key + ": " + state);
        }
        // The bird is only looked up once some mechanic has been watched and a launcher exists. It
        // is the current launchable's BirdController, or null when there is none.
        BirdController bird = s_watched.Count > 0 && LauncherSystem.GetInstance() != null ? LauncherSystem.GetInstance().GetCurrentLaunchable().Then(b => b.GetComponent<BirdController>().ToMaybe()).GetValueOrDefault(null) : null;
        if (bird == null) return;
        Vector3 at = bird.transform.position;
        string birdState = bird.GetCurrentState().ToString();
        // s_birdAt is updated every frame, so this compares frame against frame. A move of more
        // than 1 unit in a single frame, such as a portal jump or a launch, gets its own line even
        // when the state stays the same.
        if (birdState != s_bird || (at - s_birdAt).magnitude > 1f)
        {
            Debug.Log("[host] bird " + birdState + " at " + at + ", velocity " + bird.GetComponent<Rigidbody>().velocity + ((at - s_birdAt).magnitude > 1f ? ", moved from " + s_birdAt : ""));
        }
        s_bird = birdState;
        s_birdAt = at;
        bool held = SceneStateSystem.GetInstance().GetCurrentActiveState() is InLaunchableState;
        // The tap is scheduled 15 frames after the bird is first held. For example, held at frame
        // 100 means the touch begins at frame 115.
        if (held && s_tapFrame < 0) s_tapFrame = Time.frameCount + 15;
        if (s_tapFrame < 0 || Time.frameCount < s_tapFrame) return;
        // At the scheduled frame a Began touch is sent at a fixed screen point, then an Ended
        // touch on each later frame while the bird is still held. Once it is released, the touches
        // are cleared.
        Input.SetTouches(held ? new[] { new Touch { fingerId = 0, phase = Time.frameCount == s_tapFrame ? TouchPhase.Began : TouchPhase.Ended, position = new Vector2(960, 540) } } : new Touch[0]);
        // Resetting only after release means a bird held again later gets a new tap 15 frames on.
        if (!held) s_tapFrame = -1;
    }

    private static string Report(GameObject in_mechanic)
    {
        HealthStorage health = in_mechanic.GetComponent<HealthStorage>();
        Rigidbody body = in_mechanic.GetComponent<Rigidbody>();
        BoxCollider wind = in_mechanic.GetComponent<Fan>() ? in_mechanic.GetComponentInChildren<FanTrigger>().GetComponent<BoxCollider>() : null;
        Bounds bouncer = in_mechanic.GetComponent<Bouncer>() ? in_mechanic.GetComponent<Collider>().bounds : new Bounds();
        // hasChanged is read and then cleared, so "moving" means the object moved since the
        // previous report, about one frame earlier.
        bool moved = in_mechanic.transform.hasChanged;
        in_mechanic.transform.hasChanged = false;
        // Finds a bird inside the fan trigger's world bounds. For mechanics without a fan, wind is
        // null and no bird is found.
        BirdController bird = Object.FindObjectsOfType<BirdController>().FirstOrDefault(b => wind != null && wind.bounds.Contains(b.transform.position));
        // A bird beside the bouncer and moving away from it has just been bounced.
        BirdController bounced = Object.FindObjectsOfType<BirdController>().FirstOrDefault(b => bouncer.size != Vector3.zero && (b.transform.position - bouncer.ClosestPoint(b.transform.position)).magnitude < 1f
                                                                                             && Vector3.Dot(b.transform.position - bouncer.ClosestPoint(b.transform.position), b.GetComponent<Rigidbody>().velocity) > 0f);
        // Each part appears only when its component or condition is present. For example, a
        // patroller gives its health and "moving" or "still", while TNT gives its health alone.
        return (health != null ? "health " + health.GetHealth() : "") + (body != null && !body.isKinematic ? ", velocity " + body.velocity : "")
             + (in_mechanic.GetComponent<RoamerController>() || in_mechanic.GetComponent<PatrollerController>() ? ", " + (moved ? "moving" : "still") : "")
             + (in_mechanic.GetComponentInChildren<BirdController>() ? "holds the bird" : "") + (bird != null ? "blows on the bird, speed " + Mathf.Round(bird.GetComponent<Rigidbody>().velocity.magnitude) : "")
             + (bounced != null ? "bounces the " + (bounced.IsRaging() ? "raging " : "") + "bird, speed " + Mathf.Round(bounced.GetComponent<Rigidbody>().velocity.magnitude) : "");
    }
}
