/*
 * Tests social XP ranks, their save and pull across two PlayerXP instances, and how a conflict
 * between two saved records is resolved. The constructor loads the XP tables, builds the online
 * systems and hands in a social challenge save whose team holds the local account, so rank-ups can
 * be read back from that participant. CreatePulledPlayerXP creates a fresh PlayerXP and pulls it,
 * asserting that the pull's callback ran before the call returned.
 */
using UnityEngine;
using Xunit;

public class PlayerXPTests : MetaTest
{
    public PlayerXPTests()
    {
        SocialXPEconomyMetadata.Load();
        CreateOnlineSystems();
        // A challenge the local player is on, as its pulled save holds it: rank-ups are written to the participant.
        Create("SocialChallengeSystem", typeof(SocialChallengeSystem));
        SocialChallengeSaveData challenge = new SocialChallengeSaveData();
        // The participant is keyed by the signed-in account id, which GetParticipant looks up
        // later.
        challenge.PublicData.AddNewTeamMember(new SocialChallengeParticipant(AccountId(), "Me", 1, 1, true));
        // The save is serialised to JSON and passed to the pull success handler.
        AppSingleton<SocialChallengeSystem>.GetInstance().OnPullSuccess(JsonUtils.SerialiseDataToJson(challenge, false));
    }

    private static string AccountId()
    {
        return AppSingleton<LocalUserSystem>.GetInstance().GetAccountId().GetValue();
    }

    private static PlayerXP CreatePulledPlayerXP()
    {
        Create("PlayerXP", typeof(PlayerXP));
        EngineLoop.Tick(0.02f);
        PlayerXP playerXP = AppSingleton<PlayerXP>.GetInstance();
        bool pulled = false;
        playerXP.Pull(() => pulled = true);
        // The pull must complete within the call; if the callback came later, this assert would
        // fail.
        Assert.True(pulled);
        return playerXP;
    }

    [Fact]
    public void XPCarriesOverRanksIsSavedAndPulledBackNextSession()
    {
        PlayerXP playerXP = CreatePulledPlayerXP();
        // A new player needs the first threshold (10) for rank 1.
        playerXP.AwardSocialXP(5);
        Assert.Equal(0, playerXP.GetCurrentSocialRank());
        // 5 more reaches rank 1 exactly; 25 then passes rank 2 (20) with 5 of 40 towards rank 3.
        playerXP.AwardSocialXP(5);
        Assert.Equal(1, playerXP.GetCurrentSocialRank());
        playerXP.AwardSocialXP(25);
        Assert.Equal(2, playerXP.GetCurrentSocialRank());
        // 35 is everything awarded so far: 5 + 5 + 25.
        Assert.Equal(35, playerXP.PointsToBeAwarded);
        Assert.Equal(2, AppSingleton<SocialChallengeSystem>.GetInstance().GetParticipant(AccountId()).SocialRank);
        // Saved before the object is destroyed, so the next instance pulls rank 2 back.
        playerXP.Save();

        // Unity's Destroy takes effect at the end of the frame, so a tick passes before the new
        // PlayerXP is created.
        Object.Destroy(playerXP.gameObject);
        EngineLoop.Tick(0.02f);
        PlayerXP next = CreatePulledPlayerXP();
        Assert.NotSame(playerXP, next);
        Assert.Equal(2, next.GetCurrentSocialRank());
        // 35 more: 35 of 40 still to go, so rank 3 comes with the 35th and leaves nothing over.
        next.AwardSocialXP(34);
        Assert.Equal(2, next.GetCurrentSocialRank());
        next.AwardSocialXP(1);
        Assert.Equal(3, next.GetCurrentSocialRank());
        // The total XP for rank 3 is the sum of the thresholds 10, 20 and 40.
        Assert.Equal(10 + 20 + 40, next.GetTotalXpForRank(3));
    }

    [Fact]
    public void ConflictKeepsTheHigherRankThenTheOneCloserToTheNext()
    {
        PlayerXP playerXP = CreatePulledPlayerXP();
        // The higher CurrentRank wins whichever way round the records are passed; at equal rank
        // the smaller ToNextRank wins; an empty first record yields the second.
        string rank2 = "{\"CurrentRank\":2,\"ToNextRank\":30}";
        string rank1 = "{\"CurrentRank\":1,\"ToNextRank\":1}";
        string rank2Closer = "{\"CurrentRank\":2,\"ToNextRank\":4}";
        Assert.Equal(rank2, playerXP.SolveConflictPrivate(rank1, rank2));
        Assert.Equal(rank2, playerXP.SolveConflictPrivate(rank2, rank1));
        Assert.Equal(rank2Closer, playerXP.SolveConflictPrivate(rank2, rank2Closer));
        Assert.Equal(rank1, playerXP.SolveConflictPrivate(string.Empty, rank1));
    }
}
