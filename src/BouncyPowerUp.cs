/*
 * Makes the bird bounce harder for a limited time. Init loads the level's config, attaches a speed
 * affector and a sound affector to the parent bird object, and switches the aimline to its bounce
 * preview. OnRoomUpdate counts the remaining time down only while the bird runs or flies. Once
 * that time reaches zero, it asks the power-up system to cancel this power-up and plays the expiry
 * sound. OnRelease destroys the two affectors and returns the aimline to its default extents.
 */
using UnityEngine;

public class BouncyPowerUp : PowerUp
{
    /// <summary>
    /// Per-level settings read from a JSON array. The constructor values hold until set: a duration
    /// of 1 and 100 percent, which leaves bounce speed unchanged.
    /// </summary>
    public class BouncyConfig
    {
        float m_duration;
        float m_percentageSpeedEffect;  //0 = 0%, 100 = 100%, 150 = 150% etc

        public BouncyConfig()
        {
            m_duration = 1.0f;
            m_percentageSpeedEffect = 100.0f;
        }

        public float Duration
        {
            set { m_duration = value; }
            get { return m_duration; }
        }

        public float PercentageSpeedEffect
        {
            set { m_percentageSpeedEffect = value; }
            get { return m_percentageSpeedEffect; }
        }
    }

    private const string k_configResourcePath = "Metadata/Powerups/Bouncy";
    private const string k_prefabResoucePath = "PowerUps/BouncyPowerUp";

    float m_timeRemaining;
    BouncyConfig m_configData;
    GameObject m_powerupTarget;
    PostBouncerCollisionSpeedAffector m_speedAffector;
    PostBouncerCollisionSoundAffector m_bounceSoundAffector;
    BirdController m_birdController;
    BirdViewController m_birdViewController;

    public static string ResourcePrefab
    {
        get 
        { 
            return k_prefabResoucePath; 
        }
    }

    public override InventoryItemType PowerUpType
    {
        get { return InventoryItemType.POWERUP_BOUNCY; }
    }

    public override InventoryItemType PowerUpBuffType
    {
        get { return InventoryItemType.POWERUPBUFF_BOUNCY; }
    }

    public override void Init(int in_powerLevel)
    {
        m_configData = LoadConfigData(in_powerLevel);
        // The countdown starts at the configured duration; IsActive stays true while it is above
        // zero.
        m_timeRemaining = m_configData.Duration;
        m_powerupTarget = transform.parent.gameObject;
        m_birdController = m_powerupTarget.GetComponent<BirdController>();
        m_birdViewController = m_powerupTarget.GetComponent<BirdViewController>();
        // Both affectors are added to the bird object rather than to this power-up, so OnRelease
        // destroys them explicitly.
        m_speedAffector = m_powerupTarget.AddComponent<PostBouncerCollisionSpeedAffector>();
        m_speedAffector.PercentageSpeedEffect = m_configData.PercentageSpeedEffect;
        m_bounceSoundAffector = m_powerupTarget.AddComponent<PostBouncerCollisionSoundAffector>();
        m_bounceSoundAffector.m_audioClip = "SuperBounce";
        
        // Set the aimline preview
        SceneSingleton<AimingSystem>.GetInstance().SetDefaultAimlineExtents(true);

        m_birdViewController.ShowPowerup(InventoryItemType.POWERUP_BOUNCY);

		// Powerup Activation Sound
		AppSingleton<AudioSystem>.GetInstance().Play("SuperBouncePowerupActivated");
    }

    /// <summary>
    /// Picks the entry at index in_powerLevel, so level 1 gets the second element of the array.
    /// </summary>
    private BouncyConfig LoadConfigData(int in_powerLevel)
    {
        Maybe<BouncyConfig[]> configData =
            JsonUtils.ParseJsonFileFromAssetBundle<BouncyConfig[]>(k_configResourcePath, JsonUtils.LoadType.DOWNLOAD);
        BouncyConfig[] configDataSingleObject = configData.GetValue();
        return configDataSingleObject[in_powerLevel];

    }

    /// <summary>
    /// Example: a duration of 1.0 lasts until 1.0 of GAME-channel delta time has accumulated while
    /// running or flying; time spent in any other bird state does not count down.
    /// </summary>
    protected override sealed void OnRoomUpdate()
    {
        // Decrement timers as appropriate
        if (ShouldDecrementTimer())
        {
            m_timeRemaining -= Time.getDeltaTime(Time.Channel.GAME);
        }

        // Check whether the powerup has expired
        if (!IsActive())
        {
            SceneSingleton<PowerUpSystem>.GetInstance().CancelPowerup(PowerUpType);
			AppSingleton<AudioSystem>.GetInstance().Play("PowerupExpired");
        }
    }

    public override void OnRelease()
    {
		if ( m_birdViewController != null )
		{
			m_birdViewController.RemoveAllPowerupEffects();
		}
		
        // Remove the speed affector
        if (m_speedAffector != null)
        {
            // Init creates both affectors together, so the speed affector's null check stands for
            // the sound affector too.
            Destroy(m_speedAffector);
            Destroy(m_bounceSoundAffector);
        }

        // Return the aimline back to it's default state
        SceneSingleton<AimingSystem>.GetInstance().SetDefaultAimlineExtents(false);
    }

    public override bool IsActive()
    {
        return m_timeRemaining > 0;
    }

    /// <summary>
    /// Only RUNNING and FLYING return true; every other state pauses the countdown.
    /// </summary>
    private bool ShouldDecrementTimer()
    {
        switch (m_birdController.GetCurrentState())
        {
            case (BirdController.State.RUNNING):
                return true;
            case (BirdController.State.FLYING):
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the full configured duration, not the time left.
    /// </summary>
    public float GetDuration()
    {
        return m_configData.Duration;
    }
}
