/*
 * Draws the aim line each frame as pooled pips spaced along the path, plus pooled impact markers
 * at bounce nodes and observed events, with an arrow at the aiming object. Start creates the
 * arrow. Init must then run with the line, aiming object and extent limits before rendering is
 * switched on, because Update reads the line, the visual style and the pools that Init sets up.
 * Each rendering frame, Update sets the reveal amount and swaps pools after a visual type change.
 * UpdateIndicators then resizes and places the pip and marker lists, and UpdateAimArrow places and
 * orients the arrow. Components found on the aiming object in Init decide which extra effect
 * prefabs are instanced under markers.
 */
using System.Collections.Generic;
using UnityEngine;

/**
 * Renders the AimLine by placing PooledGameObjects at quantised intersections along the path.
 *
 * This should be attached to the object that is applying the power up in order to track it's position.
 **/
public class AimLineRenderer : MonoBehaviour
{
    // Pool names - none of these are created here, and must be added to various places.
    const string k_indicatorPoolName = "AimLineIndicatorPool";
    /// <summary>
    /// Impact markers come from this one pool whatever the visual type, unlike pips, whose pool is
    /// picked per visual type.
    /// </summary>
    const string k_impactPoolName = "AimLineImpactPool";

    // Pool resource names.
    const string k_indicator = "Indicator";
    /// <summary>
    /// Keys passed to GetPooledObject to choose which object a pool hands out.
    /// </summary>
    const string k_impact = "ImpactMarker";

    // The arrow prefab that is used when not in guide mode.
    public const string k_aimArrowPath = "Aimline/AimLineArrow";

    // Internal name in prefab for pip visual.
    const string k_pipVisualGameObjectName = "Pip";

    // Internal name in prefab for radius marker visual.
    const string k_radiusMarkerVisualGameObjectName = "RadiusMarker";

    // Duration of the animation when starting or stopping rendering.
    const float k_revealTime = 0.0f;

    // Scale factor applied to the bounce radius indicator for visual reasons.
    const float k_impactMarkerScaleFactor = 1.2f;

    // Internal name in the arrow prefab for the sticky look at position.
    const string k_stickyLookAtName = "StickyLookAtPos";

    // Number of Power Ups it's possible to set visual effects for on impacts.
    enum ImpactMarkerEffect { SUPER_BOUNCE = 0, STICKY = 1, BOMB_RADIUS, ICE_RADIUS, FLATTEN, WARP_THROUGH, TOTAL };

    // Number of ways to scale impact marker effects.
    enum ScaleType { UNSCALED = 0, TRAVELLER_RADIUS_SPHERE = 1, TRAVELLER_RADIUS_FLAT, BOMB_RADIUS, ICE_RADIUS, OBJECT_RADIUS, TOTAL }

    // Number of ways to position impact marker effects.
    enum EffectPosition { NODE = 0, TARGET = 1, TOTAL }

    // Names of the Impact Marker Effect prefabs, in the same order as ImpactMarkerEffect enum.
    static readonly string[] k_impactMarkerEffectNames = { "ImpactMarkerSuperBounce", "ImpactMarkerSticky", "ImpactMarkerBombRadius", "ImpactMarkerIceRadius", "ImpactMarkerFlatten", "ImpactMarkerWarpThrough" };

    // Positions of the Impact Marker Effects, in the same order as ImpactMarkerEffect enum.
    static readonly EffectPosition[] k_impactMarkerEffectIsForWarping = { EffectPosition.NODE, EffectPosition.NODE, EffectPosition.NODE, EffectPosition.NODE, EffectPosition.TARGET, EffectPosition.TARGET };

    // Determines how the impact marker effects should be scaled, in the same order as ImpactMarkerEffect enum.
    static readonly ScaleType[] k_impactMarkerEffectScale = { ScaleType.TRAVELLER_RADIUS_SPHERE, ScaleType.TRAVELLER_RADIUS_FLAT, ScaleType.BOMB_RADIUS, ScaleType.ICE_RADIUS, ScaleType.UNSCALED, ScaleType.OBJECT_RADIUS };

    // Multiplicative scale factor to apply extra scale changes to specific impact effects.
    static float[] k_impactMarkerEffectScaleModifier = { 1.5f, 2.0f, 1.0f, 1.0f, 1.0f, 1.0f };

    // The resource folder containing the impact marker effects.
    static readonly string k_ImpactMarkerEffectPrefabPath = "AimLine/";

    // The child of the impact marker that will be the parent of all the Impact Marker Effects.
    static readonly string k_impactMarkerEffectAttachmentPoint = "AdditionalAttachments";

    // A cached reference to the object that this renderer is attached to.
    private GameObject m_aimingObject;

    // Custom materials to use with each pool.
    public Material[] m_opaqueMaterials;
    /// <summary>
    /// Both arrays are indexed by (int)m_visualType, so each needs an entry for every VisualType
    /// before TOTAL. Pips use the transparent array only where k_useTransparentPipsForVisualType is
    /// true. Impact markers always use the transparent array.
    /// </summary>
    public Material[] m_transparentMaterials;

