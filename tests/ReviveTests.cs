/*
 * Drives the revive offer end to end in a headless Level scene. The static constructor copies in
 * each LevelScene prefab that the shared table lacks. The instance constructor loads the economy
 * data, signs in, builds the systems and game-flow states that the fail flow reads, and then
 * builds four UI and fail-sequence subtrees from LevelScene.k_objects. The test spends the room's
 * last bird, enters ReviewLoseState, waits until the revive button can be pressed, presses it, and
 * expects LaunchedState, the bird back in the launcher and the price taken from the premium
 * balance.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The revive offer as the Level scene holds it (example/LevelScene.cs): the fail sequence, its revive panel and the HUD it hides and shows.</summary>
public class ReviveTests : LevelPlayTest
{
    static ReviveTests()
    {
        // Adds only the missing keys, so a prefab already registered keeps its table instead of
        // being overwritten through the indexer.
        foreach (var prefab in LevelScene.k_prefabs.Where(p => !k_prefabs.ContainsKey(p.Key))) k_prefabs[prefab.Key] = prefab.Value;
    }

    public ReviveTests()
    {
        GeneralEconomyMetadata.Load();
        InventoryEconomyMetadata.Load();
        LevelEconomyMetadata.Load();
        // GameObject.Find returns only an active object of that name, so this relies on
        // MilenorInitSystem already being in the scene.
        GameObject.Find("MilenorInitSystem").AddComponent<OnlineStorageSystem>();
        // Empty success callback and null failure callbacks: the sign-in result is not checked
        // here.
        AppSingleton<LocalUserSystem>.GetInstance().LoginAuto(() => { }, null, null);
        // Each line is an object name followed by its components; "AdsSystem AdsSystem" names the
        // object after its single component.
        Build(new[] { "Storage PlayerInventory LevelProgressSystem AdaptiveDifficultySystem NotificationSystem", "Resources SceneLoadSystem TaggedResourceLoadSystem LocalisationSystem", "AdsSystem AdsSystem",
                      "PopupManager PopupManager", "CutsceneManager CutsceneManager", "ReviewLoseState ReviewLoseState", "LaunchedState LaunchedState" });
        AppSingleton<OnlineStorageSystem>.GetInstance().PullAllPrivate(() => { });
        AppSingleton<TaggedResourceLoadSystem>.GetInstance().DetermineTags("English");
        AppSingleton<LocalisationSystem>.GetInstance().LoadLocalisedText();
        foreach (string root in new[] { "UILevelHUDController", "LevelHudUI", "FailSequenceController", "ReviveAnimation" })
        {
            // SkipWhile stops at the root line, matched either exactly or by name followed by a
            // space so that a longer name sharing the prefix is passed over. TakeWhile keeps that
            // line and the indented lines after it, which form the root's subtree up to the next
            // unindented line.
            Build(LevelScene.k_objects.SkipWhile(l => !l.StartsWith(root + " ") && l != root).TakeWhile((l, i) => i == 0 || l.StartsWith(" ")).ToArray());
        }
        // Ten frames let the built UI and systems start before a test runs.
        EngineLoop.RunFrames(10, 0.02f);
    }

    protected override void Inspect(Component in_component)
    {
        base.Inspect(in_component);
        LevelScene.Inspect(in_component);
    }

    [Fact]
    public void TheOfferShowsItsPriceAndRevivingWithEnoughPremiumGivesTheBirdBack()
    {
        // The room's last bird: shot, its last turn spent, it comes to rest exhausted.
        GameObject bird = m_magazine.PopNextBird().GetValue().m_object;
        Shoot(bird);
        EngineLoop.RunFrames(50, 0.02f);
        TurnsController turns = bird.GetComponent<TurnsController>();
        while (turns.GetTurnsLeft() > 0) turns.DecrementTurns();
        bird.GetComponent<BirdController>().StartStuck();
        Assert.Same(bird, LauncherSystem.GetInstance().GetSpentLaunchables().Last());
        InventoryStorage storage = AppSingleton<PlayerInventory>.GetInstance().GetStorage();
        // Adds the difference between 10 and the current balance, leaving exactly 10, the price
        // the panel shows.
        storage.AddItem(InventoryItemType.PREMIUM_CURRENCY, 10 - storage.GetAmount(InventoryItemType.PREMIUM_CURRENCY));

        SceneStateSystem.GetInstance().SetActiveState(ReviewLoseState.GetInstance());
        UnityEngine.UI.Button revive = GameObject.Find("RevivePanel").transform.Find("MainPanel/ReviveButton/RetryButton").GetComponent<UnityEngine.UI.Button>();
        // Waits up to 100 steps of 0.05 s for the button to become interactable.
        Assert.True(EngineLoop.RunUntil(() => revive.interactable, 100, 0.05f));
        Assert.Equal("10 <sprite=PremiumCurrency>", GameObject.Find("RevivePanel").transform.Find("MainPanel/ReviveButton/Price/PriceBacking/PriceLabel").GetComponent<TMPro.TMP_Text>().text);

        GameObject.Find("RevivePanel").GetComponent<RevivePanelController>().OnRevivePressed();
        Assert.True(EngineLoop.RunUntil(() => SceneStateSystem.GetInstance().GetCurrentActiveState() is LaunchedState, 200, 0.05f));
        // The revive cost all 10 premium: 10 − 10 = 0.
        Assert.Equal(0, storage.GetAmount(InventoryItemType.PREMIUM_CURRENCY));
        Assert.Same(bird, LauncherSystem.GetInstance().GetCurrentLaunchable().GetValue());
        // The revived bird gets the turn count that its SpeedData sets for a revive.
        Assert.Equal(bird.GetComponent<SpeedData>().m_turnsRevived, turns.GetTurnsLeft());
    }
}
