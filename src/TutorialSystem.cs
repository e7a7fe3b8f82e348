/*
 * App-wide singleton that starts tutorials from game events and remembers which ones are complete.
 * OnAwake loads a map from event name to tutorial file names, and Start subscribes to game events.
 * Each event is first forwarded to the active instance and may then start the tutorials listed for
 * it. Only one instance is held at a time. Its end clears the instance, resets secondary systems,
 * records completion and triggers TutorialFinished or TutorialCancelled events. The completed list
 * is stored as a JSON string array under the "Tutorial" key, and storage conflicts are resolved by
 * a union.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TutorialSystem : AppSingleton<TutorialSystem>, IOnlineStorage
{
    public class Command
    {
        public string[] MarkTutorialsComplete;
    }

    public const string k_aimlinePowerUpTokenTutorial = "AimLinePowerupTokenTutorial";

    public const string k_initialTutorialFinalPart = "BasicGameplayTutorialLevel1Room3";

    public const string k_socialChallengeInitialTutorialKey = "SocialChallengeTutorialOnShown1";

    public const string k_islandSelectionTutorialKey = "IslandSelectionTutorial";

    public const int k_socialOnShownTutorialCount = 3;

    private const string k_milenorStorageKey = "Tutorial";

    private const string k_tutorialFileBasePath = "Tutorial/";

    private const string k_tutorialTriggersFile = "Tutorial/TutorialTriggers";

    private TutorialInstance m_instance;

    /// <summary>
    /// Keys are game event names; values are tutorial file names under "Tutorial/", which also
    /// serve as tutorial names.
    /// </summary>
    private Dictionary<string, string[]> m_TutorialFilesForEvents = new Dictionary<string, string[]>();

    private List<string> m_completedTutorials = new List<string>();

    public TutorialSystem()
    {
    }

    public override void OnAwake()
    {
        Maybe<Dictionary<string, string[]>> triggers = JsonUtils.ParseJsonFileFromAssetBundle<Dictionary<string, string[]>>("Tutorial/TutorialTriggers", JsonUtils.LoadType.DOWNLOAD);
        // A missing or unparseable triggers file leaves an empty map, so no tutorial starts from
        // events.
        this.m_TutorialFilesForEvents = triggers.GetValueOrDefault(new Dictionary<string, string[]>());
    }

    private void Start()
    {
        AppSingleton<GameEventSystem>.GetInstance().OnEvent += new GameEventSystem.EventDelegate(this.OnEvent);
    }

    private void OnEvent(string in_event)
    {
        if (this.m_instance != null && this.m_instance.GetState() == TutorialInstance.TutorialState.ACTIVE)
        {
            // Forwarding comes first, so an event that ends the current tutorial clears m_instance
            // before the lookup below, and the same event can start the next tutorial.
            this.m_instance.OnEvent(in_event);
        }
        string[] tutorialFiles;
        if (this.m_TutorialFilesForEvents.TryGetValue(in_event, out tutorialFiles))
        {
            for (int i = 0; i < tutorialFiles.Length; i++)
            {
                if (!this.HasTutorialCompleted(tutorialFiles[i]))
                {
                    // If an event lists ["A", "B"] and both are incomplete, A starts and B only
                    // logs a warning, unless A has already ended inside StartTutorial.
                    if (this.m_instance != null)
                    {
                        LogUtils.WarningLog("Trying to start tutorial " + tutorialFiles[i] + " while tutorial " + this.m_instance.GetName() + " has not finished");
                    }
                    else
                    {
                        this.StartTutorial(tutorialFiles[i]);
                    }
                }
            }
        }
    }

    private void StartTutorial(string in_file)
    {
        // An unparseable file falls back to an empty TutorialData.
        TutorialData tutorialData = JsonUtils.ParseJsonFileFromAssetBundle<TutorialData>("Tutorial/" + in_file, JsonUtils.LoadType.DOWNLOAD).GetValueOrDefault(new TutorialData());
        this.m_instance = new TutorialInstance(in_file, tutorialData);
        // Both handlers are attached before StartTutorial, because the instance can finish or mark
        // itself complete during that call.
        this.m_instance.OnTutorialFinished += new TutorialInstance.TutorialFinishedDelegate(this.OnTutorialFinishes);
        this.m_instance.OnTutorialShouldBeMarkedComplete += new TutorialInstance.MarkTutorialCompleteDelegate(this.MarkTutorialComplete);
        this.m_instance.StartTutorial();
    }

    private void OnTutorialFinishes(TutorialInstance in_instance, bool in_completed)
    {
        // Reports from instances other than the current one are ignored.
        if (in_instance == this.m_instance)
        {
            this.m_instance.OnTutorialFinished -= new TutorialInstance.TutorialFinishedDelegate(this.OnTutorialFinishes);
            this.m_instance.OnTutorialShouldBeMarkedComplete -= new TutorialInstance.MarkTutorialCompleteDelegate(this.MarkTutorialComplete);
            this.ResetAllSecondarySystems();
            // Cancelled tutorials and those flagged DoNotMarkTutorialComplete are not marked here,
            // though frames may have marked them earlier.
            if (in_completed && !in_instance.GetData().DoNotMarkTutorialComplete)
            {
                this.MarkTutorialComplete(in_instance.GetName());
            }
            // The name is captured before the instance is cleared so the events can name the
            // tutorial.
            string tutorialName = this.m_instance.GetName();
            this.m_instance = null;
            if (in_completed)
            {
                AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("TutorialFinished_" + tutorialName);
                AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("TutorialFinished");
            }
            else
            {
                AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("TutorialCancelled_" + tutorialName);
                AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("TutorialCancelled");
            }
        }
    }

    private void MarkTutorialComplete(string in_name)
    {
        // Duplicates are not added, but the list is saved on every call.
        if (!this.m_completedTutorials.Contains(in_name))
        {
            this.m_completedTutorials.Add(in_name);
        }
        this.Save();
    }

    private void ResetAllSecondarySystems()
    {
        // Each system is reset only if its singleton instance exists.
        AimingSystem instance = SceneSingleton<AimingSystem>.GetInstance();
        if (instance != null)
        {
            instance.ResetCommands();
        }
        HighlightingSystem instance2 = SceneSingleton<HighlightingSystem>.GetInstance();
        if (instance2 != null)
        {
            instance2.ResetCommands();
        }
        WoFDataSystem instance3 = AppSingleton<WoFDataSystem>.GetInstance();
        if (instance3 != null)
        {
            instance3.ResetCommands();
        }
        Bouncer.ResetCommands();
        BirdController.ResetCommands();
    }

    public bool HasTutorialCompleted(string in_tutorialKey)
    {
        return this.m_completedTutorials.Contains(in_tutorialKey);
    }

    public bool IsTutorialRunning(string in_tutorialKey)
    {
        return this.m_instance != null && this.m_instance.GetName() == in_tutorialKey;
    }

    public bool IsTutorialRunning()
    {
        return this.m_instance != null;
    }

    public string GetStorageKey()
    {
        return "Tutorial";
    }

    public void Pull(Action in_completeDelegate)
    {
        AppSingleton<OnlineStorageSystem>.GetInstance().PullPrivate("Tutorial", delegate (string in_data)
        {
            this.OnPullSuccess(in_data);
            in_completeDelegate();
        }, delegate
        {
            in_completeDelegate();
        });
    }

    public void OnResolvedPublic(string in_data)
    {
    }

    public void OnResolvedPrivate(string in_data)
    {
        // Empty data is ignored, so resolving does not clear the local list.
        if (!string.IsNullOrEmpty(in_data))
        {
            this.OnPullSuccess(in_data);
        }
    }

    public void OnPushedPublic()
    {
    }

    public void OnPushedPrivate()
    {
    }

    public void OnPullSuccess(string in_data)
    {
        Maybe<string[]> pulled = JsonUtils.ParseJsonFileFromBuffer<string[]>(in_data);
        if (pulled.HasValue())
        {
            // The whole list is replaced, and only when parsing succeeds.
            this.m_completedTutorials = new List<string>(pulled.GetValue());
        }
    }

    public void Save()
    {
        string data = JsonUtils.SerialiseDataToJson<string[]>(this.m_completedTutorials.ToArray(), false);
        AppSingleton<OnlineStorageSystem>.GetInstance().SavePrivate("Tutorial", data);
    }

    public string SolveConflictPublic(string in_localValue, string in_remoteValue)
    {
        return string.Empty;
    }

    public string SolveConflictPrivate(string in_local, string in_remote)
    {
        LogUtils.WarningLog(string.Format("{0}::OnPushConflict - Push conflict", base.GetType()));
        // If either side is empty, the other side wins unchanged.
        if (string.IsNullOrEmpty(in_local))
        {
            return in_remote;
        }
        if (string.IsNullOrEmpty(in_remote))
        {
            return in_local;
        }
        Maybe<List<string>> parsedLocal = JsonUtils.ParseJsonFileFromBuffer<List<string>>(in_local);
        Maybe<List<string>> parsedRemote = JsonUtils.ParseJsonFileFromBuffer<List<string>>(in_remote);
        List<string> localCompleted = parsedLocal.GetValue();
        List<string> remoteCompleted = parsedRemote.GetValue();
        // Union with local order first: local ["A", "B"] and remote ["B", "C"] give ["A", "B",
        // "C"].
        for (int i = 0; i < remoteCompleted.Count; i++)
        {
            if (!localCompleted.Contains(remoteCompleted[i]))
            {
                localCompleted.Add(remoteCompleted[i]);
            }
        }
        return JsonUtils.SerialiseDataToJson<List<string>>(localCompleted, false);
    }

    public void Reset()
    {
        this.m_completedTutorials.Clear();
        // The emptied list is saved, so the reset is stored too.
        this.Save();
    }

    public string ConvertVersion(int in_from, int in_to, string in_toConvert)
    {
        // Returns the data unchanged for any pair of versions.
        return in_toConvert;
    }

    public void ExecuteCommand(TutorialSystem.Command in_command)
    {
        // A null list does nothing; each listed name is marked and saved in turn.
        if (in_command.MarkTutorialsComplete != null)
        {
            for (int i = 0; i < in_command.MarkTutorialsComplete.Length; i++)
            {
                this.MarkTutorialComplete(in_command.MarkTutorialsComplete[i]);
            }
        }
    }

    /// <summary>
    /// Marks complete the tutorials that this building's collect events start (those ending in
    /// "_POWERUP_AIMLINE" for the aimline building), for a building the player already has.
    /// </summary>
    public void MarkBuildingTutorialsComplete(VillageBuilding.Type in_buildingType)
    {
        // Matching uses the event keys of the trigger map, not tutorial names, and every file
        // listed under a matching key is marked.
        string eventSuffix = "_" + InventoryItemTypeUtils.GetPowerUpForBuilding(in_buildingType).ToString();
        foreach (KeyValuePair<string, string[]> trigger in this.m_TutorialFilesForEvents)
        {
            if (trigger.Key.EndsWith(eventSuffix))
            {
                for (int i = 0; i < trigger.Value.Length; i++)
                {
                    this.MarkTutorialComplete(trigger.Value[i]);
                }
            }
        }
    }
}
