/// <summary>
/// Names the analytics events the game can report and, in AnalyticsParams, the short string keys
/// that label values attached to those events. Nothing here sends or stores data: other code
/// combines them, with an enum member choosing the event and key strings naming its fields. The
/// enum members take implicit values from 0 in declaration order, so TOTAL comes out as 71, the
/// number of members before it. Inserting a member anywhere but just before TOTAL renumbers every
/// later member, which matters wherever those numbers are stored or compared.
/// </summary>
public enum AnalyticMicroEvents
{
	LEVEL_FAILED,
	COLLISION,
	RAGE_FIRED,
	COLLECT,
	BIRD_EXHAUSTED,
	CHANGE_BIRD,
	ROOM_COMPLETE,
	ROOM_FAILED,
	BIRD_FIRED,
	LEVEL_COMPLETE,
	LEVEL_CANCELLED,
	SESSION_START,
	IAP_PURCHASED,
	LEVEL_STARTED,
	AD_VIEW,
	MYSTERY_BOX_OPEN,
	WOF_OUTCOME,
	DIGIMARC_EVENT_RECEIVED,
	DIGIMARC_TUTORIAL_PROGRESS,
	DIGIMARC_PERMISSIONS_RESPONSE,
	DIFFICULTY_ADJUSTED,	
	LAUNCHED_FROM_NOTIFICATION,
	SESSION_END,
	POWERUP_USED,
	ROOM_STARTED,
	ZAPPAR_EVENT_RECEIVED,
	ZAPPAR_MARKER_DETECTION,
	REVIVE,
	STORE_VISIT,
	FACEBOOK_LOGIN,
	MYSTERY_BOX_STARTED,
	IN_CANNON,
	ON_SWINGPOLE,
	NEXT_SHOT_STARTED,
	DESTROYED,
	ISLAND_UNLOCKED,
	ISLAND_SELECTED,
	MOVIE_MAGIC_TUTORIAL_STARTED,
	ENERGY_RESTOCK_UI_RESTOCKED,
	ENERGY_RESTOCK_UI_CANCELLED,
	KEYS_RESTOCKED,
	BIRD_REVIVE_UI_REVIVED,
	BIRD_REVIVE_UI_CANCELLED,
	TUTORIAL_STARTED,
	TUTORIAL_FINISHED,
	TUTORIAL_CANCELLED,
	BIRD_LOADED,
	NOTIFICATION_PROMPT_SHOWN,
	GOLDEN_MYSTERY_BOX_OPENED,
	PAUSE_SCREEN_CLOSED_RESUME,
	PAUSE_SCREEN_CLOSED_RESTART,
	PAUSE_SCREEN_CLOSED_RESIGN,
	LEVEL_SELECTED,
	GIFT_RECEIVED,
	GIFT_SENT,
	ENERGY_TIMER_AWARDED,
	VILLAGE_BUTTON_MAP_PRESSED,
	OFFER_BUTTON_PRESSED,
	POWERUP_COLLECTED,
	POWERUP_TOKEN_COLLECTED,
	REBUILDER_ACTIVATED,
	PIG_POPPED,
	AIMLINE_USED,
	WARP_USED,
	STICKY_USED,
	SUPER_BOUNCE_USED,
	ICE_WAND_USED,
	BIRD_REVIVE_AD_REVIVED,
	BIRD_XP_GAINED,
	BIRD_XP_LEVEL_UP,
	POWERUP_PURCHASED,
	/// <summary>
	/// Arrays or loops sized by TOTAL cover every event only while new members are added above this
	/// line.
	/// </summary>
	TOTAL
}

/// <summary>
/// Every field is const, so its string is compiled into each caller; a changed value reaches a
/// caller only when that caller is rebuilt. Renaming a field leaves the key itself untouched, while
/// editing the string changes the label the value carries.
/// </summary>
public static class AnalyticsParams
{
	//for SESSION_START
	public const string k_userId="userId";
	public const string k_timestamp="time";
	public const string k_facebookLogin="fb";
	public const string k_birdLevelProgress="bcProg";
	public const string k_piggyLevelProgress="pcProg";
	public const string k_difficultyBand="diffId";
	public const string k_assistanceTier="assist";
	public const string k_hardCurrencyBalance="hcBal";
	public const string k_softCurrencyBalance="scBal";
	public const string k_energyBalance="enBal";
	
	//for SESSION_END
	public const string k_sessionDuration="ssnDur";
	public const string k_currentUIScreen="curUi";
	public const string k_previousUIScreen="fromUi";
	/// <summary>
	/// The sc prefix here is also used by the soft-currency keys scBal and scDel, so only the full
	/// string tells these apart.
	/// </summary>
	public const string k_socialLevel="scLvl";
	public const string k_socialChallengeProgress="scProg";
	
	public const string k_sessionId="ssnId";
	
