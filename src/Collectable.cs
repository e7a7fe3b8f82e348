using UnityEngine;

/// <summary>
/// The base class for all collectables, augments their actions based on their collections types
/// </summary>
public abstract class Collectable : RoomBehaviour, IAimLineCollision, IAimLineTravellerCollision
{
    [Tooltip("Set > 0 to delay the collected event after it is requested")]
    public float m_collectEventDelay = 0;

    /// <summary>
    /// Delegate type for OnCollected events.
    /// </summary>
    public delegate void CollectedDelegate(GameObject in_collectingObject);

    /// <summary>
    /// Event fired when "TryCollect" has collected the collectable via code. Used to register for logic events.
    /// </summary>
    public event CollectedDelegate OnCollected;

    /// <summary>
    /// Method called by classes that extend this class that checks if an object is able to pick up this object
    /// </summary>
    /// <param name="in_collectingObject">The GameObject that tried to pick up this object</param>
    /// <returns>Returns a bool that is true of the input object should be able to pick up this object and false if not</returns>
    protected abstract bool CanCollect(GameObject in_collectingObject);

    /// <summary>
    /// An abstract method that the classes that extend this class should use to define their collection behaviours
    /// </summary>
    /// <param name="in_collectingObject">The GameObject that collected this object</param>
    protected abstract void Collect(GameObject in_collectingObject);

    /// <summary>
    /// Method called by classes that extend this class that should perform the end-of-life actions for this object.
    /// </summary>
    protected abstract void Kill();

    /// <summary>
    /// Check if collision should trigger a collect event
    /// </summary>
    /// <param name="in_collider">Collider for collided object</param>
    private void OnTriggerEnter(Collider in_collider)
    {
        if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex))
        {
            return;
        }

        //If object has a Rigidbody then a) it can affect us and b) it can do
        //so through a collider. Note that we can't test this through the 'in_collider.isTrigger'
        //property as it can be false even on obejct's with a rigidbody attached (as is 
        //the case for the Bird Pig).
        if (in_collider.attachedRigidbody != null)
        {
            TryCollect(in_collider.gameObject);
        }
    }

    /// <summary>
    /// Gets called when the aimline trajectory collider triggers a collision, we don't want the
    /// aimline to collide with collectables so return false
    /// </summary>
    public bool OnAimLineCollision(RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new)
    {
        // The aim line passes through collectables, and this interaction is marked as removed from
        // its history.
        out_history.m_removed = true;
        return false;
    }

    /// <summary>
    /// Gets called when an aimline traveller passes over the collider, use this to do the usual
    /// TryCollect action as we don't care that it wasn't collided with normally as aimline travellers
    /// should still be enabled to collect so they can earn power ups even if in the middle of an active
    /// explosion etc when the object was collected
    /// </summary>
    public void OnAimLineTravellerCollision(AimLineTraveller in_traveller, SimpleCollisionData in_data)
    {
        TryCollect(in_traveller.gameObject);
    }

    /// <summary>
    /// Methods that concrete classes should call to headlessly collect the collectables
    /// </summary>
    public void AutoCollect()
    {
        // A null collector skips CanCollect, so Collect and OnCollected must accept null.
        BeginCollect(null);
    }

    /// <summary> 
    /// Checks to whether collection is permitted before attempting to collect the collectable.
    /// </summary>
    /// <param name="in_collectingObject">GameObject that is trying to collect the collectable.</param>
    /// <returns>Returns true on sucessfull collection.</returns>
    public bool TryCollect(GameObject in_collectingObject)
    {
        if (CanCollect(in_collectingObject))
        {
            BeginCollect(in_collectingObject);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Begin the actual collection actions - If collect is delayed then this method will be called with a delay
    /// </summary>
    /// <param name="in_collectingObject">The GameObject that is collecting this collectable</param>
    private void BeginCollect(GameObject in_collectingObject)
    {
        // Collect runs before the event fires. With a delay, the event may fire after Kill has
        // run, so handlers must cope with a killed object.
        Collect(in_collectingObject);

        // Fire collection events.
        if (OnCollected != null)
        {
            // The delay is checked when collection happens, and only when there are listeners at
            // that moment.
            if (m_collectEventDelay > 0)
            {
                StartCoroutine(CoroutineUtils.Schedule(m_collectEventDelay, () =>
                {
                    OnCollected(in_collectingObject);
                }));
            }
            else
            {
                OnCollected(in_collectingObject);
            }

        }

        AnalyticsEventSystem.GetInstance().CreateData(AnalyticMicroEvents.COLLECT, new string[] { this.name });

        // Kill always runs last, after analytics. Nothing shown stops a second collect before Kill
        // takes effect.
        Kill();
    }

    /// <summary>
    /// Called by the aimline generation to check whether we should log interactions with this object - i.e. do we want it to offset, reflect etc based on the object, in this case yes
    /// </summary>
    public bool CollisionShouldCreateAimLineInteractionHistory()
    {
        return true;
    }
}