    // Determines how the AimLine should be traversed while rendering.
    private enum SeekType { TIME, DISTANCE };
    /// <summary>
    /// With DISTANCE as set here, pip offset, spacing and the extent limits are path distances. In
    /// TIME mode the same values are fed to the iterator as times.
    /// </summary>
    [Tooltip("How the iterator traverses the aim line when rendering")]
    private SeekType k_seekType = SeekType.DISTANCE;

    // Determines what pools and effects to use.
    public enum VisualType { NORMAL, GUIDE, GOOD, BAD, TOTAL };
    /// <summary>
    /// Indexes the four per-type tables and both material arrays. Change it through SetVisualType
    /// so that the pools and materials are swapped on the next rendering Update.
    /// </summary>
    public VisualType m_visualType;
    /// <summary>
    /// Set by SetVisualType and cleared by Update once the pools have been refetched.
    /// </summary>
    private bool m_visualTypeChanged;

    /// <summary>
    /// Both pools are fetched lazily by GetObjectPools. Nulling them forces a refetch for the
    /// current visual type.
    /// </summary>
    private PoolsManagerPool m_pipPool;
    private PoolsManagerPool m_impactPool;
    /// <summary>
    /// Only x and z are written, from the line radius, so y keeps its default of zero.
    /// </summary>
    private Vector3 m_impactScale;
    private AimLine m_aimline;
    private AimLineIterator m_iterator;
    private AimLineGenerator.ExtentParameters m_pipExtents;
    private AimLineGenerator.ExtentParameters m_markerExtents;
    /// <summary>
    /// Pooled objects currently checked out. UpdateLinePoolObjectCount and
    /// UpdateImpactPoolObjectCount grow or trim these lists to the count needed, returning the
    /// excess to the pool.
    /// </summary>
    private List<PooledGameObject> m_activePips = new List<PooledGameObject>();
    private List<PooledGameObject> m_activeImpacts = new List<PooledGameObject>();
    /// <summary>
    /// Effect prefabs cached per ImpactMarkerEffect, loaded the first time an effect is shown.
    /// </summary>
    private GameObject[] m_impactMarkerEffects = new GameObject[(int)ImpactMarkerEffect.TOTAL];
    /// <summary>
    /// Which effects apply to this aiming object. Rebuilt from scratch in each Init.
    /// </summary>
    private bool[] m_impactMarkerEffectActive = new bool[(int)ImpactMarkerEffect.TOTAL];
    private GameObject m_aimArrow;
    private bool m_renderingActive;
    /// <summary>
    /// Set by SetRevealed. Update turns it into m_revealAmount, which is either 0 or 1, so the line
    /// appears or disappears at once.
    /// </summary>
    private bool m_reveal;
    private AimLineVisualStyle m_visualStyle;
    /// <summary>
    /// Scales both the pip spacing and the drawn length. At 0 no pips or markers are needed.
    /// </summary>
    private float m_revealAmount;
    /// <summary>
    /// Scroll phase of the first pip, kept in [0, pipDistance) by Mathf.Repeat. It can be read and
    /// set from outside.
    /// </summary>
    private float m_currentPipOffset;
    private float m_currentPipSpacing;

    /// <summary>
    /// Read from the power-up and bomb components in Init. Used by the effect show rules and by the
    /// effect scales.
    /// </summary>
    private float m_superBounceDuration;
    private float m_bombRadius;
    private float m_iceRadius;
    private int m_iceBounces;

    /// <summary>
    /// Null when the arrow prefab has no child with the sticky look-at name.
    /// </summary>
    private GameObject m_stickyLookAt;

    // Values that are specific to guide or non-guide type pips.
    static readonly string[] k_pipPoolForVisualType = { k_indicatorPoolName, "AimLineGuideIndicatorPool", k_indicatorPoolName, k_indicatorPoolName };
    static readonly bool[] k_useTransparentPipsForVisualType = { false, true, false, false };
    static readonly bool[] k_useArrowForVisualStyle = { true, false, true, true };
    static readonly bool[] k_useImpactMarkersForVisualStyle = { true, false, true, true };

    //--------------------------------------------------------------------------------

    void Start()
    {
        // The arrow is created unparented, so its local position is its world position. It stays
        // hidden until UpdateAimArrow enables it.
        GameObject arrowPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>(k_aimArrowPath, ".prefab");
        m_aimArrow = Instantiate(arrowPrefab);
        m_aimArrow.transform.localPosition = Vector3.zero;
        m_aimArrow.SetActive(false);

        // Get Sticky Power Up look at transform
        m_stickyLookAt = m_aimArrow.FindChildByName(k_stickyLookAtName).GetValueOrDefault(null);
    }

    //--------------------------------------------------------------------------------

    public Transform GetLookAtTransform()
    {
        // Requires Start to have found the look-at child.
        return m_stickyLookAt.transform;
    }

