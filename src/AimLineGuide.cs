using UnityEngine;
 
/// <summary>
/// An instance of this class will be needed for any objects that use a guide for their aiming system
/// </summary>
public class AimLineGuide : MonoBehaviour
{
    /// <summary>
    /// if true, player's aimline will be changed to match guide exactly for actual launch (this won't be visually indicated to the player)
    /// </summary>
    [Tooltip( "if true, player's aimline will be changed to match guide exactly for actual launch (this won't be visually indicated to the player)" )]
    public bool m_correctPlayerAimlineBeforeLaunch = false;

    /// <summary>
    /// if true, the player's aimline will last for the full length of travel (only works in conjunction with 'Correct Player Aimline Before Launch'. This won't be visually indicated to the player)
    /// </summary>
    [Tooltip( "if true, the player's aimline will last for the full length of travel (only works in conjunction with 'Correct Player Aimline Before Launch'. This won't be visually indicated to the player)" )]
    public bool m_useAimlineForFullTravel = false;

    /// <summary>
    /// The distance after the final bounce that will be shown
    /// </summary>
    [Tooltip( "The distance after the final bounce that will be shown" )]
    public float m_leadOutDistance = 0.0f;

    /// <summary>
    /// ID string that identifies the guide to the AimingSystem
    /// </summary>
    [Tooltip( "ID string that identifies the guide to the AimingSystem" )]
    public string m_GuideID = string.Empty;

    /// <summary>
    /// if true, player's aimline must touch parent to adhere
    /// </summary>
    [Tooltip( "if true, player's aimline must touch parent to adhere" )]
    public bool m_useParentForGuideAdherence = true;

    /// <summary>
    /// dot product of player's aimline at launch and guide aimline must be equal or higher to this to adhere. (set to -1.0 or less to disable this feature)
    /// </summary>
    [Tooltip( "dot product of player's aimline at launch and guide aimline must be equal or higher to this to adhere. (set to -1.0 or less to disable this feature)" )]
    public float m_minimumDotProductForGuideAdherence = 0.995f;

    /// <summary>
    /// The number of bounces that will be shown on the guide
    /// </summary>
    [Tooltip( "The number of bounces that will be shown on the guide" )]
    public int m_numberOfBounces = 1;

    /// <summary>
    /// Add this guide to the Aiming System's List
    /// </summary>
    private void OnEnable()
    {
        // Registration happens on every enable, so a guide that is toggled off and on is added
        // again; OnDisable must remove it each time to keep the list free of stale entries.
        AimingSystem l_aimingSystem = SceneSingleton< AimingSystem >.GetInstance();
        // A scene without an AimingSystem leaves the guide unregistered rather than failing, so
        // the guide then has no effect on aiming.
        if( l_aimingSystem != null )
        {
            l_aimingSystem.AddGuideToList( this );
        }
    }

    /// <summary>
    /// Remove this guide from the Aiming System's List
    /// </summary>
    private void OnDisable()
    {
        // The instance is looked up again rather than cached, so removal goes to whichever
        // AimingSystem the scene holds at disable time.
        AimingSystem l_aimingSystem = SceneSingleton< AimingSystem >.GetInstance();
        // During scene teardown the AimingSystem may already be gone; the null check lets the
        // guide disable quietly in that case.
        if( l_aimingSystem != null )
        {
            l_aimingSystem.RemoveGuideFromList( this );
        }
    }
}
