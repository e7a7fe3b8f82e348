/*
 * Checks bird XP ranks against the loaded economy data. Each system is created and pulled from
 * online storage, and XP is awarded. A second system, created after the first is destroyed, must
 * read the same ranks back.
 */
using Xunit;

public class BirdXPTests : MetaTest
{
    public BirdXPTests()
    {
        BirdXPEconomyMetadata.Load();
        CreateOnlineSystems();
    }

    private static BirdXPSystem CreatePulledBirdXP()
    {
        Create("BirdXPSystem", typeof(BirdXPSystem));
        BirdXPSystem birdXP = AppSingleton<BirdXPSystem>.GetInstance();
        // Pull is given an empty callback, and the test reads the ranks straight after it returns.
        birdXP.Pull(() => { });
        return birdXP;
    }

    [Fact]
    public void XPRaisesRanksStopsAtTheTopAndIsThereNextSession()
    {
        // An empty saved object makes every bird start at rank 0.
        AppSingleton<OnlineStorageSystem>.GetInstance().SavePrivate("BirdXP", "{}");
        BirdXPSystem birdXP = CreatePulledBirdXP();

        // Rank 0 needs 10: 15 gives rank 1 with 20 - 5 still to go.
        birdXP.AwardBirdXP(BirdTypes.Birds.RED, 15);
        Assert.Equal(1, birdXP.GetBirdCurrentRank(BirdTypes.Birds.RED));
        Assert.Equal(15, birdXP.GetBirdCurrentDelta(BirdTypes.Birds.RED));

        birdXP.AwardBirdXP(BirdTypes.Birds.RED, 100);
        Assert.Equal(2, birdXP.GetBirdCurrentRank(BirdTypes.Birds.RED));
        birdXP.AwardBirdXP(BirdTypes.Birds.RED, 100);
        Assert.Equal(115, birdXP.GetBirdPointsToBeAwarded(BirdTypes.Birds.RED));
        // XP is kept per bird: Chuck got none and stays at rank 0.
        Assert.Equal(0, birdXP.GetBirdCurrentRank(BirdTypes.Birds.CHUCK));

        UnityEngine.Object.Destroy(birdXP.gameObject);
        // Destroy takes effect at the end of the frame, so a tick runs before the next system is
        // created.
        UnityEngine.EngineLoop.Tick(0.02f);
        BirdXPSystem next = CreatePulledBirdXP();
        Assert.NotSame(birdXP, next);
        Assert.Equal(2, next.GetBirdCurrentRank(BirdTypes.Birds.RED));
        // Rank 2 needs the 10 for rank 0 plus the 20 for rank 1, which is 30 in all.
        Assert.Equal(30, next.GetTotalXpForRank(BirdTypes.Birds.RED, 2));
    }
}
