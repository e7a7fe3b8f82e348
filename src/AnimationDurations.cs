/// <summary>
/// Clips Animation durations in seconds.
/// </summary>
public static class AnimationDurations
{
	/// <summary>
	/// Bomb_LowpolyModelWithMaterials_anim
	/// </summary>
	public const float k_BombLow_Celebrate01       = 1.066667F;
	/// <summary>
	/// Every value here is a C# const float, so the compiler copies the number into each place that
	/// reads it. After a value is edited, every assembly that uses it must be rebuilt, or it keeps
	/// the old duration.
	/// </summary>
	public const float k_BombLow_Celebrate02       = 2.733334F;
	/// <summary>
	/// Bomb's Celebrate02 is its longest celebrate clip at 2.733334 s. A wait that used
	/// Celebrate01's 1.066667 s for it would end after about 39 percent of the clip (1.066667 /
	/// 2.733334 ≈ 0.39).
	/// </summary>
	public const float k_BombLow_Celebrate03       = 2.666667F;
	public const float k_BombLow_Celebrate04       = 1.066667F;
	public const float k_BombLow_Celebrate05       = 2.133333F;
	/// <summary>
	/// Many short clips in all four bird groups share 0.5333334 s. In this class 1.066667 is twice
	/// that value and 2.133333 is four times it, within float rounding (2 × 0.5333334 = 1.0666668).
	/// </summary>
	public const float k_BombLow_Sprint01          = 0.5333334F;
	/// <summary>
	/// Bomb has two level-failed clips of different lengths, 2.133333 s and 1.6 s. Any wait for the
	/// failure sequence therefore depends on which of the two is played.
	/// </summary>
	public const float k_BombLow_LevelFailed01     = 2.133333F;
	public const float k_BombLow_LevelFailed02     = 1.600000F;
	public const float k_BombLow_RageTravel        = 0.5333334F;
	/// <summary>
	/// Bomb and Red share an Exhausted length of 2.333333 s, while Chuck and Terence use 2.133333
	/// s. The same name does not mean the same duration across birds.
	/// </summary>
	public const float k_BombLow_Exhausted         = 2.333333F;
	public const float k_BombLow_PoleSwing01       = 0.5333334F;
	/// <summary>
	/// Bomb's CannonFly01 and CannonInside01 are both 0.5 s. The other pairs differ: Chuck is
	/// 0.5333334 and 0.7, Red is 0.5 and 0.6666667, Terence is 0.5333334 and 0.7. Cannon timing
	/// must be read per bird.
	/// </summary>
	public const float k_BombLow_CannonFly01       = 0.5000000F;
	public const float k_BombLow_CannonInside01    = 0.5000000F;
	/// <summary>
	/// RageStart and four numbered rage idles exist for each bird. For Bomb, RageStart (1.466667 s)
	/// followed by RageIdle01 (3.2 s) comes to 4.666667 s.
	/// </summary>
	public const float k_BombLow_RageIdle01        = 3.200000F;
	public const float k_BombLow_RageIdle02        = 2.833333F;
	public const float k_BombLow_RageIdle03        = 2.333333F;
	public const float k_BombLow_RageIdle04        = 2.133333F;
	public const float k_BombLow_RageStart         = 1.466667F;
	/// <summary>
	/// BargeRight, BargeForward and BargeLeft are 0.5333334 s in each of the four bird groups.
	/// Barge direction never changes the duration here.
	/// </summary>
	public const float k_BombLow_BargeRight        = 0.5333334F;
	public const float k_BombLow_BargeForward      = 0.5333334F;
	public const float k_BombLow_BargeLeft         = 0.5333334F;
	/// <summary>
	/// ShuffleRight and ShuffleLeft are 1.066667 s for every bird group, so either side can share
	/// one wait value.
	/// </summary>
	public const float k_BombLow_ShuffleRight      = 1.066667F;
	public const float k_BombLow_ShuffleLeft       = 1.066667F;
	public const float k_BombLow_Jog01             = 0.5333334F;
	/// <summary>
	/// RunStop is 0.8333334 s in all four bird groups.
	/// </summary>
	public const float k_BombLow_RunStop           = 0.8333334F;
	/// <summary>
	/// Bomb's ReviveMe is 1.333333 s, longer than the 1.066667 s used by Chuck, Red and Terence.
	/// </summary>
	public const float k_BombLow_ReviveMe          = 1.333333F;
	public const float k_BombLow_Sticky            = 1.066667F;
	/// <summary>
	/// Bomb's name reads SuperBouncer, while Chuck, Red and Terence use SuperBounce. Code written
	/// against one bird's names needs the other spelling here; the value is 0.5333334 s in all
	/// four.
	/// </summary>
	public const float k_BombLow_SuperBouncer      = 0.5333334F;
	/// <summary>
	/// The four gifting clips follow one pattern for each bird group: the sent clip is 1.6 s and
	/// the sent-idle, display-idle and display clips are 1.066667 s each.
	/// </summary>
	public const float k_BombLow_GiftingSentIdle   = 1.066667F;
	public const float k_BombLow_GiftingSent       = 1.600000F;
	public const float k_BombLow_GiftingDisplayIdle= 1.066667F;
	public const float k_BombLow_GiftingDisplay    = 1.066667F;
	public const float k_BombLow_DestroyDestructable01 = 0.5333334F;
	public const float k_BombLow_RunDeathStare     = 0.5333334F;
	/// <summary>
	/// Only Bomb and Red have blink variants of the happy and sad runs. Chuck and Terence have
	/// plain RunHappy and RunSad with no 01 suffix.
	/// </summary>
	public const float k_BombLow_RunHappyBlink01   = 0.5333334F;
	public const float k_BombLow_RunHappy01        = 0.5333334F;
	public const float k_BombLow_RunSadBlink       = 0.5333334F;
	public const float k_BombLow_RunSad            = 0.5333334F; 
	/// <summary>
	/// StandUp differs for each bird: Bomb 2.0 s, Chuck 1.833333 s, Red 2.666667 s, Terence 3.0 s.
	/// Terence's is 1.5 times Bomb's.
	/// </summary>
	public const float k_BombLow_StandUp           = 2.0f;
	/// <summary>
	/// EnteringJump01 and the recover clip are 1.0 s each for every bird, and the celebrate-entry
	/// clip is 1.4 s. Played one after another, the three take 3.4 s.
	/// </summary>
	public const float k_BombLow_EnteringJump01    = 1.0f;
	public const float k_BombLow_EnteringRecover01 = 1.0f;
	public const float k_BombLow_CelebrateEntry    = 1.4f;
	/// <summary>
	/// SloMoSuccess01 and SloMoMiss01 are 0.5333334 s for all four birds.
	/// </summary>
	public const float k_BombLow_SloMoSuccess01    = 0.5333334F;
	public const float k_BombLow_SloMoMiss01       = 0.5333334F;

