/*
 * Builds Map level markers from the k_marker table and sets them up the way the marker system does
 * after taking one from its pool. The tests check the number text, the level index, the star
 * animator states, the billboards and the button meshes for each state and rank. A rank-increase
 * test checks that only the new stars animate and that the callback runs. LevelCardTests uses the
 * Map scene from MapSceneTest with level 1 already won, and opens and closes that level's card.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A Map level marker showing its level's state and rank, built as the LevelMarker prefab holds it and set up
/// as LevelMarkersSystem does once it has taken it from its pool.
/// </summary>
public class LevelMarkerTests : MetaTest, System.IDisposable
{
    /// <summary>
    /// Each line is one object, "Name Component...", with one leading space for each level of depth
    /// below the root marker.
    /// </summary>
    private static readonly string[] k_marker =
    {
        "Level_5 LevelMarkerData LevelMarkerController", " FBBillboard", " Icon02Position", " BirdPosition", " BouncyArrow",
        " LevelMarker Animator", " LevelButtonTop MeshFilter", " LevelButtonBase MeshFilter", " LevelNumber TextMeshPro",
        " Star01 Animator", " Star02 Animator", " Star03 Animator", " StarGrey01 Animator", " StarGrey02 Animator", " StarGrey03 Animator",
        " Star001Billboard", "  StarsParticleSystem", "  StarsAwardParticles", " Star002Billboard", "  StarsParticleSystem",
        "  StarsAwardParticles", " Star003Billboard", "  StarsParticleSystem", "  StarsAwardParticles",
        " StarShine01 MeshRenderer ScrollUVs", " StarShine02 MeshRenderer ScrollUVs", " StarShine03 MeshRenderer ScrollUVs",
    };

    /// <summary>
    /// Named meshes that the tests compare by reference, to tell which one a button received.
    /// </summary>
    private readonly Mesh m_locked = new Mesh { name = "Locked" };
    private readonly Mesh m_unlocked = new Mesh { name = "Unlocked" };

    public LevelMarkerTests()
    {
        // These systems exist before any marker is built or set up.
        Create("AudioSystem", typeof(AudioSystem));
        Create("AnalyticsEventSystem", typeof(AnalyticsEventSystem));
        Create("LevelsListSystem", typeof(LevelsListSystem));
        Create("LevelProgressSystem", typeof(LevelProgressSystem));
        Create("MapDataSystem", typeof(MapDataSystem));
        // The camera is tagged so that Camera.main finds it.
        Create("MainCamera", typeof(Camera)).tag = "MainCamera";
    }

    void System.IDisposable.Dispose()
    {
        DG.Tweening.DOTween.KillAll();
        // Tweens are killed before the base Dispose, so none outlives the test.
        Dispose();
    }

    private LevelMarkerController Marker(LevelMarkerData.State in_state, int in_rank)
    {
        // A null parent makes each marker a root object.
        LevelMarkerController marker = SceneTree.Build(k_marker, null).GetComponent<LevelMarkerController>();
        // Top and base share one mesh per state, so either filter shows which state was applied.
        marker.m_lockedMeshTop = marker.m_lockedMeshBase = m_locked;
        marker.m_unlockedMeshTop = marker.m_unlockedMeshBase = m_unlocked;
        marker.GetComponent<LevelMarkerData>().CurrentState = in_state;
        // Init gets the rank and the level number 5; the marker shows "5" and reports index 4.
        marker.Init(in_rank, 5);
        return marker;
    }

    private static string State(LevelMarkerController in_marker, string in_node)
    {
        AnimatorStateInfo state = in_marker.transform.Find(in_node).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        // Returns the first of the three names that matches layer 0, or null if none does.
        return new[] { "IdleOn", "IdleOff", "ScaleUp" }.FirstOrDefault(n => state.IsName(n));
    }

    private static bool[] Billboards(LevelMarkerController in_marker)
    {
        // Only activeSelf is read, so a billboard counts as on even though its parent state is not
        // checked.
        return new[] { "Star001Billboard", "Star002Billboard", "Star003Billboard" }.Select(n => in_marker.transform.Find(n).gameObject.activeSelf).ToArray();
    }

    [Fact]
    public void AnUnlockedMarkerShowsItsNumberAndRankAndALockedOneHidesItsStars()
    {
        LevelMarkerController unlocked = Marker(LevelMarkerData.State.UNLOCKED, 2);
        EngineLoop.RunFrames(3, 0.1f);

        Assert.Equal("5", unlocked.transform.Find("LevelNumber").GetComponent<TMPro.TMP_Text>().text);
        Assert.Equal(4, unlocked.GetLevelIndex());
        // Rank 2 turns on the first two gold stars; the grey stars show the reverse, with only the
        // third on.
        Assert.Equal(new[] { "IdleOn", "IdleOn", "IdleOff" }, new[] { State(unlocked, "Star01"), State(unlocked, "Star02"), State(unlocked, "Star03") });
        Assert.Equal(new[] { "IdleOff", "IdleOff", "IdleOn" }, new[] { State(unlocked, "StarGrey01"), State(unlocked, "StarGrey02"), State(unlocked, "StarGrey03") });
        Assert.Equal(new[] { true, true, true }, Billboards(unlocked));
        Assert.Same(m_unlocked, unlocked.transform.Find("LevelButtonTop").GetComponent<MeshFilter>().sharedMesh);

        LevelMarkerController locked = Marker(LevelMarkerData.State.LOCKED, 0);
        // Locked and missing markers both hide all three billboards.
        Assert.Equal(new[] { false, false, false }, Billboards(locked));
        Assert.Same(m_locked, locked.transform.Find("LevelButtonBase").GetComponent<MeshFilter>().sharedMesh);

        LevelMarkerController missing = Marker(LevelMarkerData.State.MISSING, 0);
        Assert.Equal(new[] { false, false, false }, Billboards(missing));
        Assert.Equal(LevelMarkerData.State.MISSING, missing.GetComponent<LevelMarkerData>().CurrentState);
    }

    [Fact]
    public void ARankIncreaseAwardsOnlyTheNewStarsThenCallsBack()
    {
        LevelMarkerController marker = Marker(LevelMarkerData.State.UNLOCKED, 1);
        bool done = false;
        // Going from rank 1 to rank 3 should animate only stars two and three.
        marker.ShowRankIncrease(3, () => done = true);
        EngineLoop.RunFrames(10, 0.1f);

        Assert.Equal(new[] { "IdleOn", "ScaleUp", "ScaleUp" }, new[] { State(marker, "Star01"), State(marker, "Star02"), State(marker, "Star03") });
        // Award particles start only under the new stars' billboards, so the first star's stay
        // off.
        Assert.False(marker.transform.Find("Star001Billboard/StarsAwardParticles").gameObject.activeSelf);
        Assert.True(marker.transform.Find("Star003Billboard/StarsAwardParticles").gameObject.activeSelf);
        // RunUntil returns true only if the callback fired within the limit of 100.
        Assert.True(EngineLoop.RunUntil(() => done, 100));

        bool none = false;
        // Rank 2 is below the current rank 3, so nothing is awarded and the callback fires within
        // one tick.
        Marker(LevelMarkerData.State.UNLOCKED, 3).ShowRankIncrease(2, () => none = true);
        EngineLoop.Tick(0.1f);
        Assert.True(none);
    }
}

/// <summary>A level card on the Map as the start builds it: tapping a won level's marker shows the card with the stars of its rank.</summary>
public class LevelCardTests : MapSceneTest
{
    /// <summary>
    /// The base builds the Map scene with level 1 recorded as won.
    /// </summary>
    public LevelCardTests() : base(WonLevel1)
    {
    }

    [Fact]
    public void AWonLevelsCardShowsTheStarsOfItsRankAndCanBeClosed()
    {
        TapMarker("Level_1");
        LevelCardController card = Object.FindObjectOfType<LevelCardController>();
        UnityEngine.UI.Button close = card.gameObject.FindChildByName("CloseButton").GetValue().GetComponent<UnityEngine.UI.Button>();
        // The card counts as ready only once it is visible and its close button can be pressed.
        Assert.True(EngineLoop.RunUntil(() => card.IsVisible() && close.interactable, 100));
        // Extra frames let the star display settle before the renderers are read.
        EngineLoop.RunFrames(30);
        // Only the first star's renderer is enabled, matching the rank of the won level 1.
        Assert.Equal(new[] { true, false, false }, card.GetComponentsInChildren<LevelCardStarController>().Select(s => s.GetComponent<MeshRenderer>().enabled).ToArray());

        close.onClick.Invoke();
        // The close button's click must hide the card within the limit of 100.
        Assert.True(EngineLoop.RunUntil(() => !card.IsVisible(), 100));
    }
}
