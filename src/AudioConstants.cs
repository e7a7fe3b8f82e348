/*
 * Gathers the game's audio cue keys as public string constants in one static class, sorted under
 * comment headings for birds, powerups, aim lines, level objects, enemies, slow motion, modifiers,
 * weather, music and screens. Each value is its identifier with the k_ prefix dropped, so
 * k_BombImpact is "BombImpact". Because they are const, C# copies each value into every caller at
 * compile time, and another assembly sees a changed value only after it is rebuilt. The class
 * keeps no state and has no methods, so no call order applies.
 */
using UnityEngine;

/// <summary>
/// Holds only const fields, so there is no instance, no static constructor and nothing to set up
/// before use; reading a field runs no code.
/// </summary>
public static class AudioConstants
{
	//
	// Bomb
	//

	public const string k_BombImpact					= "BombImpact";
	/// <summary>
	/// Bomb, Chuck, Terence and Red each have the same eight cues with the bird name first: Impact,
	/// Launch, LaunchRage, LaunchRageBuildUpVoice, LaunchRageBuildUp, LevelWon, LevelFail and
	/// RunFinish. For example, "BombLaunchRage" and "RedLaunchRage" differ only in that name, so
	/// another bird would need all eight to keep the sets parallel.
	/// </summary>
	public const string k_BombLaunch					= "BombLaunch";
	public const string k_BombLaunchRage				= "BombLaunchRage";
	public const string k_BombLaunchRageBuildUpVoice	= "BombLaunchRageBuildUpVoice";
	public const string k_BombLaunchRageBuildUp			= "BombLaunchRageBuildUp";
	public const string k_BombLevelWon					= "BombLevelWon";
	public const string k_BombLevelFail					= "BombLevelFail";
	public const string k_BombRunFinish					= "BombRunFinish";

	/// <summary>
	/// These names follow no single pattern across birds: "BeachBombFootsteps" puts Beach first,
	/// "ChuckBeachFootsteps" further down puts Chuck first, and "BirdBounceHeavy" carries no bird
	/// name at all.
	/// </summary>
	public const string k_BirdBounceHeavy 				= "BirdBounceHeavy";
	public const string k_BeachBombFootsteps			= "BeachBombFootsteps";

	//
	// Chuck
	//

	public const string k_ChuckRageStop					= "ChuckRageStop";
	public const string k_ChuckImpact					= "ChuckImpact";
	/// <summary>
	/// ChuckRageImpact and ChuckRageStop just above have no counterpart in the Bomb, Terence or Red
	/// sets.
	/// </summary>
	public const string k_ChuckRageImpact				= "ChuckRageImpact";
	public const string k_ChuckLaunch					= "ChuckLaunch";
	public const string k_ChuckLaunchRage				= "ChuckLaunchRage";
	public const string k_ChuckLaunchRageBuildUpVoice	= "ChuckLaunchRageBuildUpVoice";
	public const string k_ChuckLaunchRageBuildUp		= "ChuckLaunchRageBuildUp";
	public const string k_ChuckLevelWon					= "ChuckLevelWon";
	public const string k_ChuckLevelFail				= "ChuckLevelFail";
	public const string k_ChuckRunFinish				= "ChuckRunFinish";

	//
	// Terence
	//

	public const string k_TerenceImpact					= "TerenceImpact";
	public const string k_TerenceLaunch					= "TerenceLaunch";
	public const string k_TerenceLaunchRage				= "TerenceLaunchRage";
	public const string k_TerenceLaunchRageBuildUpVoice	= "TerenceLaunchRageBuildUpVoice";
	public const string k_TerenceLaunchRageBuildUp		= "TerenceLaunchRageBuildUp";
	public const string k_TerenceLevelWon				= "TerenceLevelWon";
	public const string k_TerenceLevelFail				= "TerenceLevelFail";
	public const string k_TerenceRunFinish				= "TerenceRunFinish";

	public const string k_BeachTerenceFootsteps			= "BeachTerenceFootsteps";
	/// <summary>
	/// The bird name comes last in "BirdBounceTerence" but first in "ChuckBirdBounce", so the two
	/// values do not share a shape.
	/// </summary>
	public const string k_BirdBounceTerence				= "BirdBounceTerence";