    //--------------------------------------------------------------------------------

    public void Init(AimLine in_aimline, GameObject in_aimingObject, AimLineGenerator.ExtentParameters in_pipExtents, AimLineGenerator.ExtentParameters in_markerExtents)
    {
        // Pools are fetched for whatever m_visualType is at this point. Fetches already made are
        // kept.
        GetObjectPools();

        m_aimingObject = in_aimingObject;
        m_pipExtents = in_pipExtents;
        m_markerExtents = in_markerExtents;
        m_aimline = in_aimline;
        // The visual style is searched on this object first, then on the aiming object.
        // UpdateIndicators needs one of the two to exist.
        m_visualStyle = GetComponent<AimLineVisualStyle>();

        if (m_visualStyle == null)
        {
            m_visualStyle = m_aimingObject.GetComponent<AimLineVisualStyle>();
        }

        // Clearing every flag first means that a second Init with a different power-up keeps no
        // effects from the first.
        for (int idx = 0; idx < (int)ImpactMarkerEffect.TOTAL; idx++)
        {
            m_impactMarkerEffectActive[idx] = false;
        }

        // Only the first PowerUp found in the children decides the effect. Each case then reads
        // the matching concrete component from the same hierarchy.
        PowerUp powerUp = m_aimingObject.GetComponentInChildren<PowerUp>();
        if (powerUp != null)
        {
            switch (powerUp.PowerUpType)
            {
                case InventoryItemType.POWERUP_BOUNCY:
                    m_impactMarkerEffectActive[(int)ImpactMarkerEffect.SUPER_BOUNCE] = true;

                    BouncyPowerUp bouncy = m_aimingObject.GetComponentInChildren<BouncyPowerUp>();
                    m_superBounceDuration = bouncy.GetDuration();
                    break;
                case InventoryItemType.POWERUP_STICKY:
                    // The sticky marker is enabled only when the power-up itself asks for it.
                    if (((StickyPowerUp)powerUp).ShouldShowOnAimline())
                    {
                        m_impactMarkerEffectActive[(int)ImpactMarkerEffect.STICKY] = true;
                    }
                    break;
                case InventoryItemType.POWERUP_ICEWAND:
                    m_impactMarkerEffectActive[(int)ImpactMarkerEffect.ICE_RADIUS] = true;

                    IceExplodable iceExplodable = m_aimingObject.GetComponentInChildren<IceExplodable>();
                    m_iceRadius = iceExplodable.m_explosionRadius;

                    IceWand iceWand = m_aimingObject.GetComponentInChildren<IceWand>();
                    m_iceBounces = iceWand.GetRemainingBounces();
                    break;
                default:
                    break;
            }
        }

        // The bomb radius effect needs both a BirdController and a BombRageController on the
        // aiming object itself. Its radius comes from a TNTExplodable on that same object.
        BirdController bird = m_aimingObject.GetComponent<BirdController>();
        if (bird != null)
        {
            BombRageController bombRage = m_aimingObject.GetComponent<BombRageController>();
            if (bombRage != null)
            {
                m_impactMarkerEffectActive[(int)ImpactMarkerEffect.BOMB_RADIUS] = true;

                TNTExplodable tntExplodable = m_aimingObject.GetComponent<TNTExplodable>();
                m_bombRadius = tntExplodable.m_explosionRadius;
            }
        }
    }

    //--------------------------------------------------------------------------------

    // Get the pools that should be used, using the current visual type.
    // This can also be called as soon as the visual type changes to update the display with a new pool.
    void GetObjectPools()
    {
        LevelPoolsManager levelPoolsManager = SceneSingleton<LevelPoolsManager>.GetInstance();

        // Get the pool for pips. The source is dependent on whether we are using standard or guide mode.
        if (m_pipPool == null)
        {
            // The pool name comes from the current visual type, so calling this again after a type
            // change picks the matching pool.
            Maybe<PoolsManagerPool> pool = levelPoolsManager.TryGetPool(k_pipPoolForVisualType[(int)m_visualType]);

            if (pool.HasValue())
            {
                m_pipPool = pool.GetValue();
            }
            else
            {
                // The field stays null, so the next call tries the lookup again.
                LogUtils.ErrorLog("No pool " + k_pipPoolForVisualType[(int)m_visualType] + " exists.");
            }
        }

        // Get the pool for impacts. This is the same for all modes.
        if (m_impactPool == null)
        {
            Maybe<PoolsManagerPool> pool = levelPoolsManager.TryGetPool(k_impactPoolName);

            if (pool.HasValue())
            {
                m_impactPool = pool.GetValue();
            }
            else
            {
                LogUtils.ErrorLog("No pool " + k_impactPoolName + " exists.");
            }
        }
    }

    //--------------------------------------------------------------------------------

