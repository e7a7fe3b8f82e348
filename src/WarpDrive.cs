/*
 * Lets a bird pass through world geometry while one or more warp requests are active. Callers get
 * an InstanceParameters from RequestActivation, and requests are kept sorted by priority. The
 * first request's layer becomes the object's layer, and the summed damage goes to the mock-bird
 * trigger. After launch, each frame counts down every request's time. A request that expires or is
 * released while the bird is inside geometry is only flagged, then removed once the bird leaves.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(SphereCollider))]
public class WarpDrive : RoomBehaviour
{
    public enum WarpType
    {   
        NONE,
        POWERUP,
        RAGEPOWER,
        COUNT,
    };

    public class InstanceParameters
    {
        public int m_priority;
        public LayerConstant m_layer;
        public int m_damage;
        public float m_timeLeft;
        /// <summary>
        /// Set when deactivation is requested while inside geometry. OnNoLongerInsideGeometry
        /// removes flagged requests.
        /// </summary>
        public bool m_remove;
        public WarpType m_warpType;
    }

    /// <summary>
    /// The object's layer before warping started, restored by DeactivateWarping.
    /// </summary>
    private int m_previousLayer;
    private Launcherball m_launcherBall;

    private List<InstanceParameters> m_instances = new List<InstanceParameters>();
    /// <summary>
    /// Sum of m_damage over all current requests, recomputed after every add or remove. For
    /// example, requests of 5 and 10 give 15.
    /// </summary>
    private int m_damageSent;

    private bool m_warpingActive;
    private bool m_insideGeometry;
    /// <summary>
    /// Turned on by the launcher ball's launch and off by DeactivateWarping. Request timers tick
    /// only while it is set.
    /// </summary>
    private bool m_timerActive;

    private SecondaryLayerObserver m_secondaryLayerObserver;
    private AimLineTraveller m_aimLineTraveller;
    private WarpMockBirdTrigger m_mockBird;
    private BirdViewController m_birdViewController;

    protected sealed override void OnRoomAwake()
    {
        m_aimLineTraveller = this.GetComponent<AimLineTraveller>();
        m_secondaryLayerObserver = this.GetComponent<SecondaryLayerObserver>();
        m_launcherBall = this.GetComponent<Launcherball>();
        m_mockBird = this.gameObject.GetComponentInChildren<WarpMockBirdTrigger>();
        m_mockBird.OnInsideIndestructableWorldGeometry += OnInsideGeometry;
        m_mockBird.OnOutsideIndestructableWorldGeometry += OnNoLongerInsideGeometry;
        m_birdViewController = this.GetComponent<BirdViewController>();
    }

    private void ActivateWarping()
    {
        // The guard keeps the saved layer from being overwritten by a warping layer if activation
        // were reached again.
        if(!m_warpingActive)
        {
            m_previousLayer = this.gameObject.layer;
            this.gameObject.layer = (int)GetCurrentWarpingLayer();

            m_secondaryLayerObserver.m_layer = LayerConstant.CHARACTER;
            m_secondaryLayerObserver.m_enabled = true;

            m_mockBird.SetMockBirdActive(true);
            m_aimLineTraveller.SetTriggerObservedEvents(true);

            m_warpingActive = true;
        }
    }

    private void DeactivateWarping()
    {
        if(m_warpingActive)
        {
            this.gameObject.layer = m_previousLayer;

            m_secondaryLayerObserver.m_enabled = false;
            m_aimLineTraveller.SetTriggerObservedEvents(false);

            m_mockBird.SetMockBirdActive(false);

            m_warpingActive = false;
            m_timerActive = false;

            SceneSingleton<UIPowerupSelectionController>.GetInstance().SetWarpingActive(false);

            // Travel still in progress is interrupted when warping ends.
            if(m_aimLineTraveller.IsTravelling())
            {
                m_aimLineTraveller.InterruptTravelling();
            }   
        }
    }

    private void RemoveVisualEffect(WarpType in_warpType)
    {
        // Only POWERUP requests cancel the warp power-up and its view effect. RAGEPOWER and other
        // types change nothing here.
        if(in_warpType == WarpType.POWERUP)
        {
            SceneSingleton<PowerUpSystem>.GetInstance().CancelPowerup(InventoryItemType.POWERUP_WARP);
            m_birdViewController.TryRemovePowerupEffect(InventoryItemType.POWERUP_WARP);
        }
    }

    private void OnInsideGeometry()
    {
        m_insideGeometry = true;
    }

    private void OnNoLongerInsideGeometry()
    {
        m_insideGeometry = false;

        // Iterates backwards because RemoveInstance deletes from the list.
        for(int iter = (m_instances.Count - 1); iter >= 0; --iter)
        {
            if(m_instances[iter].m_remove)
            {
                RemoveInstance(m_instances[iter]);
            }
        }

        if(m_warpingActive && m_instances.Count == 0)
        {
            DeactivateWarping();
            m_launcherBall.OnLaunched -= OnLaunched; 
        }
    }

    public InstanceParameters RequestActivation(int in_priority, WarpType in_warpType, LayerConstant in_layer, float in_activeTime, int in_damageOnHit)
    {
        var parameters = new InstanceParameters();
        parameters.m_priority = in_priority;
        parameters.m_layer = in_layer;
        parameters.m_damage = in_damageOnHit;
        parameters.m_timeLeft = in_activeTime;
        parameters.m_warpType = in_warpType;

        int iter = 0;
        // The scan stops at the first request whose priority is not lower, so a new request goes
        // ahead of equal priorities. Inserting priority 3 into [1, 3] gives [1, new 3, old 3].
        for(; iter < m_instances.Count && m_instances[iter].m_priority < parameters.m_priority; ++iter)
        {   
        }
        m_instances.Insert(iter, parameters);

        // The first request turns warping on and starts listening for launch.
        if(m_instances.Count == 1)
        {
            ActivateWarping();
            m_launcherBall.OnLaunched += OnLaunched;
        }

        // Layer and damage are recomputed on every add, even when warping was already on.
        OnInstancesChanged();

        return parameters;
    }

    public void RequestDeactivation(InstanceParameters in_parameters)
    {
        // While the bird is inside geometry, the request is only flagged and stays in the list.
        if(m_insideGeometry)
        {
            in_parameters.m_remove = true;
        }
        else
        {
            RemoveInstance(in_parameters);
        }
    }

    private void RemoveInstance(InstanceParameters in_parameters)
    {
        // Remove returns false for a request not in the list, so removing the same request twice
        // does nothing the second time.
        if(m_instances.Remove(in_parameters))
        {
            RemoveVisualEffect(in_parameters.m_warpType);

            if(m_instances.Count == 0)
            {
                DeactivateWarping();
                m_launcherBall.OnLaunched -= OnLaunched;  
            }

            // After the last request is removed, this runs after DeactivateWarping, so the layer
            // ends as CHARACTER rather than the restored previous layer.
            OnInstancesChanged();
        }
    }

    protected sealed override void OnRoomUpdate()
    {
        if(m_timerActive)
        {
            // Iterates backwards because RequestDeactivation can remove entries. A 3-second
            // request is removed about 3 seconds of GAME time after launch. Inside geometry it
            // stays in the list and is flagged again each frame.
            for(int iter = (m_instances.Count - 1); iter >= 0; --iter)
            {
                m_instances[iter].m_timeLeft -= Time.getDeltaTime(Time.Channel.GAME);
                if(m_instances[iter].m_timeLeft <= 0.0f)
                {
                    RequestDeactivation(m_instances[iter]);
                }
            }
        }
    }

    private void OnInstancesChanged()
    {
        UpdateCurrentWarpingLayer();
        UpdateDamageToSend();
        m_mockBird.SetDamageToSend(m_damageSent);
    }

    private void UpdateDamageToSend()
    {
        m_damageSent = 0;

        for(int iter = 0; iter < m_instances.Count; ++iter)
        {
            m_damageSent += m_instances[iter].m_damage;
        }
    }

    private void UpdateCurrentWarpingLayer()
    {
        this.gameObject.layer = (int)GetCurrentWarpingLayer();
    }

    public LayerConstant GetCurrentWarpingLayer()
    {
        // Index 0 holds the lowest priority number, so that request's layer wins. With no requests
        // the layer is CHARACTER.
        return (m_instances.Count > 0) ? m_instances[0].m_layer : LayerConstant.CHARACTER;
    }

    public void OnLaunched()
    {
        m_timerActive = true;
        SceneSingleton<UIPowerupSelectionController>.GetInstance().SetWarpingActive(true);
    }
}