	/// <summary>
	/// Chuck_LowpolyModel_anim
	/// </summary>
	public const float k_ChuckLow_Sprint           = 0.5333334F;
	public const float k_ChuckLow_LevelFailed01    = 2.133333F;
	/// <summary>
	/// Chuck's LevelFailed02 is 1.933334 s, against Bomb's 1.6 s for the clip of the same name.
	/// </summary>
	public const float k_ChuckLow_LevelFailed02    = 1.933334F;
	public const float k_ChuckLow_Celebrate01      = 1.066667F;
	/// <summary>
	/// Chuck's Celebrate02 and Celebrate03 (1.366667 s and 1.466667 s) are much shorter than Bomb's
	/// (2.733334 s and 2.666667 s). Celebrate01, 04 and 05 match Bomb's.
	/// </summary>
	public const float k_ChuckLow_Celebrate02      = 1.366667F;
	public const float k_ChuckLow_Celebrate03      = 1.466667F;
	public const float k_ChuckLow_Celebrate04      = 1.066667F;
	public const float k_ChuckLow_Celebrate05      = 2.133333F;
	public const float k_ChuckLow_Exhausted        = 2.133333F;
	public const float k_ChuckLow_CannonFly01      = 0.5333334F;
	/// <summary>
	/// Chuck's CannonInside01 at 0.7 s is longer than its CannonFly01 at 0.5333334 s.
	/// </summary>
	public const float k_ChuckLow_CannonInside01   = 0.7000000F;
	public const float k_ChuckLow_PoleSwing01      = 0.5333334F;
	public const float k_ChuckLow_RageTravel       = 0.5333334F;
	public const float k_ChuckLow_RageIdle01       = 3.200000F;
	public const float k_ChuckLow_RageIdle02       = 2.400000F;
	/// <summary>
	/// RageIdle04 is declared before RageIdle03 here. Declaration order has no effect on consts,
	/// and both are 2.133333 s.
	/// </summary>
	public const float k_ChuckLow_RageIdle04       = 2.133333F;
	public const float k_ChuckLow_RageIdle03       = 2.133333F;
	/// <summary>
	/// With Chuck's shorter RageStart, RageStart plus RageIdle01 comes to 4.333334 s (1.133334 +
	/// 3.2), 0.333333 s less than Bomb's pair.
	/// </summary>
	public const float k_ChuckLow_RageStart        = 1.133334F;
	public const float k_ChuckLow_BargeForward     = 0.5333334F;
	public const float k_ChuckLow_BargeLeft        = 0.5333334F;
	public const float k_ChuckLow_BargeRight       = 0.5333334F;
	public const float k_ChuckLow_ShuffleRight     = 1.066667F;
	public const float k_ChuckLow_ShuffleLeft      = 1.066667F;
	public const float k_ChuckLow_Jog01            = 0.5333334F;
	public const float k_ChuckLow_RunStop          = 0.8333334F;
	public const float k_ChuckLow_ReviveMe         = 1.066667F;
	public const float k_ChuckLow_SuperBounce      = 0.5333334F;
	public const float k_ChuckLow_Sticky           = 1.066667F;
	public const float k_ChuckLow_GiftingSentIdle  = 1.066667F;
	public const float k_ChuckLow_GiftingDisplayIdle = 1.066667F;
	public const float k_ChuckLow_GiftingDisplay   = 1.066667F;
	/// <summary>
	/// This is 1.6 s, while the separate k_Gift_ChuckGiftingSent constant is 1.5 s. The two values
	/// are distinct, and using one in place of the other shifts a wait by 0.1 s.
	/// </summary>
	public const float k_ChuckLow_GiftingSent      = 1.6F;
	public const float k_ChuckLow_RunSad           = 0.5333334F;
	public const float k_ChuckLow_RunHappy         = 0.5333334F;
	public const float k_ChuckLow_RunDeathStare    = 0.5333334F;
	public const float k_ChuckLow_DestroyDestructable01 = 0.5333334F;
	public const float k_ChuckLow_StandUp          = 1.833333F;
	public const float k_ChuckLow_EnteringJump01   = 1.0f;
	public const float k_ChuckLow_EnteringRecover01= 1.0f;
	public const float k_ChuckLow_CelebrateEntry   = 1.4f;
	public const float k_ChuckLow_SloMoSuccess01   = 0.5333334F;
	public const float k_ChuckLow_SloMoMiss01      = 0.5333334F;

	/// <summary>
	/// Red_LowpolyModel_anim
	/// </summary>
	public const float k_RedLow_Celebrate01       = 1.066667F;
	/// <summary>
	/// Red's Celebrate02 is 2.0 s and its Celebrate03 is 1.166667 s, unlike the other birds' values
	/// for the same indexes.
	/// </summary>
	public const float k_RedLow_Celebrate02       = 2.000000F;
	public const float k_RedLow_Celebrate03       = 1.166667F;
	public const float k_RedLow_Celebrate04       = 1.066667F;
	public const float k_RedLow_Celebrate05		  = 2.133333F;
	public const float k_RedLow_Sprint            = 0.5333334F;
	public const float k_RedLow_LevelFailed01     = 2.133333F;
	/// <summary>
	/// At 2.766667 s, Red's LevelFailed02 is the longest second level-failed clip of the four birds
	/// (Bomb 1.6, Chuck 1.933334, Terence 2.666667).
	/// </summary>
	public const float k_RedLow_LevelFailed02     = 2.766667F;
	public const float k_RedLow_Exhausted         = 2.333333F;
	public const float k_RedLow_RageTravel        = 0.5333334F;
	public const float k_RedLow_PoleSwing01       = 0.5333334F;
	public const float k_RedLow_CannonInside01    = 0.6666667F;
	public const float k_RedLow_CannonFly01       = 0.5000000F;
	/// <summary>
	/// Red's RageIdle01 through RageIdle03 are all 3.2 s, and only RageIdle04 is shorter at
	/// 2.133333 s.
	/// </summary>
	public const float k_RedLow_RageIdle01        = 3.200000F;
	public const float k_RedLow_RageIdle02        = 3.200000F;
	public const float k_RedLow_RageIdle03        = 3.200000F;
	public const float k_RedLow_RageIdle04        = 2.133333F;
	public const float k_RedLow_RageStart         = 1.466667F;
	public const float k_RedLow_BargeRight        = 0.5333334F;
	public const float k_RedLow_BargeForward      = 0.5333334F;
	public const float k_RedLow_BargeLeft         = 0.5333334F;
	public const float k_RedLow_ShuffleRight      = 1.066667F;
	public const float k_RedLow_ShuffleLeft       = 1.066667F;
	public const float k_RedLow_RunStop           = 0.8333334F;
	public const float k_RedLow_Jog01             = 0.5333334F;
	public const float k_RedLow_ReviveMe          = 1.066667F;
	public const float k_RedLow_SuperBounce       = 0.5333334F;
	public const float k_RedLow_Sticky            = 1.066667F;
	public const float k_RedLow_GiftingDisplay    = 1.066667F;
	public const float k_RedLow_GiftingSent       = 1.6F;
	public const float k_RedLow_GiftingSentIdle   = 1.066667F;
	public const float k_RedLow_GiftingDisplayIdle= 1.066667F;
	public const float k_RedLow_DestroyDestructable01 = 0.5333334F;
	public const float k_RedLow_RunDeathStare     = 0.5333334F;
	public const float k_RedLow_RunHappyBlink01   = 0.5333334F;
	public const float k_RedLow_RunHappy01        = 0.5333334F;
	public const float k_RedLow_RunSadBlink       = 0.5333334F;
	public const float k_RedLow_RunSad            = 0.5333334F;
	/// <summary>
	/// Red's StandUp is 2.666667 s.
	/// </summary>
	public const float k_RedLow_StandUp           = 2.666667F;
	public const float k_RedLow_EnteringJump01    = 1.0F;
	/// <summary>
	/// Red's name spells EnteringRecovery01, while Bomb, Chuck and Terence use EnteringRecover01.
	/// The value is the same 1.0 s.
	/// </summary>
	public const float k_RedLow_EnteringRecovery01= 1.0F;
	public const float k_RedLow_CelebrateEntry    = 1.4F;
	public const float k_RedLow_SloMoMiss01       = 0.5333334F;
	public const float k_RedLow_SloMoSuccess01    = 0.5333334F;

