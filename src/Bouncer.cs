/*
 * Speeds up and redirects objects that hit this bouncer, along two routes. Physics bodies are
 * recorded on collision enter and only get their new velocity on collision exit, while predicted
 * aim-line steps get theirs at once in OnAimLineCollision. Both routes build a
 * SimpleCollisionData, pass it through CalculateBounceVelocity, then let each
 * IPostBouncerCollisionAffector on the object adjust the result in turn. A static flag shared by
 * all bouncers decides whether the physics route adds a small random yaw.
 */
using UnityEngine;
using System.Collections.Generic;

[SelectionBase]
[RequireComponent(typeof(Stickable))]
public class Bouncer : RoomBehaviour, IAimLineCollision, IAimLineTravellerCollision
{
    [Tooltip("Minimum speed of bounce in M/S. This can be used to always apply a bounce even if collider is going slow")]
    public float m_minSpeed;    // Bouncers will impart some speed to colliding objects (in M/S)
    [Range(0,500)]
    [Tooltip("Percentage increase in speed of colliding object e.g. 200% will double speed")]
    public int m_percentageSpeedIncrease = 100;

	/// <summary>
	/// Objects whose collision began on this bouncer; only these are bounced on exit. Entries are
	/// not unique, so an object recorded twice needs two exits to clear.
	/// </summary>
	private List<GameObject> m_collisionEnters = new List<GameObject>();

	// Should the bounce direction have extra randomness applied?
	const float k_randomAnglePerturbation = 2f;

    /// <summary>
    /// Static, so ExecuteCommand and ResetCommands switch randomness for every Bouncer at once; the
    /// aim-line route passes zero regardless.
    /// </summary>
    private static bool m_allowRandom = true;

    // Enable command changes
    public class Command
    {
        public bool AllowRandom;
    }

    public static void ExecuteCommand(Command in_command)
    {
        m_allowRandom = in_command.AllowRandom;
    }

    public static void ResetCommands()
    {
        m_allowRandom = true;
    }

    private void OnCollisionEnter(Collision in_collision) 
    {
        if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex)) 
		{
			return;
        }

		// Collisions already handled by an aim-line traveller are not recorded, so the exit
		// handler leaves them alone.
		if (!AimLineTraveller.HasCollisionBeenHandledByAimLineTraveller(in_collision, false))
		{
			m_collisionEnters.Add(in_collision.gameObject);
		}
    }

	private void OnCollisionExit(Collision in_collision)
	{
        if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex)) 
        {
            return;
        }

        Rigidbody rb = in_collision.rigidbody;

        // Objects without a rigidbody or not seen entering are skipped; the entry is removed first
        // so one recorded enter yields one bounce.
        if (rb != null
            && m_collisionEnters.Contains(in_collision.gameObject))
		{
			m_collisionEnters.Remove(in_collision.gameObject);

            SimpleCollisionData collisionData = new SimpleCollisionData(
                Maybe<Vector3>.None(),
                Maybe<Vector3>.None(),
                in_collision.transform.position,
                rb.velocity,
                rb.velocity,
                in_collision.collider.gameObject
            );

            Vector3 velocity = CalculateBounceVelocity(collisionData, m_allowRandom ? k_randomAnglePerturbation : 0f);
            GameObject bouncedObject = rb.gameObject;
            IPostBouncerCollisionAffector[] components = bouncedObject.GetComponents<IPostBouncerCollisionAffector>();
            // Affectors run in GetComponents order, each receiving the previous one's output, so a
            // later affector can override an earlier one.
            for (int i = 0; i < components.Length; i++)
            {
                velocity = components[i].ApplyPostBouncerCollisionEffect(velocity, collisionData);
            }

            rb.velocity = velocity;

            VelocityChangedEvent velocityChanged = in_collision.gameObject.GetComponent<VelocityChangedEvent>();
            if (velocityChanged != null)
                velocityChanged.NotifyVelocityChanged(velocity);
		}
	}

    public bool OnAimLineCollision(RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new)
    {
        SimpleCollisionData collisionData = new SimpleCollisionData(
            Maybe<Vector3>.Some(in_hit.point),
            Maybe<Vector3>.Some(in_hit.normal),
            out_new.m_position,
            in_hit.rigidbody != null ? in_hit.rigidbody.velocity : Vector3.zero,
            out_new.m_velocity,
            in_object
        );

        // No random angle here, so repeated predictions of the same hit give the same velocity.
        out_new.m_velocity = CalculateBounceVelocity(collisionData, 0);

        if (in_object != null)
        {
            IPostBouncerCollisionAffector[] components = in_object.GetComponents<IPostBouncerCollisionAffector>();
            for (int i = 0; i < components.Length; i++)
            {
                out_new.m_velocity = components[i].ApplyPostBouncerAimlineCollisionEffect(out_new.m_velocity, collisionData);
            }
        }
   
        return true;
    }

	public void OnAimLineTravellerCollision(AimLineTraveller in_traveller, SimpleCollisionData in_data)
	{
        IPostBouncerCollisionAffector[] components = in_traveller.GetComponents<IPostBouncerCollisionAffector>();
        for (int i = 0; i < components.Length; i++)
        {
            components[i].ApplyPostBouncerAimlineTravellerCollisionEffect(Vector3.zero, in_data);
        }
    }

	public bool CollisionShouldCreateAimLineInteractionHistory()
	{
        return false;
    }

    private Vector3 CalculateBounceVelocity(SimpleCollisionData in_collisionData, float in_randomAngle)
    {
        // Yaw offset in degrees about world up, drawn from the range -in_randomAngle to
        // in_randomAngle; with zero it is the identity rotation.
        Quaternion random = Quaternion.AngleAxis(Random.Range(-in_randomAngle, in_randomAngle), Vector3.up);

        Vector3 dir = in_collisionData.GetReboundVelocity();
        // Speed scales the rebound magnitude by the percentage and floors it at m_minSpeed:
        // magnitude 4 at 150% gives 6, but with m_minSpeed 8 it gives 8.
        float spd = Mathf.Max((dir.magnitude / 100f) * m_percentageSpeedIncrease, m_minSpeed);

        // A zero rebound vector normalizes to zero, so the result is zero whatever m_minSpeed is.
        return (random * (dir.normalized)) * spd;
    }
}
