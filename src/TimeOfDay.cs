/// <summary>
/// Phase of the map's day cycle; ThemeTimeOfDaySystem alternates between the two.
/// </summary>
public enum TimeOfDay
{
	DAY,
	NIGHT
}
