/*
 * Tests a bouncy power-up against a bird already loaded into the launcher, reading its effect back
 * through the bird's bouncer speed affector. The fixture builds the inventory and overlay objects,
 * pops the next bird from the magazine and loads it, then each test applies the power-up through
 * PowerUpSystem.
 */
using UnityEngine;
using Xunit;

/// <summary>A power-up applied to the loaded bird: PowerUpSystem builds it from its prefab and it changes the bird.</summary>
public class PowerUpTests : LevelPlayTest
{
    static PowerUpTests()
    {
        // TryAdd leaves the table already registered for this path in place, since k_prefabs is
        // shared.
        k_prefabs.TryAdd("PowerUps/BouncyPowerUp", new[] { "BouncyPowerUp BouncyPowerUp" });
    }

    private readonly GameObject m_bird;

    public PowerUpTests()
    {
        // The leading space makes PowerupScreenOverlay a child of PowerupOverlay.
        Build(new[] { "PlayerInventory PlayerInventory", "StagingInventory StagingInventory", "PowerupOverlay PowerupOverlayController", " PowerupScreenOverlay Image" });
        EngineLoop.Tick(0.02f);
        m_bird = m_magazine.PopNextBird().GetValue().m_object;
        LauncherSystem.GetInstance().LoadLaunchable(m_bird);
        EngineLoop.Tick(0.02f);
    }

    /// <summary>The speed a bouncer gives back for a hit at 1 m/s.</summary>
    private float Bounce()
    {
        // With an incoming velocity of length 1, the returned z is the bounce multiplier itself,
        // for example 1.5.
        return m_bird.GetComponent<PostBouncerCollisionSpeedAffector>().ApplyPostBouncerCollisionEffect(Vector3.forward, new SimpleCollisionData()).z;
    }

    [Fact]
    public void BouncyGivesTheBirdItsBounceSpeedFromTheConfigAndShowsTheOverlay()
    {
        PowerUpSystem.GetInstance().Apply(InventoryItemType.POWERUP_BOUNCY);
        EngineLoop.Tick(0.02f);
        Assert.True(PowerUpSystem.GetInstance().IsPowerUpActive(InventoryItemType.POWERUP_BOUNCY));
        Assert.Equal(1.5f, Bounce());
        Assert.True(GameObject.Find("PowerupScreenOverlay").activeSelf);

        // Cancelled, the bird loses the bounce and the overlay goes.
        PowerUpSystem.GetInstance().CancelPowerup(InventoryItemType.POWERUP_BOUNCY);
        EngineLoop.Tick(0.02f);
        // Bounce() is not used here because the affector is removed on cancel.
        Assert.Null(m_bird.GetComponent<PostBouncerCollisionSpeedAffector>());
        Assert.False(PowerUpSystem.GetInstance().IsPowerUpActive());
    }

    [Fact]
    public void ABuffInStagingRaisesBouncyToItsNextLevel()
    {
        // The buff is staged before Apply, which turns the 1.5 bounce and its duration into 2.
        StagingInventory.GetInstance().GetStorage().AddItem(InventoryItemType.POWERUPBUFF_BOUNCY);
        PowerUpSystem.GetInstance().Apply(InventoryItemType.POWERUP_BOUNCY);
        Assert.Equal(2f, Bounce());
        Assert.Equal(2f, ((BouncyPowerUp)PowerUpSystem.GetInstance().GetActivePowerUp().GetValue()).GetDuration());
    }
}
