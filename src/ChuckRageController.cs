/*
 * Runs a rage that sends the bird along the aim line on unscaled time with an electric trail,
 * chaining into a new aim whenever the line ends at a junction. StartRageAiming saves the aiming
 * system's actual extents, installs rage extents and requests a time profile. StartRage restores
 * the saved extents and subscribes OnTravelEnded. That handler either ends the rage or, at a
 * junction, shrinks the rage extents and aims again. OnRageEnded undoes the subscription, time
 * request, trail, particles and extents, and the m_active flag guards it.
 */
using UnityEngine;

[RequireComponent(typeof(AimLineTraveller))]
public class ChuckRageController : RageController, IAimLineTravellerInwardCollision
{
    private const float k_extentMaxDistance = 5000.0f;
    private const int k_extentMaxBounces = 100;
    private const string k_chuckRageParticleName = "ChuckRageParticleEffects";
    private const string k_electricityTrail = "ElectricityTrail";

    [Tooltip("Id of 'Impact' sound effect in audio bank")]
    public string m_impactSfxId = string.Empty;
    [Tooltip("Id of 'ChuckRageImpact' sound effect in audio bank")]
    public string m_rageImpactSfxId = string.Empty;
    [Tooltip("Id of 'ChuckRageStop' sound effect in audio bank")]
    public string m_rageStopSfxId = string.Empty;

    private VelocityChangedEvent m_velocityChangedEvent;
    private AimLineTraveller m_aimLineTraveller;
    private BirdController m_birdController;
    /// <summary>
    /// Built lazily from a 5000 max distance, the bird's power level and 100 max bounces. It is
    /// kept across junction re-aims so ReduceExtents can shrink it, and nulled when the rage ends
    /// so the next rage rebuilds it from the current power level.
    /// </summary>
    private AimLineGenerator.ExtentParameters m_rageExtents;
    /// <summary>
    /// The actual extents in force before rage aiming began. It is null outside aiming.
    /// </summary>
    private AimLineGenerator.ExtentParameters m_storedExtents;
    private TimeScaleSystem.TimeProfileRequest m_timeProfileRequest;
    private GameObject m_chuckRageParticles;
    private Rigidbody m_rigidbody;
    private SpriteTrailEffect m_electricTrail;
    /// <summary>
    /// Set only at the end of StartRage. Until then OnRageEnded returns at once and impacts play no
    /// sound.
    /// </summary>
    private bool m_active = false;

    protected sealed override void OnRoomStart()
    {
        m_velocityChangedEvent = GetComponent<VelocityChangedEvent>();
        m_aimLineTraveller = GetComponent<AimLineTraveller>();
        m_birdController = GetComponent<BirdController>();
        // GameObject.Find searches the whole scene by name, not just this object's children. The
        // particles start hidden.
        m_chuckRageParticles = GameObject.Find(k_chuckRageParticleName);
        m_chuckRageParticles.SetActive(false);

        m_rigidbody = GetComponent<Rigidbody>();
        // transform.Find looks among this object's children by name.
        Transform electricityTrail = transform.Find(k_electricityTrail);
        m_electricTrail = electricityTrail.GetComponent<SpriteTrailEffect>();
    }

    public override void InitDeferredResponse()
    {
        SetAffectedRules(DeferredResponse.AffectedBy.TIME, false);
        SetAffectedRules(DeferredResponse.AffectedBy.STICKY, true);
    }

    public override void StartRageAiming()
    {
        // A junction re-aim finds the extents already built and reuses the reduced ones instead of
        // rebuilding them.
        if (m_rageExtents == null)
        {
            m_rageExtents = new AimLineGenerator.ExtentParameters(k_extentMaxDistance, m_birdController.GetPowerLevel(), k_extentMaxBounces);
        }

        // store aimline values so that they can be restored when rage is deactivated
        m_storedExtents = SceneSingleton<AimingSystem>.GetInstance().GetAimlineActualExtentParameters();
        SceneSingleton<AimingSystem>.GetInstance().SetActualAimlineExtentParameters(m_rageExtents);

        // A request is made only if none is held, so re-aiming at a junction keeps the existing
        // request instead of adding a second one.
        if (m_timeProfileRequest == null)
        {
            m_timeProfileRequest = SceneSingleton<TimeScaleSystem>.GetInstance().CreateDeferredTimeTimeProfileRequest(gameObject, 0f, 0f);
        }
    }

    public override void CancelRageAiming()
    {
        if (m_timeProfileRequest != null)
        {
            m_timeProfileRequest.Unrequest();
            m_timeProfileRequest = null;
        }

        // restore the previous aimline settings
        SceneSingleton<AimingSystem>.GetInstance().SetActualAimlineExtentParameters(m_storedExtents);
        m_storedExtents = null;
        m_chuckRageParticles.SetActive(false);
    }

