/*
 * Converts each score raised by the sibling ScoreGiver into XP currency for the current
 * launchable's bird type, scaled by the level's score multiplier. It subscribes in Start and
 * unsubscribes in OnDestroy.
 */
using UnityEngine;

[RequireComponent(typeof(ScoreGiver))]
public class XpGiver : MonoBehaviour
{
	private ScoreGiver m_scoreGiver;

	/// <summary>
	/// Stays 1 until the score system reports its first multiplier change.
	/// </summary>
	private int m_multiplier = 1;

	void Start()
	{
		m_scoreGiver = GetComponent<ScoreGiver>();

		m_scoreGiver.OnScore += AwardXp;
		SceneSingleton<LevelScoreSystem>.GetInstance().OnMultiplierChanged += OnMultiplierChanged;
	}

	void OnMultiplierChanged(int in_oldMultiplier, int in_newMultiplier)
	{
		m_multiplier = in_newMultiplier;
	}

	void AwardXp(LevelScoreSystem.ScoreEffects in_scoreInfo)
	{
		// With Score 50 and multiplier 3 this awards 150 XP; with IgnoreMultiplier set it awards
		// 50.
		int multiplier = in_scoreInfo.IgnoreMultiplier ? 1 : m_multiplier;

		int songCoins = in_scoreInfo.Score*multiplier;

		//Add xp of the currentLaunchable's bird type.
		Maybe<GameObject> currLaunchable = SceneSingleton<LauncherSystem>.GetInstance().GetCurrentLaunchable();
		// With no current launchable, no XP is awarded and only a warning is logged.
		if ( currLaunchable.HasValue() )
		{
			BirdTypes.Birds birdType = BirdTypes.GetBirdTypeFromString( currLaunchable.GetValue().name );
			InventoryItemType xpCurrency = BirdTypes.GetBirdTypeAsXpCurrency( birdType);

			SceneSingleton<StagingInventory>.GetInstance().GetStorage().AddItem( xpCurrency, songCoins, in_withholdFromDisplay: true );
		}
		else
		{
			LogUtils.WarningLog( string.Format( "{0}::AwardXp - no currentLaunchable found", GetType () ) );
		}



	}

	void OnDestroy()
	{
		if (SceneSingleton<LevelScoreSystem>.GetInstance () != null)
		{
			SceneSingleton<LevelScoreSystem>.GetInstance().OnMultiplierChanged -= OnMultiplierChanged;
		}
		if( m_scoreGiver != null )
		{
			m_scoreGiver.OnScore -= AwardXp;

			m_scoreGiver = null;
		}
	}
}