	/// <summary>
	/// Each powerup keeps one letter across the balance, progress and delta keys: aimline A, sticky
	/// B, warp C, icewand D and bouncy E.
	/// </summary>
	public const string k_aimlinePowerupBalance="pwrA";
	public const string k_stickyPowerupBalance="pwrB";
	public const string k_warpPowerupBalance="pwrC";
	public const string k_icewandPowerupBalance="pwrD";
	public const string k_bouncyPowerupBalance="pwrE";
	
	public const string k_currentGameLevel="curLvl";
	public const string k_island="islandId";
	public const string k_currentLevelId="curLvlId";
	public const string k_gameplayResult="result";
	public const string k_currentLevelRoom="curLvlRm";
	public const string k_shotScore="brdSc";
	public const string k_rages="rgInsts";
	public const string k_wofResult="wofOut";
	
	public const string k_mysteryBoxInitialKeys="mbIntKeys";
	
	/// <summary>
	/// Progress keys put the same letters after pPrg; the bouncy entry is named
	/// k_bouncyPowerupRequires but its string follows the same pattern as the other four.
	/// </summary>
	public const string k_aimlinePowerupProgress="pPrgA";
	public const string k_stickyPowerupProgress="pPrgB";
	public const string k_warpPowerupProgress="pPrgC";
	public const string k_icewandPowerupProgress="pPrgD";
	public const string k_bouncyPowerupRequires="pPrgE";
	
	/// <summary>
	/// Delta keys are the balance keys with a trailing d, so pwrA becomes pwrAd.
	/// </summary>
	public const string k_aimlinePowerupDelta="pwrAd";
	public const string k_stickyPowerupDelta="pwrBd";
	public const string k_warpPowerupDelta="pwrCd";
	public const string k_icewandPowerupDelta="pwrDd";
	public const string k_bouncyPowerupDelta="pwrEd";
	
	public const string k_iapId="iapId";
	public const string k_softCurrencyDelta="scDel";
	public const string k_hardCurrencyDelta="hcDel";
	public const string k_continuesUsed="cnUsed";
	public const string k_energyDelta="enDel";
	
	public const string k_mysteryBoxItemCount="mbCnt";
	public const string k_action="act";
	public const string k_roomObjectivesComplete="rmObjCmp";
	public const string k_roomObjectivesRemaining="rmObjRem";
	public const string k_powerupsUsed="curPwr";
	public const string k_levelDuration="lvlDur";
	public const string k_itemType="item";
	public const string k_currentBird="curBrd";
	public const string k_previousBird="prvBird";
	public const string k_score="score";
	public const string k_birdsUsed="birds";
	public const string k_stars="stars";
	public const string k_firstTime="firstTime";
	public const string k_notificationId="notif";
	public const string k_roomDuration="rmDur";
	public const string k_roomsRemaining="rmRem";
	public const string k_roomsComplete="rmCmp";
	public const string k_amount="amnt";
	public const string k_mysteryBoxKeys="mbKeys";
	/// <summary>
	/// X and Y are separate keys, so a location travels as two values rather than one combined
	/// field.
	/// </summary>
	public const string k_locationX="xLoc";
	public const string k_locationY="yLoc";
	/// <summary>
	/// Dir and Stt begin with a capital letter, unlike most keys here; code matching keys by exact
	/// string must use this casing.
	/// </summary>
	public const string k_direction="Dir";
	public const string k_state="Stt";
	public const string k_bounces="bncs";
	public const string k_speed="speed";
	public const string k_object="obj";
	public const string k_distanceTravelled="dists";
	public const string k_tutorialStep="tutStep";
	public const string k_globalContinuesUsed="glblCnt";
	public const string k_attempts="atmpts";
	public const string k_attemptsToComplete="atmptComp";
	public const string k_socialChallengeId="scId";
	public const string k_pauseAction="pauseAct";
	public const string k_previousDifficulty="prevDiff";
	public const string k_sessionInterval="ssnInt";
	public const string k_socialChallengeScore="scScr";
	public const string k_socialChallengeTarget="scTrgt";
	public const string k_senderId="sndrId";
	public const string k_recipientId="recpId";
	public const string k_giftId="gftId";
	
	public const string k_birdsRemaining="brdsRem";
	/// <summary>
	/// The field name and its string differ, so records carry extrBrds for what this code calls
	/// extra moves.
	/// </summary>
	public const string k_extraMoves="extrBrds";
	
	public const string k_zapparExperienceId="zapExId";
	public const string k_zapparPostInstall="zapInstl";
	
	public const string k_testGroup="testGrp";
	
	// For DigiMarc
	public const string k_dmMsgReceived="digId";
	public const string k_dmButtonPress="dm_tutBtn";
	
	// For Bird XP
	public const string k_birdXpGained="birdXpDel";
	public const string k_birdXpLevel="birdXpLvl";
	
	// For powerup respin
	public const string k_wasRespun="respin";
	public const string k_respinCost="rspCst";
}