	/// <summary>
	/// Terence_LowpolyModel_anim
	/// </summary>
	public const float k_TerenceLow_Celebrate01    = 1.066667F;
	public const float k_TerenceLow_Celebrate02    = 2.033333F;
	public const float k_TerenceLow_Celebrate03    = 1.933334F;
	public const float k_TerenceLow_Celebrate04    = 1.066667F;
	/// <summary>
	/// Terence's Celebrate05 is 3.0 s. The other three birds use 2.133333 s for Celebrate05.
	/// </summary>
	public const float k_TerenceLow_Celebrate05    = 3.000000F;
	public const float k_TerenceLow_Sprint         = 0.5333334F;
	/// <summary>
	/// Terence's first level-failed constant has no 01 suffix, unlike the LevelFailed01 names of
	/// Bomb, Chuck and Red. The value is the same 2.133333 s.
	/// </summary>
	public const float k_TerenceLow_LevelFailed    = 2.133333F;
	public const float k_TerenceLow_LevelFailed02  = 2.666667F;
	public const float k_TerenceLow_Exhausted      = 2.133333F;
	public const float k_TerenceLow_RageTravel     = 0.5333334F;
	public const float k_TerenceLow_PoleSwing01    = 0.5333334F;
	public const float k_TerenceLow_CannonInside01 = 0.7000000F;
	public const float k_TerenceLow_CannonFly01    = 0.5333334F;
	/// <summary>
	/// Terence's RageStart is 1.1 s. Followed by RageIdle01's 3.2 s, the pair takes 4.3 s.
	/// </summary>
	public const float k_TerenceLow_RageStart      = 1.100000F;
	public const float k_TerenceLow_RageIdle01     = 3.200000F;
	public const float k_TerenceLow_RageIdle02     = 2.266667F;
	public const float k_TerenceLow_RageIdle03     = 2.366667F;
	public const float k_TerenceLow_RageIdle04     = 2.133333F;
	public const float k_TerenceLow_BargeRight     = 0.5333334F;
	public const float k_TerenceLow_BargeForward   = 0.5333334F;
	public const float k_TerenceLow_BargeLeft      = 0.5333334F;
	public const float k_TerenceLow_ShuffleRight   = 1.066667F;
	public const float k_TerenceLow_ShuffleLeft    = 1.066667F;
	public const float k_TerenceLow_Jog01          = 0.5333334F;
	public const float k_TerenceLow_RunStop        = 0.8333334F;
	public const float k_TerenceLow_ReviveMe       = 1.066667F;
	public const float k_TerenceLow_SuperBounce    = 0.5333334F;
	public const float k_TerenceLow_Sticky         = 1.066667F;
	public const float k_TerenceLow_GiftingDisplay = 1.066667F;
	public const float k_TerenceLow_GiftingSent    = 1.600000F;
	public const float k_TerenceLow_GiftingSentIdle= 1.066667F;
	public const float k_TerenceLow_GiftingDisplayIdle = 1.066667F;
	public const float k_TerenceLow_DestroyDestructable01 = 0.5333334F;
	public const float k_TerenceLow_RunDeathStare  = 0.5333334F;
	public const float k_TerenceLow_RunSad         = 0.5333334F; 
	public const float k_TerenceLow_RunHappy       = 0.5333334F;
	/// <summary>
	/// At 3.0 s, Terence's StandUp is the longest of the four birds.
	/// </summary>
	public const float k_TerenceLow_StandUp        = 3.000000F;
	public const float k_TerenceLow_EnteringRecover01 = 1.0f;
	public const float k_TerenceLow_EnteringJump01 = 1.0f;
	/// <summary>
	/// Terence's name reads CelebrateEnter where the other birds use CelebrateEntry. The value is
	/// the same 1.4 s.
	/// </summary>
	public const float k_TerenceLow_CelebrateEnter = 1.4f;
	public const float k_TerenceLow_SloMoMiss01    = 0.5333334F;
	public const float k_TerenceLow_SloMoSuccess01 = 0.5333334F;

	/// <summary>
	/// Animation_SparkleAnimation 
	/// </summary>
	public const float k_Animation_SparkleAnimation= 0.4666667F; 

	/// <summary>
	/// MapBombMecanim_Bird
	/// </summary>
	public const float k_MapBombMecanim_MapAttract01= 2.333333F;
	/// <summary>
	/// On the map Bomb's MapAttract01 (2.333333 s) runs longer than its MapIdle01 and MapAttract02,
	/// which are both 2.133333 s.
	/// </summary>
	public const float k_MapBombMecanim_MapAttract02= 2.133333F;
	public const float k_MapBombMecanim_MapIdle01   = 2.133333F;

	/// <summary>
	/// MapChuckMecanim_Bird
	/// </summary>
	public const float k_MapChuckMecanim_MapIdle01    = 2.133333F;
	public const float k_MapChuckMecanim_MapAttract02 = 2.500000F;
	/// <summary>
	/// Chuck's map MapAttract01 is 1.066667 s, less than half of its MapAttract02 at 2.5 s.
	/// </summary>
	public const float k_MapChuckMecanim_MapAttract01 = 1.066667F; 

