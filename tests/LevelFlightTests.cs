using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A level room with the player's side of it as the level scene holds it (camera, input, aiming, launcher) and
/// the prefabs that the code loads by path, built from small tables through Resources.PrefabProvider.
/// </summary>
public abstract class LevelSceneTest : LevelTest, IDisposable
{
    /// <summary>The prefabs by path: one object a line, "Name#Tag Component...", one space of indent a level.</summary>
    protected static readonly Dictionary<string, string[]> k_prefabs = new Dictionary<string, string[]>
    {
        { "Birds/Red", new[] { "Red#Bird Rigidbody SphereCollider ExhaustedEvent CollisionDamagePayload Animator AnimationSpeedController AimLineVisualStyle BirdController", " Bird_mesh MeshRenderer" } },
        { "Birds/Chuck", new[] { "Chuck#Bird Rigidbody SphereCollider ExhaustedEvent CollisionDamagePayload Animator AnimationSpeedController AimLineVisualStyle BirdController", " Bird_mesh MeshRenderer" } },
        { "Audio/AudioSource", new[] { "AudioSource AudioSource AudioSourceData PooledGameObject" } },
        { "PowerUps/BirdOverlays/IceBlastOverlay", new[] { "IceBlastOverlay" } },
        { "PowerUps/BirdOverlays/BouncyOverlay", new[] { "BouncyOverlay" } },
        { "Pools/EmptyPool", new[] { "EmptyPool PoolsManagerPool" } },
        { "Pools/PoolItem", new[] { "PoolItem PooledGameObject", " Pip MeshRenderer" } },
        { "ParticleEffects/AimlinePowerup/CFXM3_MagicAura_C", new[] { "CFXM3_MagicAura_C ParticleSystem" } },
        { "Aimline/AimLineArrow", new[] { "AimLineArrow", " StickyLookAtPos" } },
    };

    private GameObject m_prefabHolder;
    private readonly Dictionary<string, GameObject> m_prefabCache = new Dictionary<string, GameObject>();
    protected readonly List<string> m_missingPrefabs = new List<string>();
    /// <summary>The room's magazine, once BuildLauncherScene has built it.</summary>
    protected LauncherMagazine m_magazine;

    protected LevelSceneTest()
    {
        Resources.PrefabProvider = Prefab;
    }

    public new void Dispose()
    {
        Resources.PrefabProvider = null;
        Input.SetTouches();
        DG.Tweening.DOTween.KillAll();
        base.Dispose();
    }

    protected GameObject Prefab(string in_path)
    {
        if (!k_prefabs.TryGetValue(in_path, out string[] tree))
        {
            m_missingPrefabs.Add(in_path);
            return null;
        }
        if (m_prefabHolder == null)
        {
            m_prefabHolder = new GameObject("Prefabs");
            m_prefabHolder.SetActive(false);
        }
        if (!m_prefabCache.TryGetValue(in_path, out GameObject prefab)) m_prefabCache[in_path] = prefab = Build(tree, m_prefabHolder.transform);
        return prefab;
    }

    /// <summary>
    /// Creates a table's objects (see k_prefabs) with their inspector settings (Inspect), then wakes them as a scene
    /// load does, each tree parent first with its children in place; returns the first object.
    /// </summary>
    protected GameObject Build(string[] in_lines, Transform in_parent = null)
    {
        return SceneTree.Build(in_lines, in_parent, Inspect);
    }

    /// <summary>The settings that the scene or prefab gives these components in the inspector.</summary>
    protected virtual void Inspect(Component in_component)
    {
        LevelScene.InspectLauncher(in_component);
        switch (in_component)
        {
            case LevelPoolsManager level:
                level.m_poolsManagerComponent.m_poolInitialisers = Pools("AimingDragIndicatorDashesPool", "AimLineIndicatorPool", "AimLineGuideIndicatorPool", "AimLineImpactPool");
                break;
            case RoomPoolsManager room:
                room.m_poolsManagerComponent.m_poolInitialisers = Pools("Feathers");
                break;
        }
    }

    protected PoolsManagerComponent.PoolInitialiser[] Pools(params string[] in_names)
    {
        return in_names.Select(n => new PoolsManagerComponent.PoolInitialiser { m_name = n, m_size = 4, m_population = new[] { Prefab("Pools/PoolItem") } }).ToArray();
    }

