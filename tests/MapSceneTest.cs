using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The Map as the start builds it (example/MapScene.cs, MapScreens.cs), over the app-wide systems of the boot scene
/// (BootScene.k_appObjects), initialised, signed in and pulled as the boot does, with the economy data the Map reads, for
/// a player who has played the first level's tutorial (in_saved may add to what the storage gave back): the Map loads,
/// its markers built and its camera at rest.
/// </summary>
public abstract class MapSceneTest : EngineTest, IDisposable
{
    protected MapSceneTest(Action in_saved = null)
    {
        Program.UseHostScenes();
        foreach (string line in BootScene.k_appObjects)
        {
            GameObject go = new GameObject(line.Split(' ')[0]);
            go.SetActive(false);
            foreach (string type in line.Split(' '))
            {
                go.AddComponent(typeof(AppSingleton<>).Assembly.GetType(type));
            }
            go.SetActive(true);
        }
        foreach (Action load in new Action[] { InventoryEconomyMetadata.Load, LevelEconomyMetadata.Load, WoFEconomyMetadata.Load, IAPEconomyMetadata.Load, GeneralEconomyMetadata.Load,
                                               GiftingEconomyMetadata.Load, TimedRewardsEconomyMetadata.Load, BuildingsEconomyMetadata.Load, SocialXPEconomyMetadata.Load, UnlockEconomyMetadata.Load, BirdXPEconomyMetadata.Load })
        {
            load();
        }
        AppSingleton<MilenorInitSystem>.GetInstance().Init(() => { });
        AppSingleton<LocalUserSystem>.GetInstance().LoginAuto(() => { }, null, null);
        Assert.True(EngineLoop.RunUntil(() => AppSingleton<LocalUserSystem>.GetInstance().GetAccountId().HasValue(), 100));
        AppSingleton<MilenorInitSystem>.GetInstance().InitPostSession(() => { });
        AppSingleton<LocalisationSystem>.GetInstance().LoadLocalisedText();
        AppSingleton<DigimarcStateSystem>.GetInstance().InitPostAssetDownload();
        bool pulled = false;
        AppSingleton<OnlineStorageSystem>.GetInstance().PullAllPrivate(() => pulled = true);
        Assert.True(EngineLoop.RunUntil(() => pulled, 100));
        AppSingleton<LevelsListSystem>.GetInstance().Refresh();
        AppSingleton<TutorialSystem>.GetInstance().ExecuteCommand(new TutorialSystem.Command { MarkTutorialsComplete = new[] { TutorialSystem.k_initialTutorialFinalPart } });
        in_saved?.Invoke();

        SceneManager.LoadSceneNow("Map");
        Assert.True(EngineLoop.RunUntil(() => LevelMarkersSystem.GetInstance() != null && LevelMarkersSystem.GetInstance().GetLevelMarker(0).HasValue()
                                              && !AppSingleton<TransitionSystem>.GetInstance().IsLoading() && !MapCeremonyController.GetInstance().IsCeremonyActive(), 900));
        EngineLoop.RunFrames(30);
    }

    void IDisposable.Dispose()
    {
        DG.Tweening.DOTween.KillAll();
        Dispose();
        Program.LeaveHostScenes();
    }

    /// <summary>The storage gives back a player who has won Level_1 at rank 1, which unlocked Level_2.</summary>
    protected static void WonLevel1()
    {
        LevelProgressSystem.LevelProgressSaveData save = new LevelProgressSystem.LevelProgressSaveData();
        save.Reset();
        save.SetUnlockedLevelsCount("BirdIsland", 2);
        save.SetHighestLevelScores(AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName("Level_1"), 3500, 1);
        AppSingleton<LevelProgressSystem>.GetInstance().OnPullSuccess(JsonUtils.SerialiseDataToJson(save));
    }

    /// <summary>Presses the named button as the player does.</summary>
    protected static void Press(string in_name)
    {
        GameObject.Find(in_name).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
    }

    /// <summary>A finger down, then up the next frame, where the level's marker shows.</summary>
    protected static void TapMarker(string in_level)
    {
        MapScene.TapMarker(in_level, TouchPhase.Began);
        EngineLoop.Tick(1f / 30f);
        MapScene.TapMarker(in_level, TouchPhase.Ended);
        EngineLoop.Tick(1f / 30f);
        Input.SetTouches();
    }
}