    void Update()
    {
        if (m_renderingActive)
        {
            if (m_reveal)
            {
                // The reveal is instant: the amount jumps straight to 1 or 0.
                m_revealAmount = 1f;
            }
            else
            {
                m_revealAmount = 0f;
            }

            if (m_visualTypeChanged)
            {
                if (m_pipPool != null)
                {
                    // Everything checked out is returned before the pools are nulled, so each pip
                    // and marker goes back to the pool that gave it. New objects then get the new
                    // type's pool and materials. Nothing is swapped if no pip pool was ever
                    // obtained.
                    UpdateLinePoolObjectCount(0, ref m_activePips);
                    UpdateImpactPoolObjectCount(0, ref m_activeImpacts);
                    m_impactPool = null;
                    m_pipPool = null;
                    GetObjectPools();
                }

                m_visualTypeChanged = false;
            }

            // Indicators are placed before the arrow because UpdateAimArrow checks whether any
            // pips are active.
            UpdateIndicators();
            UpdateAimArrow();
        }
        else
        {
            // Ensure we reset whenever rendering gets turned off.
            m_revealAmount = 0f;
        }
    }

    //--------------------------------------------------------------------------------

    void UpdateIndicators()
    {
        // Early out if the aimline mode is set to None.
        if (m_aimline.GetMode() == AimLine.Mode.UNINITIALIZED)
        {
            // An uninitialized line leaves the existing pips and markers where they were.
            return;
        }

        // Find the amount of line that needs to be rendered.
        float pipDistance = m_visualStyle.m_pipSpacing + m_visualStyle.m_pipRadius * 2.0f;
        // pipDistance is one pip cycle: the gap plus a diameter. For example, spacing 0.5 with
        // radius 0.25 gives 1.0. With reveal at 0 the spacing collapses to 0.
        m_currentPipSpacing = pipDistance * m_revealAmount;

        // Update Pip offset to scroll along line.
        if (m_revealAmount == 1f)
        {
            // The offset scrolls only when the line is fully revealed, and wraps into one cycle.
            // For example, offset 0.9 + speed 2 × 0.1 s = 1.1, which wraps to 0.1 when pipDistance
            // is 1.
            m_currentPipOffset = Mathf.Repeat(m_currentPipOffset + m_visualStyle.m_pipSpeed * Time.getDeltaTime(Time.Channel.APP), pipDistance);
        }

        // How much of the line pips and markers may cover, from FindLimitingFactor with their own
        // extents. Both become 0 when not revealed.
        float maxPipDistance = FindLimitingFactor(m_pipExtents) * m_revealAmount;
        float maxMarkerDistance = FindLimitingFactor(m_markerExtents) * m_revealAmount;
        maxMarkerDistance *= m_revealAmount;

        // Update indicator pool size.
        float accumulatedPipTravel = 0.0f;
        // Counts the pips that fit from the offset to the limit. For example, limit 10, offset 0.1
        // and pipDistance 1 give ceil(9.9) = 10. When the offset is past the limit, the negative
        // result is clamped to 0.
        int neededPips = Mathf.Max(Mathf.CeilToInt((maxPipDistance - m_currentPipOffset) / pipDistance), 0);
        UpdateLinePoolObjectCount(neededPips, ref m_activePips);

        // Update impact marker pool size.
        int eventCount = m_aimline.GetEventCount();
        int neededMarkers = 0;
        if (k_useImpactMarkersForVisualStyle[(int)m_visualType])
        {
            for (int idx = 0; idx < eventCount; idx++)
            {
                AimLine.AimLineEvent currentEvent = m_aimline.GetEventAtIndex(idx);

                // Events not tied to a node are skipped, here and in the placing pass below.
                if (currentEvent.m_nodeIndex < 0) {
                    continue;
                }

                // Jump out at the first event that would not be rendered, because the rest should also be outside range by definition.
                AimLine.AimLineNode currentNode = m_aimline.GetNodeAtIndex(currentEvent.m_nodeIndex);
                // Break rather than continue: this relies on events being ordered along the line,
                // so every later event is also out of range.
                if ((k_seekType == SeekType.DISTANCE && currentNode.m_distance > maxMarkerDistance) || (k_seekType == SeekType.TIME && currentNode.m_time > maxMarkerDistance))
                {
                    break;
                }

                // Counts by the same rule the placing pass uses, bounce node or observed, so the
                // two passes agree on how many markers are needed.
                if (currentEvent.m_observed || m_aimline.GetNodeAtIndex(currentEvent.m_nodeIndex).m_isBounce)
                {
                    ++neededMarkers;
                }
            }
        }
        UpdateImpactPoolObjectCount(neededMarkers, ref m_activeImpacts);

        // Position the pips.
        m_iterator = m_aimline.CreateIterator();

        // Advance the iterator on to the first pip position.
        if (k_seekType == SeekType.DISTANCE)
        {
            // The first pip sits at the scroll offset, not at the line start. accumulatedPipTravel
            // mirrors the iterator's position.
            m_iterator.AddDistance(m_currentPipOffset);
            accumulatedPipTravel += m_currentPipOffset;
        }
        else
        {
            m_iterator.AddTime(m_currentPipOffset);
            accumulatedPipTravel += m_currentPipOffset;
        }

        // Each pip takes the iterator's current position and then advances it by one spacing. The
        // pool may supply fewer pips than requested, so the loop runs over the list as filled.
        for (int pipListIdx = 0; pipListIdx < m_activePips.Count; pipListIdx++)
        {
            float distanceToThisPip = Mathf.Max(maxPipDistance - accumulatedPipTravel, 0.0f);
            // Pips shrink near the end of the range. For example, with diminish distance 2 and 0.5
            // remaining, fadeProportion is 0.25 and the size is 0.25 × pipRadius + 0.75 ×
            // pipDiminishRadius.
            float fadeProportion = distanceToThisPip < m_visualStyle.m_pipDiminishDistance ? distanceToThisPip / m_visualStyle.m_pipDiminishDistance : 1.0f;
            float pipSize = (fadeProportion) * m_visualStyle.m_pipRadius + (1 - fadeProportion) * m_visualStyle.m_pipDiminishRadius;
            // Only x and z carry the pip size. y stays 1.
            Vector3 pipScale = new Vector3(pipSize, 1, pipSize);

            m_activePips[pipListIdx].transform.position = m_iterator.GetPosition();
            m_activePips[pipListIdx].transform.localScale = pipScale;

            // Orient indicator.
            Vector3 direction = m_iterator.GetVelocity().normalized;
            // A zero velocity has no direction to face, so the pip is set upright instead of being
            // given a forward vector.
            if (direction != Vector3.zero)
            {
                m_activePips[pipListIdx].transform.forward = direction;
            }
            else
            {
                // If this iterator falls off the end of the line then it becomes zero.
                m_activePips[pipListIdx].transform.up = Vector3.up;
            }

            // Increment iterator on to next pip.
            switch (k_seekType)
            {
                case SeekType.DISTANCE:
                    m_iterator.AddDistance(m_currentPipSpacing);
                    break;

                case SeekType.TIME:
                    m_iterator.AddTime(m_currentPipSpacing);
                    break;
            }

            accumulatedPipTravel += m_currentPipSpacing;
        }

        m_iterator = m_aimline.CreateIterator();
        // The radius ring under bounce markers is the line radius scaled by
        // k_impactMarkerScaleFactor. For example, radius 0.5 gives 0.6.
        m_impactScale.x = m_aimline.GetRadius() * k_impactMarkerScaleFactor;
        m_impactScale.z = m_aimline.GetRadius() * k_impactMarkerScaleFactor;
        int markerCount = 0;
        // Markers are filled in event order. The loop stops once every checked-out marker is used,
        // which can come early if the pool supplied fewer markers than were counted.
        for (int eventIdx = 0; eventIdx < eventCount; eventIdx++)
        {
            if (markerCount >= m_activeImpacts.Count)
            {
                break;
            }

            AimLine.AimLineEvent currentEvent = m_aimline.GetEventAtIndex(eventIdx);
            if (currentEvent.m_nodeIndex < 0) {
                continue;
            }

            // The bounce test comes first, so an event that is both observed and on a bounce node
            // gets a bounce marker at the node position.
            if (m_aimline.GetNodeAtIndex(currentEvent.m_nodeIndex).m_isBounce)
            {
                GameObject config = m_activeImpacts[markerCount].gameObject;

                AimLine.AimLineNode currentNode = m_aimline.GetNodeAtIndex(currentEvent.m_nodeIndex);
                config.transform.position = currentNode.m_position;
                Transform markerTransform = config.transform.Find(k_radiusMarkerVisualGameObjectName);
                // The radius ring is shown only within the pip range, although markers were
                // counted against the marker range.
                if ((k_seekType == SeekType.DISTANCE && currentNode.m_distance <= maxPipDistance) || (k_seekType == SeekType.TIME && currentNode.m_time <= maxPipDistance))
                {
                    markerTransform.gameObject.SetActive(true);
                    markerTransform.localScale = m_impactScale;
                }
                else
                {
                    markerTransform.gameObject.SetActive(false);
                }

                // Show Impact marker effects.
                for (int idx = 0; idx < (int)ImpactMarkerEffect.TOTAL; idx++)
                {
                    if (m_impactMarkerEffectActive[idx])
                    {
                        // Node-positioned effects appear on bounce markers, and target-positioned
                        // ones are hidden there. Every active effect is explicitly shown or hidden
                        // because a reused marker may still carry effects from an earlier event.
                        if (k_impactMarkerEffectIsForWarping[idx] == EffectPosition.NODE && ImpactMarkerEffectShouldShowForEvent((ImpactMarkerEffect)idx, currentEvent))
                        {
                            ShowImpactMarkerEffect(config, null, (ImpactMarkerEffect)idx);
                        }
                        else
                        {
                            HideImpactMarkerEffect(config, (ImpactMarkerEffect)idx);
                        }
                    }
                }

                markerCount++;
            }
            else if (currentEvent.m_observed)
            {
                GameObject config = m_activeImpacts[markerCount].gameObject;

                // Bail if the target is null from being scene switched.
                if (currentEvent.m_target == null)
                {
                    // markerCount is not advanced, so the same pooled marker is reused for the
                    // next qualifying event.
                    continue;
                }

                // Observed markers sit on the event target, with the radius ring hidden.
                config.transform.position = currentEvent.m_target.transform.position;
                config.transform.Find(k_radiusMarkerVisualGameObjectName).gameObject.SetActive(false);

                // Show Impact marker effects.
                for (int idx = 0; idx < (int)ImpactMarkerEffect.TOTAL; idx++)
                {
                    if (m_impactMarkerEffectActive[idx])
                    {
                        if (k_impactMarkerEffectIsForWarping[idx] == EffectPosition.TARGET && ImpactMarkerEffectShouldShowForEvent((ImpactMarkerEffect)idx, currentEvent))
                        {
                            ShowImpactMarkerEffect(config, currentEvent.m_target, (ImpactMarkerEffect)idx);
                        }
                        else
                        {
                            HideImpactMarkerEffect(config, (ImpactMarkerEffect)idx);
                        }
                    }
                }
                markerCount++;
            }
        }
        // Trims the list to the markers actually placed, returning any left over by skipped events
        // to the pool.
        UpdateImpactPoolObjectCount(markerCount, ref m_activeImpacts);
    }

