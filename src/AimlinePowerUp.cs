/*
 * Extends the aiming line while active. Init reads a per-level JSON entry from an asset bundle and
 * turns it into extent parameters. It pushes those same parameters to the visual, marker and
 * actual aimlines of the scene's aiming system. The power-up then listens to the power-up system's
 * consumed event: a consumption deactivates it, cancels it and restores the default extents.
 * OnRelease removes the view effects, drops the subscription and also restores the defaults, so
 * both paths leave the aiming system in the same state.
 */
using UnityEngine;

public class AimlinePowerUp : PowerUp 
{
    private const string k_configPath = "Metadata/Powerups/Aimline";
    private const string k_aimLineResourcePrefab = "PowerUps/AimLine";

    /// <summary>
    /// One config entry per power level; the JSON file is read as an array of these and indexed by
    /// the level.
    /// </summary>
    private struct AimlineConfigPowerupLevelInfo
    {
        private int m_maxBounces;
        private float m_maxDistance;

        public int MaxBounces
        {
            get { return m_maxBounces; }
            set { m_maxBounces = value; }
        }

        public float MaxDistance
        {
            get { return m_maxDistance; }
            set { m_maxDistance = value; }
        }
    }

    AimLineGenerator.ExtentParameters m_aimlineDesc;
    BirdViewController m_birdViewController;
    bool m_isActive = true;

    public static string ResourcePrefab
    {
        get { return k_aimLineResourcePrefab; }
    }

    public override InventoryItemType PowerUpType
    {
        get { return InventoryItemType.POWERUP_AIMLINE; }
    }

    public override InventoryItemType PowerUpBuffType
    {
        get { return InventoryItemType.POWERUPBUFF_AIMLINE; }
    }

    /// <summary>
    /// Index 0 is the base level, so a power level of 2 reads the third array element. If the file
    /// can't be read, m_aimlineDesc keeps its current value and Init still applies it to all three
    /// aimlines.
    /// </summary>
    private void GetPowerupParamsFromConfig(int in_powerupLevel)
    {
        Maybe<AimlineConfigPowerupLevelInfo[]> loadedJson = 
            JsonUtils.ParseJsonFileFromAssetBundle<AimlineConfigPowerupLevelInfo[]>(k_configPath, JsonUtils.LoadType.DOWNLOAD);
        
        if (!loadedJson.HasValue())
        {
            LogUtils.WarningLog("PowerupAimline: failed to read config file " + k_configPath);
            return;
        }

        AimlineConfigPowerupLevelInfo[] loadedConfig = loadedJson.GetValue();
        m_aimlineDesc = new AimLineGenerator.ExtentParameters(loadedConfig[in_powerupLevel].MaxDistance, 10.0f, loadedConfig[in_powerupLevel].MaxBounces);  
    }

    public override void Init(int in_powerLevel)
    {
        // The view controller is looked up on the parent transform, where the power-up is
        // attached; OnRelease checks it for null before using it.
        m_birdViewController = transform.parent.GetComponent<BirdViewController>();

        GetPowerupParamsFromConfig(in_powerLevel);
        SceneSingleton<AimingSystem>.GetInstance().SetVisualAimlineExtentParameters(m_aimlineDesc);
        SceneSingleton<AimingSystem>.GetInstance().SetMarkerAimlineExtentParameters(m_aimlineDesc);
        SceneSingleton<AimingSystem>.GetInstance().SetActualAimlineExtentParameters(m_aimlineDesc);
        // Unsubscribed in OnRelease, so a released one no longer resets another power-up's extents.
        SceneSingleton<PowerUpSystem>.GetInstance().OnPowerupConsumed += OnPowerupConsumed;

		// Powerup Activation Sound
		AppSingleton<AudioSystem>.GetInstance().Play("AimlinePowerupActivated");

		// Any level above 0 selects the upgraded extend sound; level 0 uses the base one.
		if ( in_powerLevel > 0)
			SceneSingleton<AimingSystem>.GetInstance().AimlineExtendAudioID = "UpgradedAimlinePowerUp";
		else 
			SceneSingleton<AimingSystem>.GetInstance().AimlineExtendAudioID = "AimlinePowerUp";

		m_birdViewController.ShowPowerup(InventoryItemType.POWERUP_AIMLINE);

        m_isActive = true;
    }

    public override bool IsActive()
    {
        return m_isActive;
    }

    /// <summary>
    /// The consumed type is ignored, so a consumption reported for any power-up type ends this one.
    /// </summary>
    private void OnPowerupConsumed(InventoryItemType in_powerupType)
    {
        m_isActive = false;
        SceneSingleton<PowerUpSystem>.GetInstance().CancelPowerup(PowerUpType);
        SceneSingleton<AimingSystem>.GetInstance().SetDefaultAimlineExtents(false);
		SceneSingleton<AimingSystem>.GetInstance().AimlineExtendAudioID = "AimlineExtend";
    }

    public override void OnRelease() 
    {
		if ( m_birdViewController != null )
		{
			m_birdViewController.RemoveAllPowerupEffects();
		}
        SceneSingleton<PowerUpSystem>.GetInstance().OnPowerupConsumed -= OnPowerupConsumed;
        // Restores the same extend sound ID that OnPowerupConsumed sets, so the aiming system ends
        // in one state whichever path runs.
        SceneSingleton<AimingSystem>.GetInstance().SetDefaultAimlineExtents(false);
		SceneSingleton<AimingSystem>.GetInstance().AimlineExtendAudioID = "AimlineExtend";
    }
}
