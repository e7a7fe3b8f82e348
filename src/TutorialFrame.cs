/*
 * Holds one tutorial step's optional commands for many game systems. ExecuteCommands passes each
 * non-null command to its system's instance in a fixed order, and only the highlighting result can
 * stop the commands after it. GetWaitForEvent returns the event name set on the frame.
 * BypassFrameOnFail and MarkTutorialComplete are only stored here.
 */
using UnityEngine;




public class TutorialFrame
{
	/// <summary>
	/// Each command is optional: a null field leaves that system untouched.
	/// </summary>
	public TimedEventSystem.Command TimedEvent;
	public AimingSystem.Command Aiming;
	public DialogueSystem.Command Dialogue;
	public HighlightingSystem.Command Highlighting;
	public SocialChallengeSystem.Command SocialChallenge;
	public WoFDataSystem.Command WOF;
	public Bouncer.Command BouncerSettings;
	public BirdController.Command BirdControllerSettings;
	public TutorialSystem.Command Tutorial;
	public LevelMarkersSystem.Command LevelMarkers;
	public PlayerInventory.Command ForceOwned;
	public UIMapHudController.Command UIMapHud;
	public UIBirdSelectionController.Command UIBirdSelection;
	public MapCeremonyController.Command MapCeremony;

	/// <summary>
	/// ExecuteCommands never reads this flag; it is only carried on the frame.
	/// </summary>
	public bool BypassFrameOnFail;

	public string WaitForEvent;
	public bool MarkTutorialComplete;

	public bool ExecuteCommands() 
	{
		// Starts true and only the highlighting call can make it false. Once false, every later
		// check fails, so if highlighting returns false, Dialogue through MapCeremony are all
		// skipped and the method returns false.
		bool success = true;
		if (success && TimedEvent != null)
		{
			TimedEventSystem tes = AppSingleton<TimedEventSystem>.GetInstance();
			
			tes.ExecuteCommand(TimedEvent);
		}
			
		if(success && WOF != null)
		{
			WoFDataSystem wofds = AppSingleton<WoFDataSystem>.GetInstance();
			// A missing system only logs a warning; its command is dropped and success stays
			// unchanged.
			if(wofds != null)
				wofds.ExecuteCommand(WOF);
			else
				LogUtils.WarningLog("TutorialFrame.ExecuteCommands: WoFDataSystem doesn't exist");
		}

		if(success && Aiming != null)
		{
			AimingSystem aimingSystem = SceneSingleton<AimingSystem>.GetInstance();
			if(aimingSystem != null)
				aimingSystem.ExecuteCommand(Aiming);
			else	
				LogUtils.WarningLog("TutorialFrame.ExecuteCommands: AimingSystem doesn't exist");
		}

		if(success && Highlighting != null)
		{
			HighlightingSystem hs = SceneSingleton<HighlightingSystem>.GetInstance();
			if(hs != null)
				success = hs.ExecuteCommand(Highlighting);
			else
				LogUtils.WarningLog("TutorialFrame.ExecuteCommands: HighlightingSystem doesn't exist");
		}
		
		if(success && Dialogue != null)
		{
			DialogueSystem ds = SceneSingleton<DialogueSystem>.GetInstance();
			if(ds != null)
				ds.ExecuteCommand(Dialogue);
			else
				LogUtils.WarningLog("TutorialFrame.ExecuteCommands: DialogueSystem doesn't exist");
		}
		
		if(success && SocialChallenge != null)
		{
			SocialChallengeSystem scs = AppSingleton<SocialChallengeSystem>.GetInstance();
			if(scs != null)
				scs.ExecuteCommand(SocialChallenge);
			else
				LogUtils.WarningLog("TutorialFrame.ExecuteCommands: SocialChallengeSystem doesn't exist");
		}

		if(success && Tutorial != null)
		{
			// Tutorial, LevelMarkers and ForceOwned are skipped without any log when their system
			// is absent.
			TutorialSystem tutorialSystem = AppSingleton<TutorialSystem>.GetInstance();
			if(tutorialSystem != null)
				tutorialSystem.ExecuteCommand(Tutorial);
		}

		if(success && LevelMarkers != null)
		{
			LevelMarkersSystem levelMarkersSystem = SceneSingleton<LevelMarkersSystem>.GetInstance();
			if(levelMarkersSystem != null)
				levelMarkersSystem.ExecuteCommand(LevelMarkers);
		}

		if(success && ForceOwned != null)
		{
			PlayerInventory inv = AppSingleton<PlayerInventory>.GetInstance();
			if(inv != null)
				inv.ExecuteCommand(ForceOwned);
		}

		// The instance is checked for null before it is fetched again for the call.
		if(success && UIMapHud != null && SceneSingleton<UIMapHudController>.GetInstance() != null)
		{
			SceneSingleton<UIMapHudController>.GetInstance().ExecuteCommand(UIMapHud);
		}

		if(success && UIBirdSelection != null && SceneSingleton<UIBirdSelectionController>.GetInstance() != null)
		{
			SceneSingleton<UIBirdSelectionController>.GetInstance().ExecuteCommand(UIBirdSelection);
		}

		if(success && BouncerSettings != null)
		{
			// Bouncer and BirdController take their commands through static calls, so no instance
			// lookup or null check is made.
			Bouncer.ExecuteCommand(BouncerSettings);
		}

		if(success && BirdControllerSettings != null)
		{
			BirdController.ExecuteCommand(BirdControllerSettings);
		}

		if(success && MapCeremony != null && SceneSingleton<MapCeremonyController>.GetInstance() != null)
		{
			SceneSingleton<MapCeremonyController>.GetInstance().ExecuteCommand(MapCeremony);
		}
			
		// True unless highlighting failed.
		return success;
	}

	public string GetWaitForEvent() 
	{
		return WaitForEvent;
	}
}