    //--------------------------------------------------------------------------------

    /// The aimline may be very long, therefore we need to calculuate where the extents fit in the line
    /// to work out how much of the line needs to be rendered in order to stop rendering along it.
    float FindLimitingFactor(AimLineGenerator.ExtentParameters in_extents)
    {
        // The result is the smallest of three values: the whole line, the extent's maximum, and
        // the distance of the allowed bounce plus its lead-out. For example, a total of 30, a
        // maximum of 20, and the allowed bounce at 12 with lead-out 3 give 15. Null extents give
        // the whole line.
        float limitingDistance = 0.0f;
        switch (k_seekType)
        {
            case SeekType.DISTANCE:
                limitingDistance = m_aimline.GetTotalDistance();

                if (in_extents != null)
                {
                    limitingDistance = Mathf.Min(limitingDistance, in_extents.m_maxDistance);

                    // The bounce cap applies only when the line has more bounces than the extents
                    // allow.
                    if (m_aimline.GetNumBouncesAtInsertionPoint() > in_extents.m_maxBounces)
                    {
                        AimLineIterator iter = m_aimline.CreateIterator();
                        iter.SeekBounce(in_extents.m_maxBounces);
                        limitingDistance = Mathf.Min(limitingDistance, (iter.GetDistance() + in_extents.m_maxBounceLeadOutDistance));
                    }
                }
                break;

            case SeekType.TIME:
                limitingDistance = m_aimline.GetTotalTime();

                if (in_extents != null)
                {
                    limitingDistance = Mathf.Min(limitingDistance, in_extents.m_maxTime);

                    if (m_aimline.GetNumBouncesAtInsertionPoint() > in_extents.m_maxBounces)
                    {
                        AimLineIterator iter = m_aimline.CreateIterator();
                        iter.SeekBounce(in_extents.m_maxBounces);
                        limitingDistance = Mathf.Min(limitingDistance, (iter.GetDistance() + (in_extents.m_maxBounceLeadOutDistance / Mathf.Min(iter.GetVelocity().magnitude, 1f))));
                    }
                }
                break;
        }

        return limitingDistance;
    }

