using System;
using System.Text;

public static class StringUtils
{
	private const string k_ellipsis = "...";

	/// <summary>
	/// Unit names for days, hours, minutes and seconds, largest first: short, medium and long
	/// (singular and plural) forms.
	/// </summary>
	private static readonly string[] k_shortUnits = { "d", "h", "m", "s" };
	private static readonly string[] k_mediumUnits = { " d", " hr", " min", " sec" };
	private static readonly string[] k_longUnits = { " day", " hour", " minute", " second" };
	private static readonly string[] k_longUnitsPlural = { " days", " hours", " minutes", " seconds" };

	public static void Clear(StringBuilder in_builder)
	{
		in_builder.Length = 0;
	}

	/// <summary>
	/// Text longer than the limit is cut and ends in "...", keeping the result within the limit;
	/// "Angry Bird Fan Club" with a limit of 10 gives "Angry B...".
	/// </summary>
	public static string EnforceCharacterLimit(string in_text, int in_characterLimit)
	{
		if (in_text == null || in_characterLimit <= 0 || in_text.Length <= in_characterLimit)
		{
			return in_text;
		}
		if (in_characterLimit <= k_ellipsis.Length)
		{
			return in_text.Substring(0, in_characterLimit);
		}
		return in_text.Substring(0, in_characterLimit - k_ellipsis.Length) + k_ellipsis;
	}

	/// <summary>
	/// A countdown clock, whole seconds rounded down: 3725 gives "01:02:05", and a day or more
	/// adds a day count, so 93784 gives "1d 02:03:04". Negative times show as "00:00:00".
	/// </summary>
	public static string GetFormattedTimeString(double in_seconds)
	{
		long totalSeconds = (long)Math.Floor(Math.Max(0.0, in_seconds));
		long days = totalSeconds / 86400;
		string clock = string.Format("{0:00}:{1:00}:{2:00}", (totalSeconds / 3600) % 24, (totalSeconds / 60) % 60, totalSeconds % 60);
		return days > 0 ? days + "d " + clock : clock;
	}

	/// <summary>
	/// Medium form with in_fidelity units from the largest non-zero one: 3725 with fidelity 2
	/// gives "1 hr 2 min". Zero units inside that span are left out. Zero or less gives "".
	/// </summary>
	public static string GetFormattedTimeStringWithFidelity(double in_seconds, int in_fidelity)
	{
		return FormatWithFidelity(in_seconds, in_fidelity, k_mediumUnits, k_mediumUnits);
	}

	/// <summary>
	/// Long form, as GetFormattedTimeStringWithFidelity: 3725 with fidelity 2 gives
	/// "1 hour 2 minutes", and 90000 with fidelity 1 gives "1 day".
	/// </summary>
	public static string GetLongFormattedTimeStringWithFidelity(double in_seconds, int in_fidelity)
	{
		return FormatWithFidelity(in_seconds, in_fidelity, k_longUnits, k_longUnitsPlural);
	}

	/// <summary>
	/// Short form, as GetFormattedTimeStringWithFidelity: 3725 gives "1h 2m", 45 gives "45s".
	/// </summary>
	public static string GetShortFormattedTimeStringWithFidelity(double in_seconds, int in_fidelity = 2)
	{
		return FormatWithFidelity(in_seconds, in_fidelity, k_shortUnits, k_shortUnits);
	}

	/// <summary>
	/// Whole days while a day or more is left ("3 days", "1 day"), then the countdown clock of
	/// GetFormattedTimeString.
	/// </summary>
	public static string GetTimeStringInDays(double in_seconds)
	{
		long days = (long)Math.Floor(Math.Max(0.0, in_seconds) / 86400.0);
		if (days > 0)
		{
			return days + (days == 1 ? k_longUnits[0] : k_longUnitsPlural[0]);
		}
		return GetFormattedTimeString(in_seconds);
	}

	/// <summary>
	/// Rounds up to whole seconds, so a countdown shows "1 sec" rather than nothing in its last
	/// second.
	/// </summary>
	private static string FormatWithFidelity(double in_seconds, int in_fidelity, string[] in_units, string[] in_pluralUnits)
	{
		long totalSeconds = (long)Math.Ceiling(in_seconds);
		if (totalSeconds <= 0)
		{
			return string.Empty;
		}

		long[] amounts = { totalSeconds / 86400, (totalSeconds / 3600) % 24, (totalSeconds / 60) % 60, totalSeconds % 60 };
		int first = 0;
		while (amounts[first] == 0)
		{
			++first;
		}

		StringBuilder builder = new StringBuilder();
		int last = Math.Min(amounts.Length, first + Math.Max(1, in_fidelity));
		for (int i = first; i < last; ++i)
		{
			if (amounts[i] == 0)
			{
				continue;
			}
			if (builder.Length > 0)
			{
				builder.Append(" ");
			}
			builder.Append(amounts[i]).Append(amounts[i] == 1 ? in_units[i] : in_pluralUnits[i]);
		}
		return builder.ToString();
	}
}
