/*
 * Declares enums naming lucky drop kinds and a single mail kind.
 */
using UnityEngine;

public enum LuckyDropType
{
    PREMIUM_CURRENCY,
    RANDOM,
    SOCIAL_CURRENCY,
    TNT,
    TOY_CRATE,
    /// <summary>
    /// TOTAL is 5, the count of drop kinds above it.
    /// </summary>
    TOTAL
}

public enum MailType
{
    MAIL
}