    //--------------------------------------------------------------------------------

    void UpdateAimArrow()
    {
        // Most setting off should be enough to disable aim arrow.
        if (m_aimline.GetMode() == AimLine.Mode.UNINITIALIZED)
        {
            return;
        }

        AimLineIterator iter = m_aimline.CreateIterator();
        // The arrow shows only when the visual type uses it, at least one pip is out, and the line
        // does not start airborne.
        if (k_useArrowForVisualStyle[(int)m_visualType] && m_activePips != null && m_activePips.Count > 0 && iter.IsAirborne() == false)
        {
            // Seeks a little past the start so that the velocity gives the launch direction.
            iter.SeekDistance(0.01f);
            m_aimArrow.SetActive(true);
            // The arrow is placed at the aiming object, not at a point on the line.
            m_aimArrow.transform.position = m_aimingObject.transform.position;
            m_aimArrow.transform.forward = iter.GetVelocity().normalized;
        }
        else
        {
            m_aimArrow.SetActive(false);
        }
    }

    //--------------------------------------------------------------------------------

    public void SetRevealed(bool in_reveal)
    {
        // Takes effect on the next Update, which sets m_revealAmount from it.
        m_reveal = in_reveal;
    }

    //--------------------------------------------------------------------------------

    public void SetRendering(bool in_rendering)
    {
        // Acts only on a change. Turning rendering off releases all pips and markers and hides the
        // arrow at once. Update then keeps m_revealAmount at 0.
        if (m_renderingActive != in_rendering)
        {
            m_renderingActive = in_rendering;
            if (!m_renderingActive)
            {
                UpdateLinePoolObjectCount(0, ref m_activePips);
                UpdateImpactPoolObjectCount(0, ref m_activeImpacts);
                if (m_aimArrow != null)
                {
                    m_aimArrow.SetActive(false);
                }
            }
        }
    }

