using UnityEngine;

/// <summary>
/// Sticky power-up: the ball clings to Stickable surfaces and is relaunched from there, using one
/// stick per relaunch.
/// </summary>
[RequireComponent(typeof(SphereCollider))]
public class StickyPowerUp : PowerUp, IAimLineTravellerInwardCollision
{
    public class StickyConfig
    {
        private int m_stickCount = 0;

        public int StickCount
        {
            get { return m_stickCount; }
            set { m_stickCount = value; }
        }

        public static StickyConfig GetConfigForLevel(int in_powerLevel)
        {
            StickyConfig[] configs = JsonUtils.ParseJsonFileFromAssetBundle<StickyConfig[]>(k_configResourcePath, JsonUtils.LoadType.DOWNLOAD).GetValue();
            // Indexed by power level, so the config file needs an entry for each level used.
            return configs[in_powerLevel];
        }
    }

    const string k_configResourcePath = "Metadata/Powerups/Sticky";
    const string k_prefabResoucePath = "PowerUps/StickyPowerUp";
	const string k_scoreFileId = "StickyScores";

    bool m_initialised = false;

    int m_remainingSticks;

	SphereCollider m_sphereCollider;
	GameObject m_parentGO;

	BirdController m_birdController;
	BirdViewController m_birdViewController;
	Stickable m_stickable;

	LevelScoreSystem.GeneralScoreData m_score;

    public static string ResourcePrefab
    {
        get { return k_prefabResoucePath; }
    }

    public override InventoryItemType PowerUpType
    {
        get { return InventoryItemType.POWERUP_STICKY; }
    }

    public override InventoryItemType PowerUpBuffType
    {
        get { return InventoryItemType.POWERUPBUFF_STICKY; }
    }

    protected sealed override void OnRoomStart()
    {
        // Init may already have found references, so they are looked up at most once.
        if (!m_initialised)
        {
            FindReferences();
        }
    }

#region Initialisation
    void FindReferences()
    {
        m_sphereCollider = GetComponent<SphereCollider>();
		m_parentGO = transform.parent.gameObject;

		m_birdController = m_parentGO.GetComponent<BirdController>();
		m_birdViewController = m_parentGO.GetComponent<BirdViewController>();

		//We need the SO that controls how the sticky works at the moment
		m_score = SceneSingleton<LevelScoreSystem>.GetInstance().GetGeneralScoreData(k_scoreFileId);

        m_initialised = true;
    }

    public override void Init(int in_powerLevel)
    {
        if (!m_initialised)
        {
            FindReferences();
        }

        name = InventoryItemType.POWERUP_STICKY.ToString();

		//Initialise the internal members
        m_remainingSticks = StickyConfig.GetConfigForLevel(in_powerLevel).StickCount;

		//Make the sticky powerup match the parent bird's sphere collider
		SphereCollider parentSphere = m_parentGO.GetComponent<SphereCollider>();
		m_sphereCollider.radius = parentSphere.radius;
		m_sphereCollider.center = parentSphere.center;

		//Interrupt the bird
		AimLineTraveller travellerScript = m_parentGO.GetComponent<AimLineTraveller>();
		travellerScript.CacheInwardCollisionResponders();

		// If applied mid-flight, the aim-line travel is handed back to the rigidbody at the
		// current velocity so the ball keeps moving and can hit physics surfaces.
		if(travellerScript.IsTravelling())
		{
			Rigidbody body = m_parentGO.GetComponent<Rigidbody>();
			body.velocity = travellerScript.GetCurrentTravellingVelocity();
			travellerScript.InterruptTravelling();
		}

		//Use the AimlinePowerup to sort out a bigger aimline
		SceneSingleton<AimingSystem>.GetInstance().SetDefaultAimlineExtents(true, false);

		//Start showing the powerup on the bird
		m_birdViewController.ShowPowerup(InventoryItemType.POWERUP_STICKY);

		AppSingleton<AudioSystem>.GetInstance().Play("StickyPowerupActivated");
    }
#endregion

#region PowerUp methods
	public override void OnRelease()
    {
		m_birdViewController.RemoveAllPowerupEffects();

		if(m_stickable != null)
		{
			// Detaching releases this ball from the surface's count so its interrupts and deferred
			// responses are undone.
			m_stickable.OnStickyDetached(m_parentGO);
			m_stickable = null;
		}

		if(m_parentGO != null)
		{
			// Must run before the parent reference is cleared, since the re-cache below needs the
			// parent.
			transform.SetParent(null); 	//We want to unhitch from the bird so that we don't get rogue references to components that have been removed (i.e. AimLineTraveller)
										//We might want the bird to take a reference to this class to make sure we are destroyed on time

			AimLineTraveller travellerScript = m_parentGO.GetComponent<AimLineTraveller>();
			if(travellerScript != null)
				travellerScript.CacheInwardCollisionResponders();

			m_parentGO = null;
		}

        //Revert back to using the default aimline extents
        SceneSingleton<AimingSystem>.GetInstance().SetDefaultAimlineExtents(false, false);

        m_sphereCollider = null;
		m_remainingSticks = 0;
		m_birdController = null;
		m_birdViewController = null;
	}
#endregion

#region Collision Methods
	void OnTriggerEnter(Collider in_collider)
	{
		if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex))
			return;

		if(IsCollidable(in_collider.gameObject))
		{
			HandleAttachment(in_collider.gameObject);
		}
	}

	void HandleAttachment(GameObject in_hitObj)
	{
		// Assumes a Stickable exists; IsCollidable checks this before both callers reach here.
		m_stickable = in_hitObj.GetComponent<Stickable>();
		m_stickable.OnStickyAttached(m_parentGO);

		AppSingleton<AudioSystem>.GetInstance().Play("StickyBounce");

		//Interrupt the bird here
		m_birdController.StartStuck();
		// Each attachment scores once at the attach point.
		SceneSingleton<LevelScoreSystem>.GetInstance().AddScore(m_score.General, transform.position);
	}