    public override void StartRage(AimLine in_aimLine)
    {
        m_aimLineTraveller.SetAimLine(in_aimLine);
        // Travel runs on unscaled time. OnRageEnded switches this back off.
        m_aimLineTraveller.SetUnscaledTime(true);
        // OnRageEnded removes this subscription.
        m_aimLineTraveller.TravelEndedEvent += OnTravelEnded;
        m_aimLineTraveller.SetIgnoreAimLineInvalidation(m_birdController.ShouldIgnoreAimLineInvalidation());
        m_aimLineTraveller.StartTravelling();
        if(m_velocityChangedEvent != null)
        {
            m_velocityChangedEvent.NotifyVelocityChanged(in_aimLine.GetInitialVelocity());
        }

        AppSingleton<AudioSystem>.GetInstance().Play(m_launchRageSfxId);
        AppSingleton<AudioSystem>.GetInstance().Play(m_genericlaunchRageSfxId);

        // Hook up Trail
        m_electricTrail.ClearTrail();
        m_electricTrail.TurnOn(m_rigidbody);

        // Reset Extents
        SceneSingleton<AimingSystem>.GetInstance().SetActualAimlineExtentParameters(m_storedExtents);
        m_storedExtents = null;
        
        // Cool to start Raging once this class is definitely initialized
        m_active = true;
    }

    public override void OnRageActivating()
    {
        AppSingleton<AudioSystem>.GetInstance().Play(m_launchRageBuildUpSfxId);
        AppSingleton<AudioSystem>.GetInstance().Play(m_launchRageBuildUpVoiceId);
        m_chuckRageParticles.SetActive(true);
    }

    public void OnTravelEnded(AimLine in_aimLine, AimLineTraveller.EndReason in_reason)
    {
        // Any end reason other than FINISHED ends the rage at once.
        if (in_reason == AimLineTraveller.EndReason.FINISHED)
        {
            // REST, EXTENT, BREAK and TARGET end the rage. JUNCTION shrinks the rage extents and
            // re-aims. UNTERMINATED only logs an error and leaves the rage running.
            switch (in_aimLine.GetTerminusType())
            {
                case AimLine.TerminusType.REST:
                case AimLine.TerminusType.EXTENT:
                case AimLine.TerminusType.BREAK:
                case AimLine.TerminusType.TARGET:
                    OnRageEnded();
                    break;
                case AimLine.TerminusType.JUNCTION:
                    in_aimLine.ReduceExtents(m_rageExtents);
                    // m_rageExtents is non-null here, so StartRageAiming installs the reduced
                    // extents instead of new ones, after saving the current actual extents.
                    StartRageAiming();
                    break;
                case AimLine.TerminusType.UNTERMINATED:
                    LogUtils.ErrorLog("Aimline unterminated at travel end");
                    break;
            }
        }
        else
        {
            OnRageEnded();
        }
    }

    public override void OnRageEnded()
    {
        if (!m_active)
        {
            return;
        }
        // While m_isPausedDeferrel is set nothing is torn down and m_active stays true, so a later
        // call can still finish the teardown.
        if (m_isPausedDeferrel)
        {
            return;
        }

        m_aimLineTraveller.TravelEndedEvent -= OnTravelEnded;
        m_aimLineTraveller.SetUnscaledTime(false);

        if (m_timeProfileRequest != null)
        {
            m_timeProfileRequest.Unrequest();
            m_timeProfileRequest = null;
        }

        // Clear Electricity Trail
        m_electricTrail.TurnOff();
       
        // Deactivate Charge Sprites
        m_chuckRageParticles.SetActive(false);

        // Reset Ex Extents
        SceneSingleton<AimingSystem>.GetInstance().SetActualAimlineExtentParameters(
            SceneSingleton<AimingSystem>.GetInstance().GetAimlineVisualExtentParameters());
        // Cleared so the next rage builds fresh extents from the power level at that time.
        m_rageExtents = null;

        AppSingleton<AudioSystem>.GetInstance().Play(m_rageStopSfxId);

        m_active = false;
    }

    public void OnAimLineTravellerInwardCollision(GameObject in_object, SimpleCollisionData in_data)
    {
        //Make sure we're going
        if (m_active && !LayerUtils.IsLayerInMask(in_object.layer, LayerMaskConstants.k_rageCollisionIgnore))
        {
            // This check reads the layer from the hit object, not from the collision data.
            AppSingleton<AudioSystem>.GetInstance().Play(m_rageImpactSfxId);
            AppSingleton<AudioSystem>.GetInstance().Play("GenericImpact");
        }
    }
}