	/// <summary>
	/// RedSagaMap_Bird
	/// </summary>
	public const float k_RedSagaMap_MapAttractAttention01 = 2.000000F;
	/// <summary>
	/// On the saga map Red's Arrive01 is 0.5 s and Depart01 is 0.2666667 s, so leaving takes just
	/// over half as long as arriving.
	/// </summary>
	public const float k_RedSagaMap_Arrive01 = 0.5000000F;
	public const float k_RedSagaMap_MapIdle01 = 2.666667F;
	public const float k_RedSagaMap_Depart01  = 0.2666667F;
	public const float k_RedSagaMap_MapIdle02 = 2.666667F;
	public const float k_RedSagaMap_MapIdle03 = 3.200000F;
	public const float k_RedSagaMap_MapAttractAttention02 = 2.333333F;
	public const float k_RedSagaMap_MapCongrats01 = 2.133333F;
	/// <summary>
	/// NoNewStars01 at 2.5 s is longer than MapCongrats01 at 2.133333 s.
	/// </summary>
	public const float k_RedSagaMap_NoNewStars01  = 2.500000F;


	/// <summary>
	/// LevelMarkerUnlocked_animation
	/// </summary>
	public const float k_LevelMarkerUnlocked_IdleOff  = 0.03333333F;
	/// <summary>
	/// SwitchOn takes 0.3333334 s and SwitchOff 0.2 s. The idle values sit near 0.0333 s, so a wait
	/// keyed to an idle ends almost at once.
	/// </summary>
	public const float k_LevelMarkerUnlocked_SwitchOn = 0.3333334F;
	public const float k_LevelMarkerUnlocked_SwitchOff= 0.2000000F;
	/// <summary>
	/// IdleOn and IdleOff differ only in the last float digits (0.03333336 against 0.03333333). For
	/// timing they are the same length.
	/// </summary>
	public const float k_LevelMarkerUnlocked_IdleOn   = 0.03333336F;

	/// <summary>
	/// LevelMarkerStar1_Animation
	/// </summary>
	public const float k_LevelMarkerStar1_ScaleUp      = 0.2000000F;
	public const float k_LevelMarkerStar1_IdleOff      = 0.03333334F;
	public const float k_LevelMarkerStar1_IdleOn       = 0.06666668F;

	/// <summary>
	/// LevelMarkerStar2_Animation
	/// </summary>
	public const float k_LevelMarkerStar2_ScaleUp      = 0.2666667F;
	/// <summary>
	/// Star ScaleUp grows with the star count: Star1 0.2 s, Star2 0.2666667 s, Star3 0.3333333 s.
	/// Each added star adds about 0.0666667 s.
	/// </summary>
	public const float k_LevelMarkerStar2_IdleOff      = 0.03333334F;
	public const float k_LevelMarkerStar2_IdleOn       = 0.06666666F;

	/// <summary>
	/// LevelMarkerStar3_Animation
	/// </summary>
	public const float k_LevelMarkerStar3_ScaleUp      = 0.3333333F;
	public const float k_LevelMarkerStar3_IdleOff      = 0.03333334F;
	/// <summary>
	/// Star3's IdleOn is 0.03333336 s, about half of the Star1 and Star2 IdleOn values (0.06666668
	/// and 0.06666666).
	/// </summary>
	public const float k_LevelMarkerStar3_IdleOn       = 0.03333336F;

	/// <summary>
	/// BossLevelMarkerUnlocked_animation
	/// </summary>
	public const float k_BossLevelMarkerUnlocked_idleoff = 0.03333333F;
	/// <summary>
	/// The boss marker's four values equal the regular unlocked marker's (0.03333333, 0.3333334,
	/// 0.2, 0.03333336). Its idle-off name is written in lowercase as idleoff.
	/// </summary>
	public const float k_BossLevelMarkerUnlocked_SwitchOn= 0.3333334F;
	public const float k_BossLevelMarkerUnlocked_SwitchOff= 0.200000F;
	public const float k_BossLevelMarkerUnlocked_IdleOn  = 0.03333336F;

	/// <summary>
	/// PigNemesisAnimController_anim
	/// </summary>
	public const float k_PigNemesisAnimController_MapIdle01    = 3.200000F;
	public const float k_PigNemesisAnimController_MapIdle02    = 2.133333F;
	public const float k_PigNemesisAnimController_MapIdle03    = 2.333333F;
	/// <summary>
	/// The nemesis pig's MapArrive is 0.5666667 s and its MapDepart 0.4 s. Playing MapFaint01 then
	/// MapFaintIdle01 takes 2.4 s (1.066667 + 1.333333).
	/// </summary>
	public const float k_PigNemesisAnimController_MapArrive    = 0.5666667F;
	public const float k_PigNemesisAnimController_MapFaintIdle01=1.333333F;
	public const float k_PigNemesisAnimController_MapFaint01   = 1.066667F;
	public const float k_PigNemesisAnimController_MapDepart    = 0.4000000F;
	public const float k_PigNemesisAnimController_MapCelebrate01=2.166667F;
	public const float k_PigNemesisAnimController_MapTaunt01   = 1.600000F;
	public const float k_PigNemesisAnimController_MapTaunt02   = 1.933333F;

	/// <summary>
	/// MapTerenceMecanim_Bird
	/// </summary>
	public const float k_MapTerenceMecanim_MapIdle01    = 2.133333F;
	/// <summary>
	/// Terence's three map clips are all 2.133333 s, unlike Bomb's and Chuck's, which vary between
	/// clips.
	/// </summary>
	public const float k_MapTerenceMecanim_MapAttract01 = 2.133333F;
	public const float k_MapTerenceMecanim_MapAttract02 = 2.133333F; 

	/// <summary>
	/// AmbientBounce
	/// </summary>
	public const float k_MysteryBoxBounce_AmbientBounce = 5.333333F;

	/// <summary>
	/// LargePig_anim
	/// </summary>
	public const float k_LargePig_WalkTaunt01      = 0.6666667F;
	/// <summary>
	/// LargePig and MediumPig hold identical values for every clip they share. A change to one does
	/// not carry over to the other, so both must be edited together if they are to stay equal.
	/// </summary>
	public const float k_LargePig_WalkFright01     = 0.6666667F;
	public const float k_LargePig_Fright01         = 1.600000F;
	public const float k_LargePig_Fright02         = 1.833333F;
	public const float k_LargePig_Taunt01          = 1.600000F;
	public const float k_LargePig_Taunt02          = 1.933333F;
	/// <summary>
	/// TurnRight180 at 0.1666667 s is shorter than TurnRight at 0.4333334 s, about 38 percent of
	/// it.
	/// </summary>
	public const float k_LargePig_TurnRight180     = 0.1666667F;
	public const float k_LargePig_TurnRight        = 0.4333334F;
	public const float k_LargePig_TurnLeft         = 0.4333334F;
	public const float k_LargePig_HitRight         = 1.066667F;
	public const float k_LargePig_HitLeft          = 1.066667F;
	public const float k_LargePig_HitFront         = 1.066667F;
	public const float k_LargePig_HitBehind        = 1.066667F;
	/// <summary>
	/// The LargePig DestroyHit names here read DestroyHit, while SmallPig uses DestroyedHit. Every
	/// hit and destroy clip for the large pig is 1.066667 s.
	/// </summary>
	public const float k_LargePig_DestroyHit       = 1.066667F;
	public const float k_LargePig_DestroyHitBehind = 1.066667F;
	public const float k_LargePig_DestroyHitFront  = 1.066667F;
	public const float k_LargePig_DestroyHitLeft   = 1.066667F;
	public const float k_LargePig_DestroyHitRight  = 1.066667F;
	public const float k_LargePig_FleeingIdle01    = 3.200000F;
	public const float k_LargePig_FleeingIdle02    = 3.200000F;