    //--------------------------------------------------------------------------------

    public bool IsRendering()
    {
        return m_renderingActive;
    }

    //--------------------------------------------------------------------------------

    void UpdateLinePoolObjectCount(int in_neededLineObjects, ref List<PooledGameObject> out_lineObjects)
    {
        if (in_neededLineObjects < out_lineObjects.Count)
        {
            // Removes from the back so the remaining indices stay valid, returning each object to
            // its pool before dropping it from the list.
            for (int idx = out_lineObjects.Count - 1; idx >= in_neededLineObjects; idx--)
            {
                out_lineObjects[idx].ReturnToPool();
                out_lineObjects.RemoveAt(idx);
            }
        }
        else if (in_neededLineObjects > out_lineObjects.Count)
        {
            for (int idx = out_lineObjects.Count; idx < in_neededLineObjects; idx++)
            {
                Maybe<PooledGameObject> maybeNewPip = m_pipPool.GetPooledObject(k_indicator, Vector3.zero, Vector3.zero, Vector3.one);

                if (!maybeNewPip.HasValue())
                {
                    // When the pool cannot supply an object, the list ends up short of the
                    // request. The next frame asks again.
                    continue;
                }

                PooledGameObject newPip = maybeNewPip.GetValue();
                Renderer pipRenderer = newPip.transform.Find(k_pipVisualGameObjectName).GetComponent<Renderer>();
                // The material is fixed when the object is checked out, from the current visual
                // type. Held pips keep it until they are returned.
                pipRenderer.material = k_useTransparentPipsForVisualType[(int)m_visualType] ? m_transparentMaterials[(int)m_visualType] : m_opaqueMaterials[(int)m_visualType];
                out_lineObjects.Add(newPip);
            }
        }
    }

    //--------------------------------------------------------------------------------

    void UpdateImpactPoolObjectCount(int in_neededImpactObjects, ref List<PooledGameObject> out_impactObjects)
    {
        if (in_neededImpactObjects < out_impactObjects.Count)
        {
            for (int idx = out_impactObjects.Count - 1; idx >= in_neededImpactObjects; idx--)
            {
                // Clean up any impact marker effects.
                Transform attachmentPoint = out_impactObjects[idx].gameObject.transform.Find(k_impactMarkerEffectAttachmentPoint);
                // Children are walked from the last index down because each Destroy removes one
                // from the attachment point.
                for (int childIdx = attachmentPoint.childCount - 1; childIdx >= 0; childIdx--)
                {
                    // We destroy these instead of just deactivating them as they are instanced per marker, and might not be shown
                    // again. This could lead to an enormous amount of the marker prefabs - readding them is acceptable cost here.
                    Destroy(attachmentPoint.GetChild(childIdx).gameObject);
                }

                out_impactObjects[idx].ReturnToPool();
                out_impactObjects.RemoveAt(idx);
            }
        }
        else if (in_neededImpactObjects > out_impactObjects.Count)
        {
            for (int idx = out_impactObjects.Count; idx < in_neededImpactObjects; idx++)
            {
                Maybe<PooledGameObject> maybeNewMarker = m_impactPool.GetPooledObject(k_impact, Vector3.zero, Vector3.zero, Vector3.one);

                if (!maybeNewMarker.HasValue())
                {
                    continue;
                }

                PooledGameObject newMarker = maybeNewMarker.GetValue();
                Renderer markerRenderer = newMarker.transform.Find(k_radiusMarkerVisualGameObjectName).GetComponent<Renderer>();
                // Markers always take the transparent material for the current visual type.
                markerRenderer.material = m_transparentMaterials[(int)m_visualType];
                out_impactObjects.Add(newMarker);
            }
        }
    }

    //--------------------------------------------------------------------------------