    /// <summary>The room's launcher and magazine and the scene's systems (in_scene), the camera above the room, the launcher set up for the room.</summary>
    protected void BuildLauncherScene(string[] in_scene)
    {
        Build(new[] { "Launcher LauncherConfig" }, m_room.transform);
        Build(new[] { "RoomPools RoomPoolsManager", "LauncherMagazine LauncherMagazine" }, m_roomSystems.transform);
        m_magazine = m_roomSystems.GetComponentInChildren<LauncherMagazine>();
        Build(in_scene);
        AppSingleton<MilenorInitSystem>.GetInstance().Init(() => { });
        Camera.main.transform.position = new Vector3(0, 20, 0);
        Camera.main.transform.rotation = Quaternion.Euler(90, 0, 0);
        EngineLoop.Tick(0.02f);
        LauncherSystem.GetInstance().SetupRoomLauncher();
    }

    /// <summary>Loads in_bird into the launcher and drags from the screen centre by in_drag pixels down (and in_side across), then lets go.</summary>
    protected void Shoot(GameObject in_bird, System.Action in_beforeDrag = null, float in_drag = 200, float in_side = 0)
    {
        LauncherSystem.GetInstance().LoadLaunchable(in_bird);
        LauncherSystem.GetInstance().BeginAiming();
        SceneStateSystem.GetInstance().SetActiveState(LauncherAimingState.GetInstance());
        EngineLoop.Tick(0.02f);
        in_beforeDrag?.Invoke();
        Input.SetTouches(Touch(TouchPhase.Began, 960, 540));
        EngineLoop.Tick(0.02f);
        Input.SetTouches(Touch(TouchPhase.Moved, 960 + in_side, 540 - in_drag));
        EngineLoop.RunFrames(5, 0.02f);
        Input.SetTouches(Touch(TouchPhase.Ended, 960 + in_side, 540 - in_drag));
        EngineLoop.Tick(0.02f);
        Input.SetTouches();
    }

    protected static Touch Touch(TouchPhase in_phase, float in_x, float in_y)
    {
        return new Touch { fingerId = 0, phase = in_phase, position = new Vector2(in_x, in_y) };
    }
}

/// <summary>The player's shot: drag and release on the screen, the bird's flight along the aim line, the hit block.</summary>
public class LevelFlightTests : LevelSceneTest
{
    private static readonly string[] k_scene =
    {
        "MainCamera#MainCamera Camera", "TimeScaleSystem TimeScaleSystem",
        "GameEventSystem GameEventSystem", "MilenorInitSystem MilenorInitSystem LocalUserSystem ServerTime", "ObjectiveSystem ObjectiveSystem", "AudioSystem AudioSystem", "LevelsListSystem LevelsListSystem",
        "DialogueSystem DialogueSystem", "InputSystem InputSystem", "LevelPoolsManager LevelPoolsManager", "AimingDragIndicator AimingDragIndicator",
        "AimingSystem AimLine AimLineRenderer AimingSystem", " Guide AimLine AimLineRenderer AimLineVisualStyle",
        "SceneStateSystem SceneStateSystem", "LauncherAimingState LauncherAimingState", "LauncherSystem LauncherSystem",
    };

    public LevelFlightTests()
    {
        BuildLauncherScene(k_scene);
    }

    [Fact]
    public void TheDraggedAndReleasedBirdFliesAlongTheAimLineHitsABlockScoresAndSpendsItsTurn()
    {
        GameObject block = InRoom("WoodBlock", typeof(BoxCollider), typeof(HealthStorage), typeof(HealthController), typeof(CollisionHealthAffector),
                                  typeof(DestroyHealthResponder), typeof(ScoreGiver));
        block.transform.position = new Vector3(0, 0.5f, 6);
        block.layer = (int)LayerConstant.WORLD_GEOMETRY_DESTRUCTIBLE;
        block.GetComponent<BoxCollider>().size = new Vector3(2, 3, 2);
        block.GetComponent<HealthStorage>().m_maxHealth = 3;
        block.GetComponent<ScoreGiver>().m_ScoreDataJson = "WoodBlockScores";
        block.GetComponent<ScoreGiver>().m_interactionRestricter = Tags("Bird");

        GameObject bird = m_magazine.PopNextBird().GetValue().m_object;
        Shoot(bird);
        BirdController controller = bird.GetComponent<BirdController>();
        Assert.True(controller.HasBeenLaunched());
        int turns = bird.GetComponent<TurnsController>().GetTurnsLeft();
        EngineLoop.RunFrames(100, 0.02f);

        // The launch spent a turn; the bird ran along the line into the block, which took the bird's damage and scored.
        Assert.Empty(m_missingPrefabs);
        Assert.Equal(bird.GetComponent<SpeedData>().m_turnsInitial - 1, turns);
        Assert.Equal(1, block.GetComponent<HealthStorage>().GetHealth());
        Assert.Equal(100, LevelScoreSystem.GetInstance().Score);
        Assert.True(bird.transform.position.z < 6f);
    }
}