	//
	// Red
	//

	public const string k_RedImpact						= "RedImpact";
	public const string k_RedLaunch						= "RedLaunch";
	public const string k_RedLaunchRage					= "RedLaunchRage";
	/// <summary>
	/// RedActive is the only Active cue among the bird sets. It sits between RedLaunchRage and
	/// RedLaunchRageBuildUpVoice, and declaration order has no effect on a const value.
	/// </summary>
	public const string k_RedActive						= "RedActive";
	public const string k_RedLaunchRageBuildUpVoice		= "RedLaunchRageBuildUpVoice";

	public const string k_RedLaunchRageBuildUp			= "RedLaunchRageBuildUp";
	public const string k_RedLevelWon					= "RedLevelWon";
	public const string k_RedLevelFail					= "RedLevelFail";
	public const string k_RedRunFinish					= "RedRunFinish";

	//
	// Powerups
	//

	public const string k_PowerupExpired				= "PowerupExpired";
	/// <summary>
	/// Each powerup pairs an Activated cue with an effect cue: Ice with IceExplosion, Aimline with
	/// AimlinePowerUp, Ghost with GhostThroughObject, Sticky with StickyBounce, and SuperBounce
	/// with SuperBounce. Only Ice and Aimline also have Upgraded variants. The values mix "Powerup"
	/// and "PowerUp", and C# string equality is case-sensitive by default, so each value has to be
	/// copied exactly.
	/// </summary>
	public const string k_PowerupActivated				= "PowerupActivated";
	public const string k_IcePowerupActivated			= "IcePowerupActivated";
	public const string k_IceExplosion					= "IceExplosion";
	public const string k_UpgradedIceExplosion			= "UpgradedIceExplosion";
	public const string k_AimlinePowerupActivated		= "AimlinePowerupActivated";
	public const string k_AimlinePowerUp				= "AimlinePowerUp";
	public const string k_UpgradedAimlinePowerUp		= "UpgradedAimlinePowerUp";
	public const string k_GhostPowerupActivated			= "GhostPowerupActivated";
	public const string k_GhostThroughObject			= "GhostThroughObject";
	public const string k_StickyPowerupActivated		= "StickyPowerupActivated";
	public const string k_StickyBounce					= "StickyBounce";
	public const string k_SuperBouncePowerupActivated	= "SuperBouncePowerupActivated";
	public const string k_SuperBounce					= "SuperBounce";

	public const string k_CollectGrindCurrency 			= "CollectGrindCurrency";

	//
	// Aimlines
	//

	public const string k_AimStart						= "AimStart";
	public const string k_AimMove						= "AimMove";
	public const string k_AimlineExtend					= "AimlineExtend";
	public const string k_AimlineRetract				= "AimlineRetract";
	public const string k_AimDeselect					= "AimDeselect";

	//
	// Level
	//

	public const string k_CameraRoomTransition  		= "CameraRoomTransition";
	public const string k_RoomGateOpen		            = "RoomGateOpen";

	/// <summary>
	/// These match the Launch and LaunchRage entries of each bird set, but without a bird name.
	/// </summary>
	public const string k_GenericLaunch					= "GenericLaunch";
	public const string k_GenericLaunchRage				= "GenericLaunchRage";

	public const string k_FruitTreeImpact				= "FruitTreeImpact";

	public const string k_GenericImpact					= "GenericImpact";

	public const string k_IceDestroy					= "IceDestroy";

	public const string k_RockDestroy					= "RockDestroy";
	/// <summary>
	/// Rock has the most stages: "RockFirstImpact", "Rock2ndImpact" (written with a digit) and
	/// RockDestroy. Totem and wood have one Impact and one Destroy each, and ice has only Destroy.
	/// </summary>
	public const string k_RockFirstImpact				= "RockFirstImpact";
	public const string k_Rock2ndImpact					= "Rock2ndImpact";

	public const string k_TotemDestroy					= "TotemDestroy";
	public const string k_TotemImpact					= "TotemImpact";

