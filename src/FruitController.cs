/*
 * Runs a fruit's destroy-and-regrow cycle and keeps its capsule collider matched to the rendered
 * fruit. The regeneration responder's start event hides the fruit. Its completion event resets the
 * chunk spawner and waits, and the update loop regrows the fruit once the area around it is
 * reported clear. Every late update scales the capsule from the renderer's current bounds, or
 * disables it while the renderer is off.
 */
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(FruitChunkSpawner))]
[RequireComponent(typeof(FruitViewController))]
[RequireComponent(typeof(RegenerateHealthResponder))]
[RequireComponent(typeof(CapsuleCollider))]
[RequireComponent(typeof(SpawnerHealthResponder))]
[RequireComponent(typeof(AimLineInvalidator))]
public class FruitController : RoomBehaviour
{
    enum State
    {
        NONE = -1,
        IDLE = 0,
        DESTROYED = 1,
        WAIT_REGENERATION = 2,
        REGENERATE = 3
    }

    private CapsuleCollider m_collider;
    private RegenerateHealthResponder m_regenerator;
    private FruitViewController m_viewController;
    private FruitChunkSpawner m_chunker;
    private AimLineInvalidator m_aimLineInvalidator;

    private State m_currentState = State.NONE;

    /// <summary>
    /// Centre and radius of the sphere that must be clear before regrowing, taken from the renderer
    /// bounds at start.
    /// </summary>
    private Vector3 m_freeAreaPosition = Vector3.zero;
    private float m_freeAreaRadius = float.MinValue;

    // collider values tracking so we're able to scale them to match the render
    private float m_initialColliderHeight;
    private float m_initialColliderRadius;
    private float m_intitialRenderExtents;

    protected sealed override void OnRoomStart()
    {
        m_regenerator = GetComponent<RegenerateHealthResponder>();
        m_regenerator.OnRegenerationStarted += OnRegenerationStarted;
        m_regenerator.OnRegenerationCompleted += OnRegenerationCompleted;

        m_collider = GetComponent<CapsuleCollider>();
        m_viewController = GetComponent<FruitViewController>();
        m_chunker = GetComponent<FruitChunkSpawner>();
        m_aimLineInvalidator = GetComponent<AimLineInvalidator>();

        Bounds bounds = m_viewController.GetRendererBounds();
        // The radius is 0.6 of the bounds' half-diagonal: extents of (1, 1, 1) give about 1.73 *
        // 0.6 = 1.04.
        m_freeAreaRadius = bounds.extents.magnitude * 0.6f;
        m_freeAreaPosition = bounds.center;

        // setup the centroid based on the fruit mesh's x origin, to prevent knockouts going through warped fruits
        m_collider.center = bounds.center - gameObject.transform.position;

        // store these for later use
        m_initialColliderHeight = m_collider.height;
        m_initialColliderRadius = m_collider.radius;

        // Reference size for the per-frame collider scaling.
        m_intitialRenderExtents = bounds.extents.magnitude;

        ChangeState(State.IDLE);
    }

    protected sealed override void OnRoomUpdate()
    {
        switch (m_currentState)
        {
            case State.WAIT_REGENERATION:
                {
                    // The fruit stays in this state for as long as PhysicsUtils reports colliders
                    // in the free-area sphere, and the check is repeated every frame.
                    if (!PhysicsUtils.SphereContainsColliders(gameObject.layer, m_freeAreaPosition, m_freeAreaRadius,
                            true, LayerConstant.GROUND, LayerConstant.SLOPE))
                    {
                        ChangeState(State.REGENERATE);
                    }
                    break;
                }
            // These states wait on regenerator events, so nothing is polled.
            case State.IDLE:
            case State.DESTROYED:
            case State.REGENERATE:
                {
                    break;
                }
        }
    }

    private void ChangeState(State in_newState)
    {
        switch (in_newState)
        {
            case State.DESTROYED:
                {
                    m_viewController.ShowDestroy();
                    // Aim lines are rebuilt because the next late update switches the collider off
                    // once the renderer is hidden.
                    m_aimLineInvalidator.Invalidate();
                    break;
                }
            case State.WAIT_REGENERATION:
                {
                    m_chunker.ResetMultiShotChunks();
                    break;
                }
            case State.REGENERATE:
                {
                    // Starts the grow animation. The renderer itself is re-enabled by
                    // FruitGrowStateMecanimBehaviour when the animator enters the grow state.
                    m_viewController.ShowGrow();
                    m_aimLineInvalidator.Invalidate();

                    // once regenned, just step back to idle
                    ChangeState(State.IDLE);
                    break;
                }
        }

        m_currentState = in_newState;
    }

    private void OnRegenerationStarted()
    {
        ChangeState(State.DESTROYED);
    }

    private void OnRegenerationCompleted()
    {
        ChangeState(State.WAIT_REGENERATION);
    }

    protected sealed override void OnObjectDestroy()
    {
        // m_regenerator is assigned only in OnRoomStart, so it is null if destruction comes first.
        if (m_regenerator != null)
        {
            m_regenerator.OnRegenerationStarted -= OnRegenerationStarted;
            m_regenerator.OnRegenerationCompleted -= OnRegenerationCompleted;
        }
    }

    protected sealed override void OnRoomLateUpdate()
    {
        if (m_viewController.IsRendererEnable())
        {
            // when renderer is active, we must match the capsule extents to the renderer extents per frame
            // as the renderer may be animating

            Bounds rendererBounds = m_viewController.GetRendererBounds();
            // The scale is the current half-diagonal over the one at start. An animation at half
            // size gives 0.866 / 1.732 = 0.5, which halves both radius and height.
            float scale = rendererBounds.extents.magnitude / m_intitialRenderExtents;

            m_collider.enabled = true;
            m_collider.radius = m_initialColliderRadius * scale;
            m_collider.height = m_initialColliderHeight * scale;
        }
        else
        {
            // A hidden fruit has no collider, so nothing hits it or is blocked by it.
            m_collider.enabled = false;
        }
    }
}
