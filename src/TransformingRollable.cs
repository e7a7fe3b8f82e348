/*
 * Switches a pig from a rolling ball to a bouncer. On start it finds the RollableBall and Bouncer
 * children and hides the bouncer. BecomeBouncer shows the bouncer flipped, shifts it by m_yOffset
 * and disables this object's collider. When a RollingPigViewController is present, it also tweens
 * the ball model upright and plays the in-hole animation after the same 0.4-second delay.
 * IsBouncer reports the bouncer's own active flag.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Represents a pig that can transform between rollable and bouncy states
/// </summary>
[RequireComponent(typeof(Collider))]
public class TransformingRollable : RoomBehaviour {
    #region private constants

    #region bouncer constants
    private const float k_bouncerRoatationLerpTime = 0.4f;
    private const string k_bouncerChildName = "Bouncer";
    #endregion

    #region ball constants
    private const string k_ballModelChildName = "RollableBall";
    #endregion

    #endregion

    #region private instance variables
    private GameObject m_bouncer;
    private GameObject m_ballModel;
    private Collider m_collider;
    private RollingPigViewController m_viewController;
    #endregion

    #region public instance variables
    /// <summary>
    /// What is the y offset after transformation?
    /// </summary>
    public float m_yOffset;
    #endregion

    #region bouncer variables
    /// <summary>
    /// What is the final rotation Euler angle of the ball?
    /// </summary>
    private readonly Vector3 k_bouncerFinalRotation = new Vector3(0, 0, 0);
    #endregion

    #region Unity lifecycle
    override protected void OnRoomStart() {
        m_ballModel = transform.FindChild( k_ballModelChildName ).gameObject;
        m_bouncer = transform.FindChild( k_bouncerChildName ).gameObject;
        m_bouncer.SetActive( false );
        m_viewController = GetComponent<RollingPigViewController>();
        m_collider = GetComponent<Collider>();
    }
    #endregion

    /// <summary>
    /// Transition from ball to bouncer
    /// </summary>
    public void BecomeBouncer() {
        m_bouncer.SetActive(true);

        m_bouncer.transform.rotation = Quaternion.AngleAxis(180, Vector3.forward);
        // Translate works in the bouncer's local space, which the 180-degree flip has turned
        // upside down. Without a parent rotation, a positive m_yOffset therefore moves the bouncer
        // down in world space.
        m_bouncer.transform.Translate(0, m_yOffset, 0);

        m_collider.enabled = false;

        if(m_viewController != null) {
            StartCoroutine( CoroutineUtils.Schedule( k_bouncerRoatationLerpTime, () => {
                m_viewController.PlayInHoleAnim();
            } ) );

            // The tween and the scheduled animation share the same duration, so the animation
            // starts as the rotation finishes.
            m_ballModel.transform.DORotate( k_bouncerFinalRotation, k_bouncerRoatationLerpTime, RotateMode.Fast );
        }
    }

    public bool IsBouncer() {
        // activeSelf reads only the bouncer's own flag and ignores whether its parents are active.
        return m_bouncer.activeSelf;
    }
}