	public const string k_WoodDestroy					= "WoodDestroy";
	public const string k_WoodImpact					= "WoodImpact";

	/// <summary>
	/// Splinter cues exist for ice, wood and rock, but not for totem.
	/// </summary>
	public const string k_IceSplinter					= "IceSplinter";
	public const string k_WoodSplinter					= "WoodSplinter";
	public const string k_RockSplinter					= "RockSplinter";

	public const string k_TNTExplosion 					= "TNTExplosion";
	public const string k_TNTCountdown 					= "TNTCountdown";
	public const string k_FruitGrow						= "FruitGrow";
	public const string k_SpinPoleGrab					= "SpinPoleGrab";
	public const string k_SpinPoleSpin					= "SpinPoleSpin";
	public const string k_SpinPoleRelease				= "SpinPoleRelease";
	public const string k_SuperBouncerCollision			= "SuperBouncerCollision";

	public const string k_ChickCollected				= "ChickCollected";
	public const string k_ChickDelivered				= "ChickDelivered";

	/// <summary>
	/// Collected and Destroyed objectives each have a Final form, which gives four distinct values.
	/// </summary>
	public const string k_ObjectiveCollected			= "ObjectiveCollected";
	public const string k_FinalObjectiveCollected		= "FinalObjectiveCollected";
	public const string k_ObjectiveDestroyed			= "ObjectiveDestroyed";
	public const string k_FinalObjectiveDestroyed		= "FinalObjectiveDestroyed";   

	//
	// Enemies
	//

	public const string k_CannonEntry					= "CannonEntry";
	public const string k_CannonMovement				= "CannonMovement";
	public const string k_CannonChangeDirection			= "CannonChangeDirection";
	public const string k_CannonFire					= "CannonFire";

	public const string k_PatrollerHit					= "PatrollerHit";

	public const string k_PatrollerDestroyed			= "PatrollerDestroyed";

	public const string k_PatrollerFlee					= "PatrollerFlee";

	public const string k_ChestDestroyed				= "ChestDestroyed";
	public const string k_ChestHit						= "ChestHit";

	/// <summary>
	/// The pop-up object's name repeats inside one value: k_PopUpPopUp is "PopUpPopUp", while
	/// k_PopUpPopDown is "PopUpPopDown".
	/// </summary>
	public const string k_PopUpHit                      = "PopUpHit";
	public const string k_PopUpDestroyed                = "PopUpDestroyed";
	public const string k_PopUpIdle                     = "PopUpIdle";
	public const string k_PopUpPopUp					= "PopUpPopUp";
	public const string k_PopUpPopDown                  = "PopUpPopDown";

	//
	// Shielded
	//

	public const string k_ShieldedDeflect				= "ShieldedDeflect";
	public const string k_ShieldedPostDeflect			= "ShieldedPostDeflect";
	public const string k_ShieldedHit					= "ShieldedHit";
	public const string k_ShieldedDestroy				= "ShieldedDestroy";

	//
	// External Collision Responders
	//

	public const string k_FanActive						= "FanActive";
	public const string k_WindActive					= "WindActive";
	public const string k_FootballImpact				= "FootballImpact";
	public const string k_TrickShotCollision			= "TrickShotCollision";
	public const string k_FootballGoal					= "FootballGoal";
	public const string k_FootballRoll					= "FootballRoll";

	//
	// SlowMo
	//

	public const string k_SlowMoInterrupt				= "SlowMoInterrupt";
	/// <summary>
	/// The four SlowMo keys are declared as Interrupt, Loop, Exit, Enter. That order is arbitrary
	/// for constants and implies no sequence.
	/// </summary>
	public const string k_SlowMoLoop					= "SlowMoLoop";
	public const string k_SlowMoExit					= "SlowMoExit";
	public const string k_SlowMoEnter					= "SlowMoEnter";

	//
	// Mod Gen
	//