	/// <summary>
	/// MediumPig_anim
	/// </summary>
	public const float k_MediumPig_WalkTaunt01      = 0.6666667F;
	public const float k_MediumPig_WalkFright01     = 0.6666667F;
	public const float k_MediumPig_Fright01         = 1.600000F;
	public const float k_MediumPig_Fright02         = 1.833333F;
	public const float k_MediumPig_Taunt01          = 1.600000F;
	public const float k_MediumPig_Taunt02          = 1.933333F;
	public const float k_MediumPig_TurnRight180     = 0.1666667F;
	public const float k_MediumPig_TurnRight        = 0.4333334F;
	public const float k_MediumPig_TurnLeft         = 0.4333334F;
	public const float k_MediumPig_HitRight         = 1.066667F;
	public const float k_MediumPig_HitLeft          = 1.066667F;
	public const float k_MediumPig_HitFront         = 1.066667F;
	public const float k_MediumPig_HitBehind        = 1.066667F;
	public const float k_MediumPig_DestroyHit       = 1.066667F;
	public const float k_MediumPig_DestroyHitBehind = 1.066667F;
	public const float k_MediumPig_DestroyHitFront  = 1.066667F;
	public const float k_MediumPig_DestroyHitLeft   = 1.066667F;
	public const float k_MediumPig_DestroyHitRight  = 1.066667F;
	public const float k_MediumPig_FleeingIdle01    = 3.200000F;
	public const float k_MediumPig_FleeingIdle02    = 3.200000F;

	/// <summary>
	/// SmallPig_anim
	/// </summary>
	public const float k_SmallPig_Idle01            = 3.200000F;
	/// <summary>
	/// SmallPig has seven idles ranging from 2.066667 s (Idle03) to 3.2 s (Idle01, Idle06, Idle07).
	/// A wait for an idle must match the chosen index.
	/// </summary>
	public const float k_SmallPig_Idle02            = 2.133333F;
	public const float k_SmallPig_Idle03            = 2.066667F;
	public const float k_SmallPig_Idle04            = 2.133333F;
	public const float k_SmallPig_Idle05            = 2.133333F;
	public const float k_SmallPig_Idle06            = 3.200000F;
	public const float k_SmallPig_Idle07            = 3.200000F;
	public const float k_SmallPig_Walk01            = 0.6666667F;
	public const float k_SmallPig_WalkTaunt01       = 0.6666667F;
	public const float k_SmallPig_WalkFright01      = 0.6666667F;
	public const float k_SmallPig_Fright01          = 1.600000F;
	public const float k_SmallPig_Fright02          = 1.833333F;
	public const float k_SmallPig_Taunt01           = 1.600000F;
	public const float k_SmallPig_Taunt02           = 1.933333F;
	public const float k_SmallPig_TurnRight180      = 0.1666667F;
	public const float k_SmallPig_TurnRight         = 0.4333334F;
	public const float k_SmallPig_TurnLeft          = 0.4333334F;
	/// <summary>
	/// HitRight is the only SmallPig hit direction with a different length, 0.9 s against 1.066667
	/// s for left, front and behind.
	/// </summary>
	public const float k_SmallPig_HitRight          = 0.9000000F;
	public const float k_SmallPig_HitLeft           = 1.066667F;
	public const float k_SmallPig_HitFront          = 1.066667F;
	public const float k_SmallPig_HitBehind         = 1.066667F;
	public const float k_SmallPig_DestroyedHit      = 1.066667F;
	public const float k_SmallPig_DestroyedHitBehind= 1.066667F;
	public const float k_SmallPig_DestroyedHitFront = 1.066667F;
	public const float k_SmallPig_DestroyedHitLeft  = 1.066667F;
	public const float k_SmallPig_DestroyedHitRight = 1.066667F;
	public const float k_SmallPig_FleeingIdle01     = 3.200000F;
	public const float k_SmallPig_FleeingIdle02     = 3.200000F;

	/// <summary>
	/// AimlinePowerUpCollectableAnimator
	/// </summary>
	public const float k_AimlinePowerUpCollectableAnimator_Take_001 = 2.666667F;

	/// <summary>
	/// BouncePowerUpCollectableAnimator
	/// </summary>
	public const float k_BouncePowerUpCollectableAnimator_Take_001 = 2.666667F;

	/// <summary>
	/// IcePowerUpCollectableAnimator
	/// </summary>
	public const float k_IcePowerUpCollectableAnimator_Take_001 = 2.666667F;

	/// <summary>
	/// StickyPowerUpCollectableAnimator
	/// </summary>
	public const float k_StickyPowerUpCollectableAnimator_Take_001 = 2.666667F;

	/// <summary>
	/// WarpPowerUpCollectableAnimator
	/// </summary>
	public const float k_WarpPowerUpCollectableAnimator_Take_001 = 2.666667F;

	/// <summary>
	/// BirdPlane_idle
	/// </summary>
	public const float k_BirdPlane_idle = 3.333333F;

	/// <summary>
	/// PiggyPlane_Idle01
	/// </summary>
	public const float k_PiggyPlane_Idle01 = 3.333333F;

	/// <summary>
	/// LevelCardAnimationController_Anim
	/// </summary>
	public const float k_LevelCardAnimationController_React = 0.06666667F;
	/// <summary>
	/// React is 0.06666667 s, about a ninth of Turn's 0.6 s.
	/// </summary>
	public const float k_LevelCardAnimationController_Turn  = 0.6000000F;

	/// <summary>
	/// WoFBirdAnimController_anim
	/// </summary>
	public const float k_WoFBirdAnimController_BirdSpin = 6.766667F;
	/// <summary>
	/// BirdSpin (6.766667 s) is the longest value in this class. Played one after the other, spin
	/// and jump take about 12.0 s (6.766667 + 5.233334 = 12.000001).
	/// </summary>
	public const float k_WoFBirdAnimController_BirdJump = 5.233334F;

	/// <summary>
	/// Star001AnimController_anim
	/// </summary>
	public const float k_Star001AnimController_StartHold = 0.03333334F;
	public const float k_Star001AnimController_In        = 0.4000000F;
	/// <summary>
	/// For Star001, StartHold, In and EndHold sum to about 0.466875 s (0.03333334 + 0.4 +
	/// 0.03354171).
	/// </summary>
	public const float k_Star001AnimController_EndHold   = 0.03354171F;

	/// <summary>
	/// Star002AnimController_anim
	/// </summary>
	public const float k_Star002AnimController_StartHold = 0.03333334F;
	public const float k_Star002AnimController_EndHold   = 0.03354171F;
	/// <summary>
	/// Star002's In is 0.4666667 s, longer than Star001's 0.4 s. With the same holds, its total is
	/// about 0.533542 s.
	/// </summary>
	public const float k_Star002AnimController_In        = 0.4666667f;

