/*
 * Drops pooled sprite effects along this object's path while it is switched on, optionally for a
 * limited time. OnRoomAwake squares the speed threshold, OnRoomStart fetches the named pool and
 * starts switched off, and each OnRoomUpdate counts down any timer, adds up distance moved and
 * drops at most one effect. When the pool's policy is not RECYCLE, dropped effects are also kept
 * in a queue, so that when the pool has none left the oldest is moved instead, and they are handed
 * back on destroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteTrailEffect : RoomBehaviour
{
    public string m_effectPoolName;
    public string m_effectName;
    [Tooltip("The distance travelled between drops")]
    public float m_distanceBetweenDrops = 1f;
    [Tooltip("The base scale of dropped sprites")]
    public float m_effectScale = 0.5f;
    [Tooltip("How much to vary the scale by, both larger and smaller")]
    public float m_scaleVariation = 0.25f;
    [Tooltip("How the scale of dropped sprites should change over time")]
    public float m_scaleAccelration = 0f;
    [Tooltip("Base offset relative to gameobject drops")]
    public Vector3 m_baseDropOffset;
    [Tooltip("The threshold above which to drop sprites")]
    public float m_speedThreshold = 0.05f;
    [Tooltip("On each drop, a random offset is applied on top of the base offset, within these limits")]
    public Vector3 m_maximumOffset = new Vector3(0.25f, 0f, 0f);
    [Tooltip("The time channel to use")]
    public Time.Channel m_timeChannel = Time.Channel.GAME;
    [Tooltip("On each drop, rotation will be randomly perturbed within these limits")]
    public Vector3 m_perturbRotation = Vector3.zero;
    [Tooltip("Whether the sprite trail should only drop sprites when grounded")]
    public bool m_onlyWhenGrounded = false;

    Rigidbody m_rigidbody;
    PoolsManagerPool m_effectPool;
    bool m_isOn, m_timerActive;
    Vector3 m_lastMeasurePosition;
    float m_onTimer, m_distanceTravelledSinceLastDrop, m_sqrSpeedThreshold;
    bool m_cachePooledObjects;

    Queue<PooledGameObject> m_pooledObjects = new Queue<PooledGameObject>();

    protected sealed override void OnRoomAwake()
    {
        // Squared once so the update can compare against velocity.sqrMagnitude without a square
        // root, e.g. 0.05 gives 0.0025; later edits to m_speedThreshold have no effect.
        m_sqrSpeedThreshold = m_speedThreshold * m_speedThreshold;
    }

    protected sealed override void OnRoomStart()
    {
        // Each GetValue assumes the room pools manager and the named pool both exist.
        m_effectPool = SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<RoomPoolsManager>().GetValue().TryGetPool(m_effectPoolName).GetValue();
        m_cachePooledObjects = m_effectPool.GetPolicy() != PoolsManagerPool.PoolPolicy.RECYCLE;
        TurnOff();
    }

    protected sealed override void OnRoomUpdate()
    {
        //count down the timer
        if (m_timerActive)
        {
            // With TurnOnWithTimer(2), this switches off on the first frame after two seconds of
            // this time channel have passed.
            m_onTimer -= Time.getDeltaTime(m_timeChannel);
            if(m_onTimer < 0f)
            {
                TurnOff();
            }
        }

        //keep track of distance travelled
        m_distanceTravelledSinceLastDrop += (transform.position - m_lastMeasurePosition).magnitude;
        // Distance builds up even while off, and TurnOn does not clear it, so turning on after a
        // long move can drop at once.
        m_lastMeasurePosition = transform.position;

        //do the sprite trail effect if turned on, traveled enough and moving fast enough
        if(m_isOn)
        {
            // Without a rigidbody the speed check is skipped and only distance gates drops.
            if (m_rigidbody == null || m_rigidbody.velocity.sqrMagnitude >= GetSqrSpeedThreshold())
            {
                // Only one drop per frame, and the count is reset to zero rather than reduced:
                // with a spacing of 1, a 2.5 jump yields one drop.
                if (m_distanceTravelledSinceLastDrop >= m_distanceBetweenDrops)
                {
                    Vector3 offsetFromDrop = Vector3.zero;
                    offsetFromDrop.x = Random.Range(-m_maximumOffset.x, m_maximumOffset.x);
                    offsetFromDrop.y = Random.Range(-m_maximumOffset.y, m_maximumOffset.y);
                    offsetFromDrop.z = Random.Range(-m_maximumOffset.z, m_maximumOffset.z);
                    var dropPosition = transform.TransformPoint(m_baseDropOffset + offsetFromDrop);

                    // An ungrounded drop returns early without resetting the distance, so the drop
                    // is retried every frame until the point is grounded.
                    var groundedDropPosition = TryGroundPosition(dropPosition);
                    if (m_onlyWhenGrounded)
                    {
                        if (!groundedDropPosition.HasValue())
                        {
                            return;
                        }
                        dropPosition = groundedDropPosition.GetValue();
                    }

                    DropEffectAtLocation(dropPosition);
                }
            }
        }
    }

    Maybe<Vector3> TryGroundPosition(Vector3 in_position)
    {
        // Ground is taken as y = 0: y = 0.2 snaps to (x, 0.1, z), y = 0.3 gives None, and any
        // point below ground also snaps.
        var groundLevel = 0f;
        var yPos = in_position.y;
        if (yPos <= groundLevel + 0.25f)
        {
            return Maybe<Vector3>.Some(new Vector3(in_position.x, groundLevel + 0.1f, in_position.z));
        }
        return Maybe<Vector3>.None();
    }

    void DropEffectAtLocation(Vector3 in_dropPosition)
    {
        // With the defaults the scale falls between 0.25 and 0.75.
        var scaleOffset = Random.Range(-m_scaleVariation, m_scaleVariation);

        //grab a poolable effect
        var poolableEffect = m_effectPool.GetPooledObject(m_effectName, Vector3.zero, Vector3.zero, Vector3.one * (m_effectScale + scaleOffset));
        if(!poolableEffect.HasValue())
        {
            // With the pool and the queue both empty nothing is dropped and the distance is kept,
            // so the next frame tries again.
            if (m_pooledObjects.Count == 0)
            {
                return;
            }
            poolableEffect = Maybe<PooledGameObject>.Some(m_pooledObjects.Dequeue());
        }

        //place the effect
        poolableEffect.GetValue().transform.position = in_dropPosition;

        //perturb the rotation
        poolableEffect.GetValue().transform.Rotate(GetPerturbedRotationWithinRange(m_perturbRotation));

        if (m_cachePooledObjects)
        {
            // A reused effect goes back to the end of the queue, so the trail cycles through the
            // same objects.
            m_pooledObjects.Enqueue(poolableEffect.GetValue());
        }

        //set the effect's scale accelration
        var scaleAnimator = poolableEffect.GetValue().GetComponent<SpriteAnimator>();
        if(scaleAnimator)
        {
            scaleAnimator.Play(0f, m_scaleAccelration, float.MaxValue, null);
        }

        //reset distance travelled
        m_distanceTravelledSinceLastDrop = 0;
    }

    float GetSqrSpeedThreshold()
    {
        return m_sqrSpeedThreshold;
    }

    Vector3 GetPerturbedRotationWithinRange(Vector3 in_perturbRange)
    {
        var result = Vector3.zero;

        // Each axis is perturbed only between zero and its limit, and Rotate adds this on top of
        // the effect's current rotation.
        result.x = Random.Range(0f, in_perturbRange.x);
        result.y = Random.Range(0f, in_perturbRange.y);
        result.z = Random.Range(0f, in_perturbRange.z);

        return result;
    }

    public void ClearTrail()
    {
        //remove effects from our queue, return to pool
        while (m_pooledObjects.Count > 0)
        {
            var effect = m_pooledObjects.Dequeue();
            effect.ReturnToPool();
        }
    }

    public void TurnOn(Rigidbody in_rigidBody = null)
    {
        m_isOn = true;
        // Calling this while a timer runs cancels the timer.
        m_timerActive = false;
        m_rigidbody = in_rigidBody;
    }

    public void TurnOnWithTimer(float in_time, Rigidbody in_rigidBody = null)
    {
        m_isOn = true;
        m_onTimer = in_time;
        m_timerActive = true;
        m_rigidbody = in_rigidBody;
    }

    public void TurnOff()
    {
        m_isOn = false;
        m_onTimer = 0f;
        m_timerActive = false;
    }

    protected sealed override void OnObjectDestroy()
    {
        // In RECYCLE mode nothing was queued, so there is nothing to return.
        if (m_cachePooledObjects)
        {
            ClearTrail();
        }
    }
}
