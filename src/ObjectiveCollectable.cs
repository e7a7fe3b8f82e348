/*
 * A collectable objective piece that accepts collection only once. Collectors must pass its
 * InteractionRestricter, or, when there is none, carry a BirdController on a character layer.
 * Collecting starts the player ceremony, adds the level's collect score, and picks the final or
 * normal sound from the remaining room targets. It also interrupts a parent patroller and hides
 * the footprint indicator. Kill then plays an optional animation, waits, runs the
 * objective-complete ceremony and destroys the parent object after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectiveCollectable : Collectable, IIceExplosionResponder
{
    /// <summary>
    /// Seconds waited after Kill before the completion ceremony starts.
    /// </summary>
    private const float k_objectiveCompleteCeremonyDelayModifier = 0.75f;
    /// <summary>
    /// Delay in seconds passed to Destroy for the parent object.
    /// </summary>
    private const float k_collectAnimParticleDuration = 1.0f;
    private const string k_indicatorName = "CollisionFootprintContainer(Clone)";

    private const string k_scoresFile = "CollectObjScores";

    public InteractionRestricter            m_interactionRestricter;

    [Tooltip("Animation to play on collect")]
    public string                           m_collectAnimationName = string.Empty;
    [Tooltip("Drag sub-object to hide while we handle destruction")]
    public GameObject                       m_hideOnKillRoot;
    [Tooltip("Drag sub-object to use this animator instead of one attached")]
    public GameObject                       m_overrideAnimatorObject;
    [Tooltip("Enable change-animation on collect")]
    public bool                             m_animateOnCollect;

    private LevelScoreSystem.GeneralScoreData m_score;
    private ObjectiveCeremonyController m_objectiveCeremonyController;

    private bool m_collected = false;
    private Animator m_animator;

    // unity Lifecycle
    protected sealed override void OnRoomStart()
    {
        m_score = SceneSingleton<LevelScoreSystem>.GetInstance().GetGeneralScoreData(k_scoresFile);

        if (m_overrideAnimatorObject != null)
        {
            m_animator = m_overrideAnimatorObject.GetComponent<Animator>();
        }
        else
        {
            m_animator = GetComponentInChildren<Animator>();
        }

        m_objectiveCeremonyController = GetComponent<ObjectiveCeremonyController>();
    }

    /*
    * Checks
    **/
    protected override bool CanCollect(GameObject in_collectingObject)
    {
        if (m_collected)
            return false;

        // A restricter decides by tag alone. If one exists and refuses, the layer check below is
        // skipped and collection is refused.
        if (m_interactionRestricter != null && m_interactionRestricter.ShouldInteract(in_collectingObject.tag))
            return true;
        else if (m_interactionRestricter == null && 
            (LayerUtils.IsSameLayer(in_collectingObject.layer, LayerConstant.CHARACTER)
            || LayerUtils.IsSameLayer(in_collectingObject.layer, LayerConstant.CHARACTER_WARPING)))
        {
            // The layer alone is not enough; the collector must also carry a BirdController.
            return in_collectingObject.GetComponent<BirdController>() != null;
        }
        
        return false;
    }

    protected override void Collect(GameObject in_collectingObject)
    {
        // Guards against a second collect. m_collected is set only after the ceremony, score and
        // sound.
        if (m_collected)
            return;

        m_objectiveCeremonyController.StartPlayerCompleteActionCeremony();

        SceneSingleton<LevelScoreSystem>.GetInstance().AddScore(m_score.General, gameObject.transform.position);
        
        // A remaining count of exactly 1 selects the final-collect sound; any other value plays
        // the normal one.
        if(AppSingleton<ObjectiveSystem>.GetInstance().GetRemainingRoomTargets() == 1.0f)
            AppSingleton<AudioSystem>.GetInstance().Play("FinalObjectiveCollected");
        else
            AppSingleton<AudioSystem>.GetInstance().Play("ObjectiveCollected");

        m_collected = true;

        // Requires a parent transform; that same parent is what ScheduleDestructionAnimation
        // destroys.
        PatrollerController patroller = gameObject.transform.parent.GetComponent<PatrollerController>();
        if (patroller != null)
            patroller.OnStuckInterruption(true);

        Transform indicator = this.transform.FindChild(k_indicatorName);
        if (indicator != null)
            indicator.gameObject.SetActive(false);
    }

    // IIceExplosionResponder
    public bool OnIceExplosionResponse()
    {
        if (m_animator != null)
        {
            m_animator.StopPlayback();
            m_animator.enabled = false;
        }

        // Returns true whether or not an animator was found.
        return true;
    }

    // Interactable
    protected override void Kill()
    {
        StartCoroutine(ScheduleDestructionAnimation());
    }

    private IEnumerator ScheduleDestructionAnimation()
    {
        if (m_animateOnCollect && m_animator != null)
            m_animator.Play(m_collectAnimationName);

        // Example: the ceremony starts 0.75 s after Kill, and the parent is destroyed 1.0 s after
        // that, about 1.75 s in all, measured in scaled time.
        yield return new WaitForSeconds(k_objectiveCompleteCeremonyDelayModifier);
        // Parents the effect to m_overrideAnimatorObject when set; otherwise it stays where it spawned.
        m_objectiveCeremonyController.StartObjectiveCompleteCeremony(m_overrideAnimatorObject != null ? m_overrideAnimatorObject.transform : null);
        Destroy(gameObject.transform.parent.gameObject, k_collectAnimParticleDuration);

        // Hiding happens as soon as the destroy is scheduled, not when it completes.
        if (m_hideOnKillRoot != null)
            m_hideOnKillRoot.SetActive(false);
    }
}
