/// <summary>
/// What a Wheel of Fortune spin lands on. The values index WoFController's outcome sprites, so the
/// order must stay NONE, WIND, RANDOM, TNT.
/// </summary>
public class WoFOutcome
{
	public enum OutcomeType
	{
		NONE,
		WIND,
		RANDOM,
		TNT
	}
}