	public const string k_SwapBird						= "SwapBird";
	/// <summary>
	/// WoFImpact and WoFFinalImpact share the WoF prefix with k_WoFCrosswinds, k_WoFTNT, k_WoFNone
	/// and k_WoFMystery under the Wheel of Fortune Screen heading.
	/// </summary>
	public const string k_WindModifierLevelStart		= "WindModifierLevelStart";
	public const string k_GenericDropLevelStart			= "GenericDropLevelStart";
	public const string k_RandomDropImpact				= "RandomDropImpact";
	public const string k_TNTDropImpact					= "TNTDropImpact";
	public const string k_WoFImpact						= "WoFImpact";
	public const string k_WoFFinalImpact				= "WoFFinalImpact";

	//
	// After Launch
	//

	public const string k_LevelWinJingle				= "LevelWinJingle";
	public const string k_LevelFailJingle				= "LevelFailJingle";
	/// <summary>
	/// BirdCount and BirdCountFinal follow the same plain-and-Final pairing as the objective cues.
	/// </summary>
	public const string k_BirdCount						= "BirdCount";
	public const string k_BirdCountFinal				= "BirdCountFinal";

	//
	// Portals
	//

	public const string k_PortalEntry					= "PortalEntry";
	public const string k_PortalIdle					= "PortalIdle";

	//
	// Enemies
	//

	public const string k_ShooterFire					= "ShooterFire";
	/// <summary>
	/// This is a second Enemies heading; the first one holds the cannon, patroller, chest and
	/// pop-up cues. Shooter and Shouter are separate identifiers with separate values.
	/// </summary>
	public const string k_ShooterProjectileImpact		= "ShooterProjectileImpact";

	public const string k_ShouterRaise				    = "ShouterRaise";
	public const string k_ShouterLower				    = "ShouterLower";

	/// <summary>
	/// Star1 to Star3 here and StarBling1 to StarBling3 further down each run from 1 to 3, and the
	/// values keep the digit.
	/// </summary>
	public const string k_Star1							= "Star1";
	public const string k_Star2							= "Star2";
	public const string k_Star3							= "Star3";

	public const string k_Keys							= "Keys";

	//
	// Ambient loops and atmospherics
	//

	public const string k_ChuckBeachFootsteps			= "ChuckBeachFootsteps";
	/// <summary>
	/// Chuck's footsteps and bounce cues sit here, away from the Chuck section, under a heading
	/// that appears again a few entries below.
	/// </summary>
	public const string k_ChuckBirdBounce				= "ChuckBirdBounce";

	public const string k_LevelCompleteWhoosh			= "LevelCompleteWhoosh";

	//
	// Weather
	//

	public const string k_Thunder						= "Thunder";
	public const string k_RainLoop						= "RainLoop";

	//
	// Ambient loops and atmospherics
	//

	public const string k_PigPilotDropTaunt				= "PigPilotDropTaunt";
	public const string k_PigPlaneFlyingOneshot			= "PigPlaneFlyingOneshot";
	public const string k_MightyEagleFlyingOneshot		= "MightyEagleFlyingOneshot";

	//
	// Pig Generic
	//
	public const string k_PigGenericHit					= "PigGenericHit";
	public const string k_PigGenericDestroyed			= "PigGenericDestroyed";
	public const string k_PigGenericIdle				= "PigGenericIdle";
	/// <summary>
	/// Three idle variants are stored as separate values: "PigGenericIdle", "PigGenericIdleWounded"
	/// and "PigGenericIdleWoundedMore".
	/// </summary>
	public const string k_PigGenericIdleWounded			= "PigGenericIdleWounded";
	public const string k_PigGenericIdleWoundedMore		= "PigGenericIdleWoundedMore";


	//
	// Rebuild Village
	//

	public const string k_BuildHouse	= "BuildHouse";

	//
	// Collect Feature
	//

	public const string k_CollectReady 		=  "CollectReady";

	//
	//	Background
	//

	public const string k_TransitionWoosh 	= "TransitionWoosh";
	public const string k_LevelCardStar   	= "LevelCardStar";
	public const string k_StarBling1		= "StarBling1";
	public const string k_StarBling2		= "StarBling2";
	public const string k_StarBling3		= "StarBling3";

