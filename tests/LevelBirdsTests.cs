/*
 * Swaps the prefab provider for HostPrefab, so birds and their parts come from the host's tables
 * with the host's inspector settings. The test skips Red and repeated types. It runs each other
 * bird type through the full rage flow against a block in front and a block beside. For each type
 * it records a summary string: whether time was held and the bird's layer during rage, then the
 * health each block had left. The final asserts compare those strings, the number of types seen,
 * and that no prefab path was missing.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The birds that Level_2's rooms name beside Red (LevelBirdsMetadata), loaded by the room's magazine from the host's
/// prefab tables with the host's inspector settings: each is aimed, its full rage tapped and shot through the input.
/// </summary>
public class LevelBirdsTests : PowerUpHudTest
{
    /// <summary>
    /// The tables are searched in this order. A path that is found is built once and then skipped,
    /// so the first table that has it wins.
    /// </summary>
    private static readonly Dictionary<string, string[]>[] k_hostPrefabs = { LevelBirds.k_prefabs, LevelPowers.k_prefabs, LevelScene.k_prefabs };
    /// <summary>
    /// Each host-built prefab is cached by path, so repeated loads return the same object.
    /// </summary>
    private readonly Dictionary<string, GameObject> m_hostBuilt = new Dictionary<string, GameObject>();
    /// <summary>
    /// The holder is inactive, so prefabs built under it stay inactive in the hierarchy.
    /// </summary>
    private readonly GameObject m_holder;

    static LevelBirdsTests()
    {
        // The static constructor runs once. TryAdd leaves the shared base table as it is if the
        // key is already there.
        k_prefabs.TryAdd("Pools/ImpactMarker", LevelScene.k_prefabs["Pools/ImpactMarker"]);
    }

    public LevelBirdsTests()
    {
        m_holder = new GameObject("HostPrefabs");
        m_holder.SetActive(false);
        // The cutscene manager and the three rage states must exist for the state asserts below.
        Build(new[] { "CutsceneManager CutsceneManager", "RageAvailableState RageAvailableState", "RageActivatingState RageActivatingState", "RageActiveState RageActiveState" });
        // This runs after the base constructor, so it replaces the provider set there.
        Resources.PrefabProvider = HostPrefab;
    }

    /// <summary>The aim line's impact markers as the Level scene pools them, for the rage aim that meets a block.</summary>
    protected override void Inspect(Component in_component)
    {
        base.Inspect(in_component);
        // The level pools manager gets the Level scene's settings after the base has set its
        // pools.
        if (in_component is LevelPoolsManager) LevelScene.Inspect(in_component);
    }

    /// <summary>A prefab as the host builds it (Program.BuildPrefab), from its tables with its settings; the test's own otherwise.</summary>
    private GameObject HostPrefab(string in_path)
    {
        foreach (Dictionary<string, string[]> table in k_hostPrefabs)
        {
            if (!m_hostBuilt.ContainsKey(in_path) && table.TryGetValue(in_path, out string[] tree))
            {
                // All four Inspect sets are applied to each component; each one acts on the
                // components it knows.
                m_hostBuilt[in_path] = SceneTree.Build(tree, m_holder.transform, c => { LevelScene.Inspect(c); LevelPowers.Inspect(c); LevelBirds.Inspect(c); AudioAndDebug.Inspect(c); });
            }
        }
        // A path in none of the host tables falls back to the base Prefab, which records it as
        // missing.
        return m_hostBuilt.TryGetValue(in_path, out GameObject prefab) ? prefab : Prefab(in_path);
    }

    [Fact]
    public void EachBirdThatLevel2sRoomsNameBesideRedRagesInPlay()
    {
        List<BirdTypes.Birds>[] rooms = LevelConfigUtil.Load("Level_2").GetBirds();
        Dictionary<BirdTypes.Birds, string> seen = new Dictionary<BirdTypes.Birds, string>();
        foreach (List<BirdTypes.Birds> room in rooms)
        {
            // The magazine holds only this room, so PopNextBird hands out the room's birds in list
            // order.
            m_magazine.Reload(new[] { room });
            foreach (BirdTypes.Birds type in room)
            {
                GameObject bird = m_magazine.PopNextBird().GetValue().m_object;
                // Popped birds that are not tested are still destroyed, so they do not stay in the
                // scene.
                if (type == BirdTypes.Birds.RED || seen.ContainsKey(type))
                {
                    Object.Destroy(bird);
                    continue;
                }
                GameObject block = Block("Wood BoxCollider HealthStorage HealthController CollisionHealthAffector", new Vector3(0, 0.5f, 3), 5);
                block.GetComponent<BoxCollider>().size = new Vector3(2, 3, 2);
                GameObject beside = Block("Beside BoxCollider HealthStorage HealthController CollisionHealthAffector", new Vector3(1.2f, 0.5f, 1.5f));
                LauncherSystem.GetInstance().LoadLaunchable(bird);
                // After aiming starts, one tick must move the scene into RageAvailableState.
                SceneStateSystem.GetInstance().SetActiveState(LauncherAimingState.GetInstance());
                LauncherSystem.GetInstance().BeginAiming();
                EngineLoop.Tick(0.02f);
                Assert.Same(RageAvailableState.GetInstance(), SceneStateSystem.GetInstance().GetCurrentActiveState());

                // The first touch call moves the state to RageActiveState, and the second shoots
                // with the rage active.
                BirdRageTests.Touches(0);
                Assert.Same(RageActiveState.GetInstance(), SceneStateSystem.GetInstance().GetCurrentActiveState());
                BirdRageTests.Touches(200);
                Assert.True(bird.GetComponent<BirdController>().IsRaging());
                // Taken while the bird is still raging; by the end of the frames below the rage is
                // over.
                string during = "time held " + SceneSingleton<TimeScaleSystem>.GetInstance().IsDeferredTimeEnabled() + ", layer " + (LayerConstant)bird.layer;
                // 150 frames of 0.02 s give three seconds for the rage to end and the damage to
                // land.
                EngineLoop.RunFrames(150, 0.02f);
                Assert.False(bird.GetComponent<BirdController>().IsRaging());
                seen[type] = during + "; block " + block.GetComponent<HealthStorage>().GetHealth() + ", beside " + beside.GetComponent<HealthStorage>().GetHealth();
                Object.Destroy(block);
                Object.Destroy(beside);
                Object.Destroy(bird);
                // One tick lets the destroyed objects go before the next bird is tested.
                EngineLoop.Tick(0.02f);
            }
        }
        // A plain shot would leave "time held False, layer CHARACTER; block 3, beside 3".
        Assert.Equal("time held False, layer CHARACTER; block 2, beside 2", seen[BirdTypes.Birds.BOMB]);
        Assert.Equal("time held True, layer CHARACTER; block 3, beside 3", seen[BirdTypes.Birds.CHUCK]);
        Assert.Equal("time held False, layer TERENCE_RAGE; block 0, beside 3", seen[BirdTypes.Birds.TERENCE]);
        // Exactly three types besides Red were tested in Level_2's rooms.
        Assert.Equal(3, seen.Count);
        Assert.Empty(m_missingPrefabs);
    }
}
