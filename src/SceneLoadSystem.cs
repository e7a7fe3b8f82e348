/*
 * Moves the app between scenes. A public request records the target in a short history and shows a
 * transition. A coroutine then loads the Transition scene, prepares the destination (asset
 * bundles, an optional island switch, local audio banks), waits for online-storage pushes when the
 * target is the map, and finally loads the destination by name. The object persists across loads
 * through AppSingleton, which lets that coroutine survive both scene changes. Scene enum values
 * double as indexes into the scene-name and audio-bank tables, so all three must stay in the same
 * order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SceneLoadSystem : AppSingleton<SceneLoadSystem>
{
  /// <summary>
  /// This is the history length kept after trimming. When a load finds more entries than this, one
  /// entry is dropped.
  /// </summary>
  private const int k_maximumTimeLine = 2;

  public enum Scenes
  {
    HATCH_SYNC,
    LEVEL,
    MAP,
    SOCIAL_CHALLENGE_UI,
    TRANSITION,
    ISLAND_SELECTION
  }

  private readonly string[] k_scenes

    = new string[] {
    "HatchSync",
    "Level",
    "Map",
    "UISocialChallenge",
    "Transition",
    "IslandSelection"};

  /// <summary>
  /// A null row means the scene has no local audio banks. Rows line up with the Scenes enum.
  /// </summary>
  private readonly string[][] k_audioBanks

    = new string[][] {
    null,
    new string[]{"Audio/Banks/LevelAudioBank",
                 "Audio/Banks/MysteryBoxAudioBank"},
    new string[]{"Audio/Banks/MapAudioBank"},
    new string[]{"Audio/Banks/SocialChallengeAudioBank",
                 "Audio/Banks/MysteryBoxAudioBank"},
    null,
    null};

  private List<Scenes> m_sceneTimeLine = new List<Scenes>();
  private string[] m_currentLevelAudioBanks;

  public override void OnAwake()
  {
    m_currentSceneName = Application.loadedLevelName;

    if(m_sceneTimeLine.Count == 0)
    {
      // A loaded scene name that is not in the table is recorded as LEVEL, since levels are loaded
      // under their own names through LoadLevel.
      int scenes = System.Array.IndexOf(k_scenes, GetCurrentSceneName());
      
      if(scenes == -1)
      {
        m_sceneTimeLine.Add(Scenes.LEVEL);
      }
      else
      {
        m_sceneTimeLine.Add((Scenes)scenes);
      }
    }
  }

  public void LoadScene(Scenes in_scene)
  {
    // Requesting the scene already at the end of the history does nothing. LoadLevel has no such
    // check.
    if(m_sceneTimeLine[m_sceneTimeLine.Count - 1] == in_scene)
    {
      return;
    }

    // The transition type is chosen from the scene being left, so it must be computed before the
    // target is appended.
    TransitionSystem.TransitionType transitionType = 
      AppSingleton<TransitionSystem>
      .GetInstance().DetermineTransitionType(GetCurrentSceneType(), in_scene);

    m_sceneTimeLine.Add(in_scene);
    
    LoadScene(k_scenes[(int)in_scene], in_scene, false, transitionType);
  }

  public void LoadLevel(string in_sceneName)
  {
    TransitionSystem.TransitionType transitionType = 
      AppSingleton<TransitionSystem>.GetInstance()
      .DetermineTransitionType(GetCurrentSceneType(), Scenes.LEVEL);

    // This always appends LEVEL, even when the current type is already LEVEL.
    m_sceneTimeLine.Add(Scenes.LEVEL);
    LoadScene(in_sceneName, Scenes.LEVEL, false, transitionType);
  }

  private void LoadScene(
    string                          in_sceneName,
    Scenes                          in_sceneType,
    bool                            in_switchIsland,
    TransitionSystem.TransitionType in_transitionType)
  {
    // Only the oldest entry is removed. With a limit of 2, the history grows to 3 entries and
    // drops back to 2.
    if(m_sceneTimeLine.Count > k_maximumTimeLine)
    {
      m_sceneTimeLine.RemoveAt(0);
    }
    
    AppSingleton<TransitionSystem>
      .GetInstance()
      .ShowAsync(
        in_transitionType,
        () =>
      {      
	// The load coroutine is started only from the ShowAsync callback.
	StartCoroutine(AsyncLoad(
	  in_sceneName,
	  in_sceneType,
	  in_switchIsland));
      });
  }

  private IEnumerator AsyncLoad(
    string         in_sceneName,
    Scenes         in_sceneType,
    bool           in_switchIsland)
  {
    bool pushComplete = false;

    // For the map, the private push runs first, then the public push, then the achievement sync.
    // The flag is set only at the end of that chain.
    if(in_sceneType == Scenes.MAP)
    {
      // This setup is to make sure the saving of data is not affected
      // by other scripts.
      AppSingleton<OnlineStorageSystem>.GetInstance().
        PushPrivate(
	  ()=>
	  {
	    AppSingleton<OnlineStorageSystem>.GetInstance()
	      .PushPublic(()=> 
	      {
	        // Synchronize progression achievements here
		// to make sure the previous pushes are complete.
		AppSingleton<AchievementSystem>
		  .GetInstance()
		  .SyncProgressionAchievements();
		
		pushComplete = true;		
	      });
	  });
    }
    else
    {
      pushComplete = true;
    }

    // The Transition scene is loaded before the preparation step. The destination is loaded only
    // after preparation and the pushes have both finished.
    Application.LoadLevel(k_scenes[(int)Scenes.TRANSITION]);

    yield return StartCoroutine(
      PreDestinationSceneLoad(
	in_sceneName,
	in_sceneType,
	in_switchIsland));

    // Yield until pushes are complete
    while(!pushComplete)
    {
      yield return null;
    }

    // The name is stored just before the load, so GetCurrentSceneName reports the destination from
    // then on.
    m_currentSceneName = in_sceneName;
    Application.LoadLevel(m_currentSceneName);

  }

  private IEnumerator PreDestinationSceneLoad(
      string         in_sceneName,
      Scenes         in_sceneType,
      bool           in_switchIsland)
  {
    if(in_sceneType == Scenes.LEVEL)
    {
      AppSingleton<AssetBundleLoaderSystem>.GetInstance()
	.LoadAssetBundlesForLevel(in_sceneName);
    }
    else
    {
      AppSingleton<AssetBundleLoaderSystem>.GetInstance()
	.LoadAssetBundlesForScene(in_sceneType);
    }

    if(in_switchIsland)
    {
      AppSingleton<MapDataSystem>.GetInstance().SwitchCurrentIsland();
    }
    
    var audioSystem = AppSingleton<AudioSystem>.GetInstance();
    if(audioSystem != null)
    {
      // Banks of the previous destination are cleared first. The code then collects garbage, waits
      // one frame and loads the new scene's banks. If AudioSystem is missing, the remembered banks
      // stay as they were.
      if(m_currentLevelAudioBanks != null)
      {
	audioSystem.ClearLocalBanks(m_currentLevelAudioBanks);
      }

      System.GC.Collect();
      
      yield return null;
      
      // LoadLevel always passes LEVEL, so every level gets the level row whatever its scene name.
      var audioBanks = k_audioBanks[(int)in_sceneType];
      if(audioBanks != null)
      {
	audioSystem.LoadBanks(audioBanks,
			      AudioSystem.AudioBankType.LOCAL);
      }
      
      m_currentLevelAudioBanks = audioBanks;
    }
  }

  /// <summary>
  /// Reloads the current scene by name and type. It does not change the history or switch the
  /// island. The transition is looked up from the current type to itself.
  /// </summary>
  public void ReloadScene()
  {
    TransitionSystem.TransitionType transitionType = 
      AppSingleton<TransitionSystem>.GetInstance()
      .DetermineTransitionType(GetCurrentSceneType(), GetCurrentSceneType());

    AppSingleton<TransitionSystem>
      .GetInstance()
      .ShowAsync(
        transitionType,
        () =>
      {      
	StartCoroutine(AsyncLoad(
	  GetCurrentSceneName(),
	  GetCurrentSceneType(),
          false));
      });
  }
    
  /// <summary>
  /// This field is static, so the static GetCurrentSceneName can read it.
  /// </summary>
  private static string m_currentSceneName = null;
  
  public Scenes GetCurrentSceneType()
  {
    return (m_sceneTimeLine.Count == 0) ?
      Scenes.HATCH_SYNC:
      m_sceneTimeLine[m_sceneTimeLine.Count - 1];
  }

  public Scenes GetPreviousSceneType()
  {
    if(m_sceneTimeLine.Count == 0)
    {
      return Scenes.HATCH_SYNC;
    }
    
    // With a single entry, that entry is returned, so the previous scene type equals the current
    // one.
    int previousSceneIndex = (m_sceneTimeLine.Count > 1) ?
      m_sceneTimeLine.Count - 2 : 0;

    return m_sceneTimeLine[previousSceneIndex];
  }
  
  public static string GetCurrentSceneName()
  {
    return (m_currentSceneName == null) ?
      Application.loadedLevelName : m_currentSceneName;
  }

  /// <summary>
  /// Reloads the map with an island switch. Nothing is appended to the history, so the current type
  /// stays what it was.
  /// </summary>
  public void SwitchIsland()
  {
    TransitionSystem.TransitionType transitionType =
      AppSingleton<TransitionSystem>.GetInstance()
      .DetermineTransitionType(Scenes.MAP, Scenes.MAP);
    
    LoadScene(k_scenes[(int)Scenes.MAP],
              Scenes.MAP,
              true,
	      transitionType);
  }
}