    bool ShowImpactMarkerEffect(GameObject in_marker, GameObject in_target, ImpactMarkerEffect in_effect)
    {
        Transform attachmentPoint = in_marker.transform.Find(k_impactMarkerEffectAttachmentPoint);

        // Effects are found by name under the marker's attachment point. Each marker gets at most
        // one instance of each effect.
        Transform effectTransform = attachmentPoint.Find(k_impactMarkerEffectNames[(int)in_effect]);
        if (effectTransform == null)
        {
            if (m_impactMarkerEffects[(int)in_effect] == null)
            {
                // The prefab is loaded once per effect type and then reused from the cache.
                m_impactMarkerEffects[(int)in_effect] = AssetBundleLoaderSystem.LoadResource<GameObject>(k_ImpactMarkerEffectPrefabPath + k_impactMarkerEffectNames[(int)in_effect], ".prefab");
            }

            effectTransform = Object.Instantiate(m_impactMarkerEffects[(int)in_effect]).transform;
            // Renaming to the prefab name lets the Find above match this instance on later frames,
            // since Instantiate's own naming would not.
            effectTransform.name = k_impactMarkerEffectNames[(int)in_effect];
            effectTransform.SetParent(attachmentPoint);
            effectTransform.localPosition = Vector3.zero;
            effectTransform.localRotation = Quaternion.identity;
            // Scale is set once at creation. For example, STICKY uses a flat traveller radius
            // times 2.0, so radius 0.5 gives (1, 2, 1).
            effectTransform.localScale = k_impactMarkerEffectScaleModifier[(int)in_effect] * GetScaleForImpactMarkerEffect(k_impactMarkerEffectScale[(int)in_effect], null);
        }

        effectTransform.gameObject.SetActive(true);
        return true;
    }

    //--------------------------------------------------------------------------------

    bool HideImpactMarkerEffect(GameObject in_marker, ImpactMarkerEffect in_effect)
    {
        Transform attachmentPoint = in_marker.transform.Find(k_impactMarkerEffectAttachmentPoint);
        Transform effectTransform = attachmentPoint.Find(k_impactMarkerEffectNames[(int)in_effect]);
        if (effectTransform != null)
        {
            // A missing effect needs no hiding, so only an existing instance is deactivated.
            effectTransform.gameObject.SetActive(false);
        }

        return true;
    }

    //--------------------------------------------------------------------------------

    Vector3 GetScaleForImpactMarkerEffect(ScaleType in_type, GameObject in_target)
    {
        switch (in_type)
        {
            case ScaleType.UNSCALED:
                return Vector3.one;

            case ScaleType.TRAVELLER_RADIUS_SPHERE:
                // Spheres scale on all three axes, while the flat and radius types keep y at 1.
                return new Vector3(m_aimline.GetRadius(), m_aimline.GetRadius(), m_aimline.GetRadius());

            case ScaleType.TRAVELLER_RADIUS_FLAT:
                return new Vector3(m_aimline.GetRadius(), 1f, m_aimline.GetRadius());

            case ScaleType.BOMB_RADIUS:
                return new Vector3(m_bombRadius, 1f, m_bombRadius);

            case ScaleType.ICE_RADIUS:
                return new Vector3(m_iceRadius, 1f, m_iceRadius);

            case ScaleType.OBJECT_RADIUS:
                if (in_target != null)
                {
                    Collider collider = in_target.GetComponent<Collider>();
                    if (collider != null)
                    {
                        // Bounds extents are half sizes.
                        return collider.GetBounds().extents;
                    }
                    else
                    {
                        return Vector3.one;
                    }
                }
                else
                {
                    return Vector3.one;
                }

            default:
                LogUtils.ErrorLog("AimLineRenderer: Invalid Impact Marker Effect ScaleType");
                return Vector3.one;
        }
    }

    //--------------------------------------------------------------------------------

    bool ImpactMarkerEffectShouldShowForEvent(ImpactMarkerEffect in_effect, AimLine.AimLineEvent in_event)
    {
        switch (in_effect)
        {
            case ImpactMarkerEffect.SUPER_BOUNCE:
                // Super bounce lasts as long as it's duration.
                return m_aimline.GetNodeAtIndex(in_event.m_nodeIndex).m_time <= m_superBounceDuration;

            case ImpactMarkerEffect.BOMB_RADIUS:
                // First node only.
                return m_aimline.GetNodeAtIndex(in_event.m_nodeIndex).m_bounceCount == 1;

            case ImpactMarkerEffect.STICKY:
                // Nodes still sticking.
                return m_aimline.GetNodeAtIndex(in_event.m_nodeIndex).m_bounceCount == 1;

            case ImpactMarkerEffect.ICE_RADIUS:
                // Nodes sticking until bounce count runs out.
                return m_aimline.GetNodeAtIndex(in_event.m_nodeIndex).m_bounceCount <= m_iceBounces;

            case ImpactMarkerEffect.WARP_THROUGH:
                return true;

            default:
                return true;
        }
    }

    //--------------------------------------------------------------------------------

    public void SetVisualType(VisualType in_type)
    {
        // Only a real change sets the flag. The pools are swapped by Update, and only while
        // rendering.
        if (in_type != m_visualType)
        {
            m_visualType = in_type;
            m_visualTypeChanged = true;
        }
    }

    //--------------------------------------------------------------------------------

    public float GetCurrentPipOffset()
    {
        // Returned as stored. SetCurrentPipOffset writes it without wrapping, and UpdateIndicators
        // wraps it on its next fully revealed frame.
        return m_currentPipOffset;
    }

    public void SetCurrentPipOffset(float in_offset)
    {
        m_currentPipOffset = in_offset;
    }
}