	/// <summary>
	/// Star003AnimController_anim
	/// </summary>
	public const float k_Star003AnimController_EndHold   = 0.03354171f;
	public const float k_Star003AnimController_In        = 0.4666667f;
	/// <summary>
	/// Star003 has the same three values as Star002, declared in a different order. Declaration
	/// order does not matter for consts.
	/// </summary>
	public const float k_Star003AnimController_StartHold = 0.03333334f;

	/// <summary>
	/// WoFWheelAnimController_anim
	/// </summary>
	public const float k_WoFWheelAnimController_WheelAnimation = 1.333333F;

	/// <summary>
	/// ArenaBeachEndCap_Take_001
	/// </summary>
	public const float k_ArenaBeachEndCap_Take_001 = 2.666667F;

	/// <summary>
	/// ArenaBeachTransition_Take_001
	/// </summary>
	public const float k_ArenaBeachTransition_Take_001 = 2.666667F;

	/// <summary>
	/// ArenaBeachWithDoor_Take_001
	/// </summary>
	public const float k_ArenaBeachWithDoor_Ambient = 2.666667F;
	/// <summary>
	/// The beach arena with a door uses 2.666667 s for Ambient, WindRight and WindLeft alike.
	/// </summary>
	public const float k_ArenaBeachWithDoor_WindRight = 2.666667F;
	public const float k_ArenaBeachWithDoor_WindLeft = 2.666667F;

	/// <summary>
	/// AnimatorBeachDoors_Take_001
	/// </summary>
	public const float k_AnimatorBeachDoors_Open = 0.6666667F;
	/// <summary>
	/// The beach doors open and close in 0.6666667 s each, the same as the jungle, mountain and
	/// social doors.
	/// </summary>
	public const float k_AnimatorBeachDoors_Close = 0.6666667F;

	/// <summary>
	/// DoorLockAnimator_Take_001
	/// </summary>
	public const float k_DoorLockAnimator_Take_001 = 1.0F;

	/// <summary>
	/// ArenaBeachWithoutDoor_Take_001
	/// </summary>
	public const float k_ArenaBeachWithoutDoor_Ambient = 2.666667F;
	public const float k_ArenaBeachWithoutDoor_WindRight = 2.666667F;
	public const float k_ArenaBeachWithoutDoor_WindLeft = 2.666667F;

	/// <summary>
	/// CollectibleStaticController_anim
	/// </summary>
	public const float k_CollectibleStaticController_Anim = 1.333333F;
	/// <summary>
	/// Each of the static, patrolling and roaming collectible controllers has a main clip of
	/// 1.333333 s and a collection clip of 1.0 s.
	/// </summary>
	public const float k_CollectibleStaticController_collectionAnim = 1.000000F;

	/// <summary>
	/// CollectiblePatrollingController_anim
	/// </summary>
	public const float k_CollectiblePatrollingController_Anim = 1.333333F;
	public const float k_CollectiblePatrollingController_collectionAnim = 1.000000F;
	
	/// <summary>
	/// CollectibleRoamingController_anim
	/// </summary>
	public const float k_CollectibleRoamingController_Anim = 1.333333F;
	public const float k_CollectibleRoamingController_collectionAnim = 1.000000F;

	/// <summary>
	/// CollectibleFleeingController_anim
	/// </summary>
	public const float k_CollectibleFleeingController_Anim = 1.333333F;
	/// <summary>
	/// The fleeing collectible has a run-away clip of 1.333333 s where the other collectible
	/// controllers have their collection clip.
	/// </summary>
	public const float k_CollectibleFleeingController_AnimRunAway = 1.333333F;

	/// <summary>
	/// FetchCollectableController_anim
	/// </summary>
	public const float k_FetchCollectableController_Sad = 1.166667F;
	/// <summary>
	/// Happy is 1.0 s and Sad is 1.166667 s, so the two outcomes need different waits.
	/// </summary>
	public const float k_FetchCollectableController_Happy = 1.000000F;

	/// <summary>
	/// EggsWithLegsAnimationController
	/// </summary>
	public const float k_EggsWithLegsAnimationController_idle_state01 = 2.666667F;
	public const float k_EggsWithLegsAnimationController_idle_state02 = 2.633334F;
	public const float k_EggsWithLegsAnimationController_walk_state_01 = 0.8000001F;
	/// <summary>
	/// flee_state01 (0.4000006 s) and flee_state02 (0.4 s) differ by 0.0000006 s, so in practice
	/// the two flee clips are the same length. Both walk states are 0.8000001 s.
	/// </summary>
	public const float k_EggsWithLegsAnimationController_flee_state01 = 0.4000006F;
	/// <summary>
	/// The hit clip is 0.6666675 s, slightly above the 0.6666667 used elsewhere in this class.
	/// </summary>
	public const float k_EggsWithLegsAnimationController_hit = 0.6666675F;
	public const float k_EggsWithLegsAnimationController_flee_state02 = 0.4000000F;
	public const float k_EggsWithLegsAnimationController_walk_state_02 = 0.8000001F;

	/// <summary>
	/// PopUp_anim
	/// </summary>
	public const float k_PopUp_BackDown = 0.3333335F;
	/// <summary>
	/// BackDown plus JumpToVisible comes to about 0.8 s (0.3333335 + 0.4666667). ShowingIdleLoop
	/// adds 0.7 s per pass.
	/// </summary>
	public const float k_PopUp_JumpToVisible = 0.4666667F;
	public const float k_PopUp_ShowingIdleLoop = 0.7000000F;
	
	/// <summary>
	/// ShieldedPoliceBird_WF_anim
	/// </summary>
	public const float k_ShieldedPoliceBird_RelaxedIdle01	= 1.166667F;
	public const float k_ShieldedPoliceBird_RelaxedIdle02	= 2.333333F;
	public const float k_ShieldedPoliceBird_RelaxedIdle03	= 2.0000000F;
	public const float k_ShieldedPoliceBird_BraceIdle01		= 1.0000000F;
	/// <summary>
	/// BraceHit01 (0.6666667 s) is shorter than RelaxedHit01 (1.0 s), while both destroyed clips
	/// and both shuffle clips are 0.6666667 s.
	/// </summary>
	public const float k_ShieldedPoliceBird_BraceHit01		= 0.6666667F;
	public const float k_ShieldedPoliceBird_RelaxedHit01		= 1.0000000F;
	public const float k_ShieldedPoliceBird_RelaxedDestroyed	= 0.6666667F;
	public const float k_ShieldedPoliceBird_BraceDestroyed	= 0.6666667F;
	public const float k_ShieldedPoliceBird_RelaxedShuffle	= 0.6666667F;
	public const float k_ShieldedPoliceBird_BraceShuffle	= 0.6666667F;
	public const float k_ShieldedPoliceBird_RelaxedIntoBrace	= 0.4000000F;
	/// <summary>
	/// The relaxed-to-brace and brace-to-relaxed transitions are both about 0.4 s (0.4 and
	/// 0.4000001), so either direction can use one value.
	/// </summary>
	public const float k_ShieldedPoliceBird_BraceIntoRelaxed	= 0.4000001F;

