/*
 * Holds the string names used as game event identifiers, plus one helper that fires an event
 * through GameEventSystem and reports whether doing so started a dialogue. The helper reads
 * DialogueSystem's state just before and just after a single broadcast. Because of that, it only
 * sees state changes that handlers make during that call. Nothing in this class combines or checks
 * the constants; they are plain string values passed to or compared by other code.
 */
using UnityEngine;

public class GameEvent
{
	/// <summary>
	/// Constants named with Prefix are incomplete names, and nothing in this class appends a suffix
	/// to them.
	/// </summary>
	public const string k_levelUnlockedEventPrefix = "LevelUnlocked_";
	public const string k_universalHighestUnlockedEventPrefix = "UniversalHighestLevelUnlocked_";

	public const string k_levelIntroDialogueSlotPrefix = "LevelIntroDialogueSlot_";
	// just-in-time level / mission introductory dialogue
	public const string k_levelIntroRequested = "LevelIntroRequested";
	// they abandoned, no more dialogue or story to tell
	public const string k_levelQuitted = "LevelQuitted";
	// produced by WheelOfFortune, used by Dialogue
	public const string k_wheelOfFortuneOutcomeAppliedPrefix = "WheelOfFortuneOutcomeApplied_";
	// produced by BeginDialogue, used by LaunchIntroMissionObscurement to have clean visuals
	public const string k_levelGameplayBeginsPrefix = "LevelGameplayBegins_";
	public const string k_roomGameplayBeginsPrefix = "RoomGameplayBegins_";

	public const string k_outOfEnergyDialogFree = "OutOfEnergyDialogPushedButFree";
	public const string k_outOfEnergyDialogOpened = "OutOfEnergyDialogOpened";
	public const string k_outOfEnergyDialogClosed = "OutOfEnergyDialogClosed";

	public const string k_zapparRewardComplete = "Zappar_RewardsComplete";

	public const string k_levelSelected = "SagaMap_LevelSelected";
	public const string k_levelLaunched = "SagaMap_LevelLaunched";

	// Hardcore game event producers
	public const string k_levelCardShown = "LevelCardShown";
	public const string k_levelCardDismissed = "LevelCardDismissed";
	public const string k_levelCardShownWithHighestLevelPrefix = "LevelCardShownWithHighestLevel_";
	public const string k_levelCardDismissedWithHighestLevelPrefix = "LevelCardDismissedWithHighestLevel_";
	public const string k_popupShown = "PopupShown";
	public const string k_lastPopupDismissedWithHighestLevelPrefix = "LastPopupDismissedWithHighestLevel_BirdIsland_5";
	// Support Hardcore game event producers: SlingshotManager
	public const string k_birdSelectReady = "BirdSelectReady";
	public const string k_birdReadyToAim = "BirdReadyToAim";
	// Support Hardcore game event producers: ScoreManager
	public const string k_challengeEnded = "ChallengeEnded";

	public const string k_playSocialChallengeEvent = "PlaySocialChallenge";
	public const string k_socialCurrencyReceived = "SocialCurrencyReceived";
	public const string k_socialCurrencyDigested = "SocialCurrencyDigested";

	public const string k_socialUIOnShown = "SocialUIOnShown_";
	public const string k_socialChallengeLevelComplete = "SocialChallengeLevelComplete";

	public const string k_destroyObjectiveDestroyedPrefix = "DestroyObjectiveDestroyed_";
	public const string k_totemObjectiveDestroyedPrefix = "TotemObjectiveDestroyed_";

	// Flow
	public const string k_birdSelectPanelOpened = "BirdSelectPanelOpened";

	public const string k_birdSelectedPrefix = "BirdSelected_";
	public const string k_powerupEnabledPrefix = "PowerupEnabled_";
	public const string k_birdPreparedForLaunchPrefix = "BirdPreparedForLaunch_";
	public const string k_birdLaunched = "BirdLaunched";
	public const string k_birdStoppedWithRage = "BirdStoppedWithRage";
	public const string k_birdExhausted = "BirdExhausted";

	public const string k_mysteryBoxStarted = "MysteryBoxStarted";
	public const string k_mysteryBoxFinished = "MysteryBoxFinished";

	// Tutorial related events.
	public const string k_mysteryBoxSceneReady = "MysteryBox_SceneReady";
	public const string k_mysteryBoxSelected = "MysteryBox_BoxSelected";
	public const string k_mysteryBoxStartedPrefix = "MysteryBox_BoxStartedPrefix_";
	public const string k_mysteryBoxPrizeAwardedPrefix = "MysteryBoxPrizeAwarded_";

	public const string k_dialogueDismissed = "DialogueDismissed";

	public const string k_mapStartedWithHighestLevelPrefix = "MapStartedWithHighestLevel_";
	public const string k_MapCeremonyFinished = "MapCeremonyFinished";
	public const string k_MapCeremonyFinishedOrDidNotHappen = "MapCeremonyFinishedOrDidNotHappen";
	public const string k_goToHighestLevelButtonPressed = "GoToHighestLevelButtonPressed";
	public const string k_mapScrolledToVillage = "MapScrolledToVillage";

	// wheel of fortune event sequence: Started -> DialogueDismissed -> Finished
	public const string k_wheelOfFortuneStarted = "WheelOfFortuneStarted";
	public const string k_wheelOfFortuneFinished = "WheelOfFortuneFinished";

	public const string k_sagaMapExited = "SagaMapExited";
	public const string k_buildingConstructed = "BuildingConstructed";
	public const string k_islandSelectPressed = "SagaMap_IslandSelectPressed";
	public const string k_CollectedFromVillageBuildingPrefix = "CollectedFromVillageBuilding_";
	public const string k_CannotCollectFromVillageBuildingPrefix = "CannotCollectFromVillageBuilding_";

	public const string k_bypassTutorialFrame = "BypassTutorialFrame";
	public const string k_tutorialFinished = "TutorialFinished";
	public const string k_tutorialCancelled = "TutorialCancelled";

	public const string k_islandSelectedPrefix = "IslandSelected_";

	public const string k_debugUsed = "DebugUsed";

	/// <summary>
	/// Returns true only when firing in_event moves the dialogue system from any non-ACTIVE state
	/// into ACTIVE. If the system was already ACTIVE, or no instance exists, the result is false
	/// even though the event is still broadcast.
	/// </summary>
	public static bool TriggerGameEventThatMayStartDialogue( string in_event )
	{
		// Fetched once and reused for both samples. If it is null, both samples below are false,
		// so the method returns false without touching the dialogue system.
		DialogueSystem instance = DialogueSystem.GetInstance( );

		// Only the ACTIVE state counts; every other state of DialogueSystem is treated as not
		// active.
		bool dialogueActiveBefore = instance != null ? instance.GetState( ) == DialogueSystem.SystemState.ACTIVE : false;

		// Multicast delegate invocation runs every handler before returning, so the second sample
		// reflects whatever the handlers did. A dialogue that a handler schedules to begin later,
		// such as on a following frame, is not reported.
		GameEventSystem.GetInstance( ).TriggerEvent( in_event );

		bool dialogueActiveAfter = instance != null ? instance.GetState( ) == DialogueSystem.SystemState.ACTIVE : false;

		// Example: before false and after true gives true. Before true and after true gives false,
		// because the dialogue was already running. Before true and after false also gives false.
		bool retVal = !dialogueActiveBefore &&
					  dialogueActiveAfter;

		return retVal;
	}
}
