/*
 * Game-wide tuning constants. Squared speeds are kept beside their plain forms so comparisons can
 * skip a square root: 0.25² = 0.0625 and 1.5² = 2.25.
 */
using UnityEngine;

public static class GameConstants
{
	/// <summary>
	/// 25 is 5 squared, so compare it against squared speeds, not plain ones.
	/// </summary>
	public const float k_birdMinCollisionSpeedSqrd = 25.0f;
	public const float k_rageDuration = 3.0f;

	public const string k_appStoreUrl = "https://play.google.com/store/apps/details?id=com.cytavik.popcorn";
	public const string k_deLaSoulTrackStoreUrl = "https://play.google.com/store/music/album/De_La_Soul_Action?id=Bdyeom6rmzt4v3yawnq6zvwyn2y&hl=en_GB";

	public const int k_numberRanks = 3;

    // Movement values
    public const float k_minMovementSpeed = 0.25f;
    public const float k_minMovementSpeedSqrd = 0.0625f;

    // Threshold values for the move state
    public const float k_speedHardBrakeThreshold = 1.5f;
    public const float k_speedSqrHardBrakeThreshold = 2.25f;

	public const float k_launchDeadZoneRadius = 1f;

	public const float k_groundHeight = 0f;
}