	/// <summary>
	/// Shouter_anim
	/// </summary>
	public const float k_Shouter_idle = 3.333333F;
	/// <summary>
	/// The shouter's blast is 2.166667 s, shorter than its 3.333333 s idle.
	/// </summary>
	public const float k_Shouter_blast = 2.166667F;

	/// <summary>
	/// Totem__anim
	/// </summary>
	public const float k_Totem__drop_01 = 0.7666667F;
	/// <summary>
	/// The 0.7666667 s drop length is shared by Totem, TotemPig and TotemPigEgg.
	/// </summary>
	public const float k_Totem__Idle = 2.666667F;

	/// <summary>
	/// TotemPig_anim
	/// </summary>
	public const float k_TotemPig_drop_01 = 0.7666667F;
	/// <summary>
	/// TotemPig's Egg_CollectionAnim is 0.6333334 s. TotemPigEgg's similarly named
	/// Egg_collectionAnim is 1.833333 s, so the two are not interchangeable.
	/// </summary>
	public const float k_TotemPig_Egg_CollectionAnim = 0.6333334F;
	public const float k_TotemPig_Idle01 = 2.666667F;
	public const float k_TotemPig_Idle02 = 2.666667F;
	public const float k_TotemPig_Idle03 = 2.666667F;

	/// <summary>
	/// TotemPigEgg_anim
	/// </summary>
	public const float k_TotemPigEgg_Idle01 = 2.666667F;
	public const float k_TotemPigEgg_Idle02 = 2.666667F;
	public const float k_TotemPigEgg_Idle03 = 2.666667F;
	public const float k_TotemPigEgg_drop01 = 0.7666667F;
	/// <summary>
	/// At 1.833333 s, this egg collection clip is nearly three times TotemPig's 0.6333334 s clip of
	/// a similar name.
	/// </summary>
	public const float k_TotemPigEgg_Egg_collectionAnim = 1.833333F;

	/// <summary>
	/// ArenaCastleWithDoor_Take_001
	/// </summary>
	public const float k_AnimatorCastleDoors_Open = 1.333333F;
	/// <summary>
	/// The castle doors open and close in 1.333333 s each, twice the 0.6666667 s of the beach,
	/// jungle, mountain and social doors.
	/// </summary>
	public const float k_AnimatorCastleDoors_close = 1.333333F;

	/// <summary>
	/// ArenaCourtyardEndCap_Take_001
	/// </summary>
	public const float k_ArenaCourtyardEndCap_AmbientAnim = 1.333333F;

	/// <summary>
	/// ArenaCourtyardTransition_Take_001
	/// </summary>
	public const float k_ArenaCourtyardTransition_AmbientAnim = 2.000000F;

	/// <summary>
	/// AnimatorCourtyardDoors_Take_001
	/// </summary>
	public const float k_AnimatorCourtyardDoors_OpenAnim = 1.333333F;
	/// <summary>
	/// The courtyard door's second clip is named OpenClose, and it shares OpenAnim's 1.333333 s.
	/// </summary>
	public const float k_AnimatorCourtyardDoors_OpenClose = 1.333333F;

	/// <summary>
	/// ArenaCourtyardWithDoor_Take_001
	/// </summary>
	public const float k_ArenaCourtyardWithDoor_AmbientAnim = 1.333333F;

	/// <summary>
	/// ArenaCourtyardWithoutDoor_Take_001
	/// </summary>
	public const float k_ArenaCourtyardWithoutDoor_Ambient_anim = 1.333333F;

	/// <summary>
	/// ArenaJungleEndCap_Take_001
	/// </summary>
	public const float k_ArenaJungleEndCap_Take_001 = 2.666667F;

	/// <summary>
	/// ArenaJungleTransition_Take_001
	/// </summary>
	public const float k_ArenaJungleTransition_Take_001 = 2.666667F;

	/// <summary>
	/// AnimatorJungleDoors_Take_001
	/// </summary>
	public const float k_AnimatorJungleDoors_Open = 0.6666667F;
	public const float k_AnimatorJungleDoors_Close = 0.6666667F;

	/// <summary>
	/// ArenaJungleWithDoor_Take_001
	/// </summary>
	public const float k_ArenaJungleWithDoor_Ambient = 2.666667F;
	public const float k_ArenaJungleWithDoor_WindLeft = 2.666667F;
	public const float k_ArenaJungleWithDoor_WindRight = 2.666667F;

	/// <summary>
	/// ArenaJungleWithoutDoor_Take_001
	/// </summary>
	public const float k_ArenaJungleWithoutDoor_Ambient = 2.666667F;
	public const float k_ArenaJungleWithoutDoor_WindLeft = 2.666667F;
	public const float k_ArenaJungleWithoutDoor_WindRight = 2.666667F;

	/// <summary>
	/// Gift_TerenceGiftingSent
	/// </summary>
	public const float k_Gift_TerenceGiftingSent = 1.6F;

	/// <summary>
	/// Gift_TerenceGiftingDisplayIdle
	/// </summary>
	public const float k_Gift_TerenceGiftingDisplayIdle = 1.066667F;

	/// <summary>
	/// Gift_TerenceGiftingDisplay
	/// </summary>
	public const float k_Gift_TerenceGiftingDisplay = 1.066667F;

	/// <summary>
	/// Gift_RedGiftingSent
	/// </summary>
	public const float k_Gift_RedGiftingSent = 1.6F;

	/// <summary>
	/// Gift_RedGiftingDisplayIdle
	/// </summary>
	public const float k_Gift_RedGiftingDisplayIdle = 1.066667F;

	/// <summary>
	/// Gift_RedGiftingDisplay
	/// </summary>
	public const float k_Gift_RedGiftingDisplay = 1.066667F;

	/// <summary>
	/// Gift_ChuckGiftingSent
	/// </summary>
	public const float k_Gift_ChuckGiftingSent = 1.5F;

	/// <summary>
	/// Gift_ChuckGiftingDisplay
	/// </summary>
	public const float k_Gift_ChuckGiftingDisplay = 1.066667F;

	/// <summary>
	/// Gift_ChuckGiftingDisplayIdle
	/// </summary>
	public const float k_Gift_ChuckGiftingDisplayIdle = 1.066667F;

	/// <summary>
	/// Gift_BombGiftingSent
	/// </summary>
	public const float k_Gift_BombGiftingSent = 1.6F;

	/// <summary>
	/// Gift_BombGiftingDisplayIdle
	/// </summary>
	public const float k_Gift_BombGiftingDisplayIdle = 1.066667F;

	/// <summary>
	/// Gift_BombGiftingDisplay
	/// </summary>
	public const float k_Gift_BombGiftingDisplay = 1.066667F;

