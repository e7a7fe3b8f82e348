/*
 * Holds the strings "month", "day", "days" and "year" as constants, plus a Months enum numbered
 * JANUARY = 1 to DECEMBER = 12, with TOTAL = 13.
 */
using UnityEngine;

public static class DateTimeUtils
{
	public const string k_monthInjectionString	=	"month";
	public const string k_dayInjectionString	=	"day";
	public const string k_daysInjectionString	=	"days";
	public const string k_yearInjectionString 	= 	"year";

	public enum Months
	{
		JANUARY = 1,
		FEBRUARY,
		MARCH,
		APRIL,
		MAY,
		JUNE,
		JULY,
		AUGUST,
		SEPTEMBER,
		OCTOBER,
		NOVEMBER,
		DECEMBER,
		TOTAL
	};
}
