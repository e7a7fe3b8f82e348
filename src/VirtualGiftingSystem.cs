using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lets the made-up participants of the active social challenge send the player a gift, at most
/// one per participant every k_hoursBetweenGifts. The last gift time of each participant is kept
/// in PlayerPrefs.
/// </summary>
public class VirtualGiftingSystem : AppSingleton<VirtualGiftingSystem>
{
    private const string k_lastGiftPrefsKeyPrefix = "VirtualGiftLastSent_";
    private const double k_hoursBetweenGifts = 24.0;

    public void TryAwardFakeParticipantGifts()
    {
        SocialChallengeSystem socialChallengeSystem = AppSingleton<SocialChallengeSystem>.GetInstance();
        if (socialChallengeSystem == null || !socialChallengeSystem.IsChallengeActive())
        {
            return;
        }

        Maybe<string> accountId = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();
        if (!accountId.HasValue())
        {
            return;
        }

        DateTime now = DateTime.UtcNow;
        List<string> fakeParticipants = socialChallengeSystem.GetFakeParticipants();
        for (int i = 0; i < fakeParticipants.Count; ++i)
        {
            string prefsKey = k_lastGiftPrefsKeyPrefix + fakeParticipants[i];
            long lastGiftTicks;
            long.TryParse(PlayerPrefs.GetString(prefsKey, "0"), out lastGiftTicks);

            if ((now - new DateTime(Math.Max(lastGiftTicks, 0L), DateTimeKind.Utc)).TotalHours >= k_hoursBetweenGifts)
            {
                AppSingleton<GiftingSystem>.GetInstance().SendGift(accountId.GetValue(), SocialChallengeSystem.k_fakeName, GiftingSystem.GiftingMessage.Specification.GENERIC);
                PlayerPrefs.SetString(prefsKey, now.Ticks.ToString());
            }
        }

        PlayerPrefs.Save();
    }
}
