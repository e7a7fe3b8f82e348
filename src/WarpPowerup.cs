/*
 * A power-up that registers a warp request with the parent's WarpDrive, using config for its power
 * level. It shows the warp visual, turns on the default aimline extents and plays an activation
 * sound. OnRelease withdraws the request and turns the extents off. IsActive reports whether the
 * request is still held.
 */
using UnityEngine;

public class WarpPowerup : PowerUp 
{   
    private static readonly string k_configFilename = "Metadata/Powerups/Warp";
    private static readonly string k_warpResourcePrefab = "PowerUps/WarpPowerup";	
    public static string ResourcePrefab
    {
        get
        {
            return k_warpResourcePrefab;
        }
    }

    public struct WarpPowerupConfigMetaData
    {
        public float DurationSeconds;
        public int DamageOnHit;

        public static WarpPowerupConfigMetaData GetConfigForLevel(int in_powerLevel)
        {
            // Parses the config array on every call and indexes it by power level, so level 0
            // takes the first entry. A level outside the array throws IndexOutOfRangeException.
            return JsonUtils.ParseJsonFileFromAssetBundle<WarpPowerupConfigMetaData[]>(k_configFilename).GetValue()[in_powerLevel];
        }
    }
    private WarpPowerupConfigMetaData m_config;

    public override InventoryItemType PowerUpType
    {
        get { return InventoryItemType.POWERUP_WARP; }
    }

    public override InventoryItemType PowerUpBuffType
    {
        get { return InventoryItemType.POWERUPBUFF_WARP; }
    }

    private WarpDrive m_warpDrive;
    private WarpDrive.InstanceParameters m_warpDriveParameters;
    private BirdViewController m_birdViewController;

    public override void Init( int in_powerLevel )
    {        
        m_config = WarpPowerupConfigMetaData.GetConfigForLevel(in_powerLevel);

        m_warpDrive = this.transform.parent.GetComponent<WarpDrive>();
        // Priority 1 and the CHARACTER_WARPING layer. WarpDrive gives the object the layer of the
        // lowest priority number among its requests.
        m_warpDriveParameters = m_warpDrive.RequestActivation(1, WarpDrive.WarpType.POWERUP, LayerConstant.CHARACTER_WARPING, m_config.DurationSeconds, m_config.DamageOnHit);

        m_birdViewController = this.transform.parent.GetComponent<BirdViewController>();
        m_birdViewController.ShowPowerup(InventoryItemType.POWERUP_WARP);

        SceneSingleton<AimingSystem>.GetInstance().SetDefaultAimlineExtents(true);

        AppSingleton<AudioSystem>.GetInstance().Play("GhostPowerupActivated");
    }

    public override void OnRelease()
    {
        // The reference is nulled after use, so a second release skips the WarpDrive call. The
        // extents are still turned off on every call.
        if(m_warpDrive != null && m_warpDriveParameters != null)
        {
            m_warpDrive.RequestDeactivation(m_warpDriveParameters);
            m_warpDriveParameters = null;
        }

        SceneSingleton<AimingSystem>.GetInstance().SetDefaultAimlineExtents(false);
    }

    public override bool IsActive()
    {
        // False right after OnRelease, even if WarpDrive still holds the request flagged for
        // removal inside geometry.
        return (m_warpDriveParameters != null);
    }

    public float GetDuration()
    {
        return m_config.DurationSeconds;
    }
}
