using UnityEngine;

/// <summary>
/// Moves one object down from a hover point to its drop location with simple gravity, bouncing
/// until it has landed k_maxBouncesCount times, and then hands it back to physics.
/// </summary>
public class LuckyDrop
{
    const float k_initialDropSpeed = -10.0f;   
    /// <summary>
    /// Units per second squared. With speed starting at -10, the first fall from height 20 takes
    /// roughly 1.2 s.
    /// </summary>
    const float k_gravity = 19.8f;             
    /// <summary>
    /// Each bounce keeps 15% of the impact speed and points it upward, so an impact at 20 rebounds
    /// at 3.
    /// </summary>
    const float k_restitutionCoefficient = 0.15f; 
    const int k_maxBouncesCount = 4;

    LuckyDropType m_dropType = LuckyDropType.TNT;
    readonly Vector3 k_hoverHeight     = new Vector3(0, 20, 0);

    GameObject m_droppedObject;
    Rigidbody m_droppedRigidBody = null;
    GameObject m_objectToSpawn;
    LuckyDropLocation m_luckyDropLocation;
    float m_speed = k_initialDropSpeed;
    float m_startDelay;
    int m_prevLayer;
    bool m_playedSound = false;
    int m_bouncesCount = 0;
    bool m_active = true;

    public LuckyDrop(GameObject in_droppedObject, LuckyDropLocation in_dropLocator, float in_delay, int in_tempLayer, LuckyDropType in_type, GameObject in_objectToSpawn = null) 
    {
        if( in_type == LuckyDropType.TOY_CRATE && in_objectToSpawn == null ) {
            LogUtils.WarningLog(string.Format ("{0}::ctor: in_type == {1} and in_objectToSpawn is null", GetType (), in_type ));
        } else if ( in_type != LuckyDropType.TOY_CRATE && in_objectToSpawn != null ) {
            LogUtils.WarningLog(string.Format ("{0}::ctor: in_type == {1} and in_objectToSpawn is not null, however in_objectToSpawn will be never used ", GetType (), in_type ));
        }

        m_startDelay = in_delay;
        // The original layer is saved so it can be restored near the ground and again in EndDrop.
        m_prevLayer = in_droppedObject.layer;
        m_luckyDropLocation = in_dropLocator;
        if( in_tempLayer >= 0 )
        {
            in_droppedObject.layer = in_tempLayer;
        }
        m_dropType = in_type;
        m_playedSound = false;
        m_droppedObject = in_droppedObject;
        m_objectToSpawn = in_objectToSpawn;
        m_droppedRigidBody = m_droppedObject.GetComponent<Rigidbody>();
        if( m_droppedRigidBody != null )
        {
            // The rigidbody is made kinematic during the scripted fall so physics does not fight
            // the manual movement; EndDrop turns it back off.
            m_droppedRigidBody.isKinematic = true;
        }
        m_droppedObject.SetActive(true);
        m_droppedObject.transform.SetParent(m_luckyDropLocation.transform);
        m_droppedObject.transform.localPosition = k_hoverHeight;
        m_droppedObject.transform.localRotation = Quaternion.identity;

        // preset objectToSpawn if we have dropping toy crate
        if (m_dropType == LuckyDropType.TOY_CRATE && m_objectToSpawn != null) 
        {
            // The crate's content is parked hidden at the location and only shown when EndDrop
            // runs.
            m_objectToSpawn.transform.SetParent (m_luckyDropLocation.transform);
            m_objectToSpawn.transform.localPosition = Vector3.zero;
            m_objectToSpawn.transform.localRotation = Quaternion.identity;
            m_objectToSpawn.SetActive (false);
        }
    }

    Vector3 LocalPosition {
        get{ return m_droppedObject.transform.localPosition; }
        set{ m_droppedObject.transform.localPosition = value; }
    }

    public bool PlayedSound
    {
        get{ return m_playedSound; }
        set{ m_playedSound = value; }
    }