	//
	//	Zapper
	//
	public const string k_ZapparAward  = "ZapparAward";
	public const string k_ZapparAwardImpact  = "ZapparAwardImpact";

	/// <summary>
	/// The MB_ entries are the only identifiers with an underscore after the prefix, and the values
	/// keep it, so k_MB_BuyKeys is "MB_BuyKeys".
	/// </summary>
	public const string k_MB_BuyKeys	= "MB_BuyKeys";
	public const string k_MB_BuyBoard			= "MB_BuyBoard";
	public const string k_MB_NoMoreKeys	= "MB_NoMoreKeys";
	public const string k_MB_Onscreen	= "MB_Onscreen";
	public const string k_MB_Explode	= "MB_Explode";
	public const string k_MB_Key			= "MB_Key";
	public const string k_MB_Select			= "MB_Select";

    //
    // Menu
    //
    public const string k_MenuOff   =  "MenuOff";
    public const string k_MenuOn    =  "MenuOn";

    public const string k_MissingAudioSound =  "MissingAudioSound"; 

	//
	// Ambient loops
	//

	public const string k_AmbienceGeneral 		= "AmbienceGeneral";
	public const string k_AmbienceLightWaves 	= "AmbienceLightWaves";
	
	/// <summary>
	/// There are two music sets. The Level-prefixed ones here cover Beach, Jungle, Mountain, Town,
	/// Courtyard, Castle and Social. The unprefixed ones under End game add Village and PigVillage.
	/// For example, k_LevelBeachMusic is "LevelBeachMusic" while k_BeachMusic is "BeachMusic".
	/// </summary>
	public const string k_LevelBeachMusic 		= "LevelBeachMusic";
	public const string k_LevelJungleMusic 		= "LevelJungleMusic";
	public const string k_LevelMountainMusic 	= "LevelMountainMusic";
	public const string k_LevelTownMusic 		= "LevelTownMusic";
	public const string k_LevelCourtyardMusic 	= "LevelCourtyardMusic";
	public const string k_LevelCastleMusic 		= "LevelCastleMusic";
	public const string k_LevelSocialMusic 		= "LevelSocialMusic";

	//
	// Story
	//

	public const string k_Collect       = "Collect";

	//
	// End game
	//
	public const string k_VillageMusic 	= "VillageMusic";
	public const string k_BeachMusic 	= "BeachMusic";
	public const string k_JungleMusic 	= "JungleMusic";
	public const string k_MountainMusic = "MountainMusic";
	public const string k_PigVillageMusic = "PigVillageMusic";
	public const string k_TownMusic 	= "TownMusic";
	public const string k_CourtyardMusic = "CourtyardMusic";
	public const string k_CastleMusic 	= "CastleMusic";
	public const string k_SocialMusic 	= "SocialMusic";

	//
	//	UI
	//

	public const string k_CloseUI  		= "CloseUI";
	public const string k_ToggleOn  	= "ToggleOn";

	public const string k_PremiumPurchase  	= "PremiumPurchase";

	public const string k_ContinueButton  	= "ContinueButton";
	public const string k_EnergyUsed 		= "EnergyUsed";

	//
	// Wheel of Fortune Screen
	//
	public const string k_WoFCrosswinds 	= "WoFCrosswinds";
    public const string k_WoFTNT 			= "WoFTNT";
    public const string k_WoFNone 			= "WoFNone";
    public const string k_WoFMystery 		= "WoFMystery";

	public const string k_ScoreCountLoop 	= "ScoreCountLoop";

    public const string k_WheelAnimSeq		= "WheelAnimSeq";

    //
    // Social Screen
    //
    public const string k_PlaySoc 			= "PlaySoc";
    public const string k_SocToMB			= "SocToMB";
    public const string k_DeLaSoulTrack		= "DeLaSoulTrack";
    public const string k_SCGift		    = "SCGift";
    public const string k_SCBarLoop 		= "SCBarLoop";

    /// <summary>
    /// k_Select ("Select") and k_MB_Select ("MB_Select") are distinct values.
    /// </summary>
    public const string k_Select			= "Select";
}
