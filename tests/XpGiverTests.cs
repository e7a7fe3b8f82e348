using UnityEngine;
using Xunit;

/// <summary>A scoring block in a level credits the loaded bird's XP currency in the level's staging inventory.</summary>
public class XpGiverTests : LevelTest
{
    public XpGiverTests()
    {
        InventoryEconomyMetadata.Load();
        // The boot scene's clock, which the inventory stamps its changes with.
        new GameObject("ServerTime").AddComponent<ServerTime>();
        new GameObject("StagingInventory").AddComponent<StagingInventory>();
        new GameObject("LauncherSystem").AddComponent<LauncherSystem>();
        EngineLoop.Tick(0.02f);
    }

    private GameObject Block()
    {
        GameObject block = InRoom("WoodBlock", typeof(HealthStorage), typeof(HealthController), typeof(CollisionHealthAffector),
                                  typeof(DestroyHealthResponder), typeof(ScoreGiver), typeof(XpGiver));
        block.GetComponent<HealthStorage>().m_maxHealth = 3;
        block.GetComponent<ScoreGiver>().m_ScoreDataJson = "WoodBlockScores";
        block.GetComponent<ScoreGiver>().m_interactionRestricter = Tags("Bird");
        EngineLoop.Tick(0.02f);
        return block;
    }

    private static Collider Bird(string in_name)
    {
        GameObject bird = new GameObject(in_name);
        bird.tag = "Bird";
        bird.AddComponent<ExhaustedEvent>();
        bird.AddComponent<CollisionDamagePayload>().DefaultDamage = 2;
        bird.GetComponent<CollisionDamagePayload>().SetDefaultDamagePayload();
        return bird.AddComponent<SphereCollider>();
    }

    private static void Hit(GameObject in_block, Collider in_bird)
    {
        foreach (IExternalCollisionResponder r in in_block.GetComponents<IExternalCollisionResponder>()) r.OnExternalTriggerResponse(in_bird);
        EngineLoop.RunFrames(3, 0.02f);
    }

    private static int Xp(InventoryItemType in_type)
    {
        return StagingInventory.GetInstance().GetStorage().GetAmount(in_type);
    }

    [Fact]
    public void TheLoadedBirdEarnsItsScoreAsXPWithTheMultiplierUnlessTheScoreIgnoresIt()
    {
        GameObject block = Block();
        Collider chuck = Bird("Chuck");
        // No bird loaded yet: the score counts, no XP.
        Hit(block, chuck);
        Assert.Equal(110, LevelScoreSystem.GetInstance().Score);
        Assert.Equal(0, Xp(InventoryItemType.CHUCK_XP_CURRENCY));

        // Loaded, the bird's hit scores a collision (10, multiplier ignored) and a destruction (500 at multiplier 2).
        LauncherSystem.GetInstance().LoadLaunchable(chuck.gameObject);
        Hit(block, chuck);
        Assert.Equal(10 + 1000, Xp(InventoryItemType.CHUCK_XP_CURRENCY));
        Assert.Equal(0, Xp(InventoryItemType.RED_XP_CURRENCY));
    }
}