    public bool Active
    {
        get{ return m_active; }
    }

    public LuckyDropType DropType
    {
            get{ return m_dropType; }
    }

    // return true if drop location occupied to prevent spawning more than one thing
    public bool IsDropLocationOccupied ( LuckyDropLocation in_locationToCheck )
    {
        return m_active && m_luckyDropLocation == in_locationToCheck;
    }
        
    public bool Update(float in_deltaTime)
    {
        if( m_active )
        {
            // handle case: our dropped object might be removed during the drop, 
            // should update count properly, do NOT take for granted that all objects are not null
            if (m_droppedObject == null || !m_droppedObject.activeSelf ) {
                // The object was destroyed or disabled by something else; whatever is left is
                // released and the drop is made inactive.
                ReleaseContent();
                m_active = false;
            }
        }
        
        // we are removed in previous iteration, do nothing here
        if( !m_active  )
        {            
            return false;
        }

        // check for step delay first
        if ( m_startDelay > 0.0f )
        {
            m_startDelay -= in_deltaTime;
            return false;
        }

        // Only the ghost layer is checked, whatever layer the caller passed in as its temporary
        // layer. The original layer comes back once the object is within 1 unit of the ground.
        if( m_droppedObject.layer == LayerUtils.LayerConstantToLayer(LayerConstant.GHOST) )
        {
            if( LocalPosition.y < 1.0f)
            {
                m_droppedObject.layer = m_prevLayer;
            }
        }

        bool bounced = false;
        // x and z are forced to 0, so the object only moves straight down under its location.
        LocalPosition = new Vector3(0.0f, LocalPosition.y + m_speed * in_deltaTime, 0.0f); 

        if( LocalPosition.y < 0.0f ) 
        {
            LocalPosition = Vector3.zero; 
            bounced = true;
            m_bouncesCount++;
        }

        if( bounced )
        {
            m_speed = Mathf.Abs(m_speed) * k_restitutionCoefficient;
        }
        else
        {
            m_speed -= in_deltaTime * k_gravity;
        }

        // Returns true on every bounce frame, not just at the end; the generator uses PlayedSound
        // so it only counts the first one.
        bool isComplete = bounced;
        if( m_bouncesCount >= k_maxBouncesCount ) 
        {
            EndDrop();
            isComplete = true;
        }

        return isComplete;
    }

    /// <summary>
    /// Used when the dropped object goes away early; both the content and the container are
    /// released.
    /// </summary>
    void ReleaseContent()
    {
        if(  m_objectToSpawn != null )
        {
            GameObjectUtils.ReleasePooledObjectOrDestory( m_objectToSpawn, 0.0f);
            m_objectToSpawn = null;
        }

        if( m_droppedObject != null )
        {
            GameObjectUtils.ReleasePooledObjectOrDestory( m_droppedObject, 0.0f);
            m_droppedObject = null;
        }
    }

    public void EndDrop()
    {
        // Safe to call more than once: every step is guarded or only sets values.
        m_active = false;
        m_speed = 0.0f;
        if( m_droppedRigidBody != null )
        {
            m_droppedRigidBody.isKinematic = false;
        }
        if( m_droppedObject != null )
        {
            m_droppedObject.layer = m_prevLayer;
            m_droppedObject.transform.localPosition = Vector3.zero; 
        }
        // in the case with toy crate we have own spawned object and dropped object
        // so we have to deactivate dropped object only, do NOT destroy it
        // release dropped container but leave content 
        if (m_dropType == LuckyDropType.TOY_CRATE) 
        {
            if (m_objectToSpawn != null)
            {
                m_objectToSpawn.SetActive (true);
            }
            if( m_droppedObject != null )
            {
                GameObjectUtils.ReleasePooledObjectOrDestory(m_droppedObject, 0.0f);
                m_droppedObject = null;
            }
        }
    } 





}