#endregion

#region Behaviours
	public override bool IsActive()
	{
		return m_remainingSticks > 0;
	}

	public bool IsStuck()
	{
		return m_stickable != null;
	}

	public bool ShouldShowOnAimline()
	{
        // While stuck with one stick left, the next launch spends the last stick, so no further
        // stick is shown.
        return m_stickable == null || m_remainingSticks > 1;
	}

	bool IsCollidable(GameObject in_collidedObject)
	{
		if(in_collidedObject.GetComponent<Stickable>() != null)
		{
			// Swinging birds never stick, and a ball already stuck cannot attach elsewhere.
			if(!m_birdController.IsInSwingingState())
				return IsActive() && m_stickable == null;
		}

		return false;
	}

	public bool WillStickNextCollision()
	{
		// Example: stuck with 1 stick left gives false, since relaunch uses the last one; unstuck
		// with any count gives true.
		return m_remainingSticks > 1 || m_stickable == null;
	}

	public void LaunchFromStuck(AimLine in_aimLine)
	{
		AimLineTraveller travellerScript = m_parentGO.GetComponent<AimLineTraveller>();
		travellerScript.SetAimLine(in_aimLine);
		travellerScript.StartTravelling();

		//We need to notify the scoring system that the velocity has been changed, otherwise the multipliers don't work mid-launch
            VelocityChangedEvent velocityEvent = m_parentGO.GetComponent<VelocityChangedEvent>();

            if (velocityEvent != null)
            {
                velocityEvent.NotifyVelocityChanged(in_aimLine.GetInitialVelocity());
            }

		if(m_stickable != null)
		{
			// Detach and stop-stuck happen after travel starts so the ball leaves on the new aim
			// line.
			m_stickable.OnStickyDetached(m_parentGO);
			m_birdController.StopStuck();
			//We need to add the reverted collisioncontroller, this is now done on the object we are stuck to

			BirdBounceMomentumController momentum = m_stickable.GetComponent<BirdBounceMomentumController>();

			if(momentum != null)
			{
				//Get the direction of the shot and then flip it so it comes out of the surface we are on
				momentum.velocity = in_aimLine.GetInitialVelocity() * -1.0f;

				//Get the line cross that gives us a line through the plane(we get exact same axis we would get if the bird was thrown at it actually)
				Vector3 collisionAxis = Vector3.Cross(in_aimLine.GetInitialVelocity(), momentum.velocity);

				//Resolve the collision
				momentum.ResolveCollision(m_stickable.gameObject, collisionAxis, true);
			}
		}

		m_remainingSticks--;
		if(m_remainingSticks <= 0)
		{
			// Releasing here sets m_parentGO and other references to null; nothing after this may
			// use them.
			SceneSingleton<PowerUpSystem>.GetInstance().RemoveActivePowerUp();
		}

        m_stickable = null;
	}

	public void OnAimLineTravellerInwardCollision(GameObject in_object, SimpleCollisionData in_data)
	{
		if(IsCollidable(in_object))
		{
			HandleAttachment(in_object);
		}
	}

	public GameObject GetObjectStuckTo()
	{
		// Throws when not stuck; check IsStuck first.
		return m_stickable.gameObject;
	}
#endregion
}