	/// <summary>
	/// BouncerController
	/// </summary>
	public const float k_BouncerController_Unhit = 1.5F;
	/// <summary>
	/// The bouncer's Hit clip is 0.7333333 s, about half of its 1.5 s Unhit clip.
	/// </summary>
	public const float k_BouncerController_Hit = 0.7333333F;

	/// <summary>
	/// PremiumCollectableAnimator_Take_001
	/// </summary>
	public const float k_PremiumCollectableAnimator_Take_001 = 2.666667F;

	/// <summary>
	/// FanA
	/// </summary>
	public const float k_FanA_Take_001 = 0.6666667F;

	/// <summary>
	/// Fruit_Grow
	/// </summary>
	public const float k_Fruit_Grow = 2.5F;

	/// <summary>
	/// Portal_Take_001
	/// </summary>
	public const float k_Portal_Take_001 = 3.333333F;

	/// <summary>
	/// ArenaMountainEndCap_Take_001
	/// </summary>
	public const float k_ArenaMountainEndCap_Take_001 = 2.666667F;

	/// <summary>
	/// ArenaMountainTransition_Take_001
	/// </summary>
	public const float k_ArenaMountainTransition_Take_001 = 2.666667F;

	/// <summary>
	/// AnimatorMountainDoors_Take_001
	/// </summary>
	public const float k_AnimatorMountainDoors_Open = 0.6666667F;
	public const float k_AnimatorMountainDoors_Close = 0.6666667F;

	/// <summary>
	/// ArenaMountainWithDoor_Take_001
	/// </summary>
	public const float k_ArenaMountainWithDoor_Ambient = 2.666667F;
	public const float k_ArenaMountainWithDoor_WindLeft = 2.666667F;
	/// <summary>
	/// The mountain arena with a door uses 2.666667 s for Ambient, WindLeft and WindRight alike,
	/// matching the beach and jungle arenas.
	/// </summary>
	public const float k_ArenaMountainWithDoor_WindRight = 2.666667F;

	/// <summary>
	/// ArenaMountainWithoutDoor_Take_001
	/// </summary>
	public const float k_ArenaMountainWithoutDoor_Ambient = 2.666667F;
	public const float k_ArenaMountainWithoutDoor_WindLeft = 2.666667F;
	public const float k_ArenaMountainWithoutDoor_WindRight = 2.666667F;

	/// <summary>
	/// PopPig_anim
	/// </summary>
	public const float k_PopPig_JumpDown = 0.6666667F;
	public const float k_PopPig_JumpUp = 0.5F;
	public const float k_PopPig_Idle01 = 0.6666667F;
	/// <summary>
	/// Hidden is 0.03333342 s, so a wait on it ends almost at once. JumpUp (0.5 s) followed by
	/// JumpDown (0.6666667 s) takes about 1.166667 s.
	/// </summary>
	public const float k_PopPig_Hidden = 0.03333342F;

	/// <summary>
	/// ShieldedPig_anim
	/// </summary>
	public const float k_ShieldedPig_RelaxedIdle01 = 1.066667F;
	public const float k_ShieldedPig_RelaxedIdle02 = 3.2000000F;
	public const float k_ShieldedPig_RelaxedIdle03 = 2.133333F;
	public const float k_ShieldedPig_BraceIdle01 = 1.066667F;
	/// <summary>
	/// ShieldedPig's BraceHit01 is 0.5 s and its RelaxedHit01 is 0.8333334 s, both shorter than the
	/// police bird's 0.6666667 s and 1.0 s.
	/// </summary>
	public const float k_ShieldedPig_BraceHit01 = 0.5F;
	public const float k_ShieldedPig_RelaxedHit01 = 0.8333334F;
	public const float k_ShieldedPig_RelaxedDestroyed01 = 0.6666667F;
	public const float k_ShieldedPig_BraceDestroyed01 = 0.6666667F;
	public const float k_ShieldedPig_RelaxedShuffle01 = 0.6666667F;
	public const float k_ShieldedPig_BraceShuffle01 = 0.6666667F;
	public const float k_ShieldedPig_RelaxedToBrace01 = 0.4000000F;
	/// <summary>
	/// Both shielded-pig transitions are 0.4 s, matching the police bird's transitions.
	/// </summary>
	public const float k_ShieldedPig_BraceIdleToRelaxed = 0.4000000F;

	/// <summary>
	/// ShouterPig_anim
	/// </summary>
	public const float k_ShouterPig_Idle01 = 2.000000F;
	public const float k_ShouterPig_Idle02 = 2.000000F;
	public const float k_ShouterPig_PlaySax01 = 1.833333F;
	/// <summary>
	/// The shouter pig's Destroyed clip is 1.066667 s, and PlaySax01 is 1.833333 s.
	/// </summary>
	public const float k_ShouterPig_Destroyed = 1.066667F;

	/// <summary>
	/// Piggy_Fan_animation
	/// </summary>
	public const float k_Piggy_Fan_animation = 0.6666667F;


	/// <summary>
	/// FatPig_anim
	/// </summary>
	public const float k_FatPig_IdleBlink01 = 0.6666667F;
	public const float k_FatPig_Idle01 = 0.6666667F;
	public const float k_FatPig_Kicked = 0.5F;
	public const float k_FatPig_InHoleImpact = 0.3333333F;
	/// <summary>
	/// InHole is 5.333333 s, the same as the mystery box bounce. Played after InHoleImpact, the
	/// pair takes about 5.666666 s (0.3333333 + 5.333333).
	/// </summary>
	public const float k_FatPig_InHole = 5.333333F;

	/// <summary>
	/// CameraRailDefault
	/// </summary>
	public const float k_CameraRailDefault_CameraMapFullAnim = 1.500000F;

	/// <summary>
	/// CameraRailSegment2
	/// </summary>
	public const float k_CameraRailSegment2_CameraMapAnim = 1.500000F;

	/// <summary>
	/// CameraRailVillage
	/// </summary>
	public const float k_CameraRailVillage_CameraVillageMapAnim = 1.426667F;

	/// <summary>
	/// AnimatorSocialDoors_Take_001
	/// </summary>
	public const float k_AnimatorSocialDoors_Open = 0.6666667F;
	/// <summary>
	/// The social doors open and close in 0.6666667 s each.
	/// </summary>
	public const float k_AnimatorSocialDoors_Close = 0.6666667F;

	/// <summary>
	/// ArenaTownEndCap_Take_001
	/// </summary>
	public const float k_ArenaTownEndCap_AmbientAnim = 2.666667F;

	/// <summary>
	/// AnimatorTownDoors_Take_001
	/// </summary>
	public const float k_AnimatorPigDoors_open = 1.333333F;
	/// <summary>
	/// The pig doors open and close in 1.333333 s each, matching the castle and courtyard doors
	/// rather than the 0.6666667 s doors.
	/// </summary>
	public const float k_AnimatorPigDoors_close = 1.333333F;
}
