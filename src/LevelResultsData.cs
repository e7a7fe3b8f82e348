/// <summary>
/// Figures shared by the screens that show a level's result.
/// </summary>
public static class LevelResultsData
{
	/// <summary>
	/// Stars a level can award.
	/// </summary>
	public const int MAX_RANK = 3;
}
