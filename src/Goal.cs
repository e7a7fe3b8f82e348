/*
 * Catches a qualifying object entering its trigger, freezes it, tweens it to the goal's position
 * and starts the objective ceremony when the tween ends, adding score and playing a sound. Only
 * one rollable can occupy the goal at a time: the blocking reference is set on entry and cleared
 * when that rollable's exit-hole event calls ClearHole. Only objects tagged TrickObject count
 * toward the goal limit and raise OnGoal. Aim lines that hit the goal mark their interaction as
 * removed.
 */
using DG.Tweening;
using UnityEngine;

public class Goal : RoomBehaviour, IAimLineCollision, IAimLineTravellerCollision
{
	public delegate void GoalDelegate();

	private const float k_moveTime = 0.5f;

	private const string k_scoreFileId = "GoalObjScores";

	[Tooltip("The number of times this can be scored in")]
	public int m_maximumNumberGoals = 1;

	/// <summary>
	/// Incremented only for TrickObject entries; GetRemainingCapacity subtracts it from
	/// m_maximumNumberGoals.
	/// </summary>
	private int m_currentGoalsRecieved;

	private Transform m_transform;

	private Rollable m_blockingRollable;

	public InteractionRestricter m_interactionRestricter;

	private LevelScoreSystem.GeneralScoreData m_score;

	private ObjectiveCeremonyController m_objectiveCeremonyController;

	/// <summary>
	/// Starts with an empty handler, so OnGoal can be invoked without a null check.
	/// </summary>
	public event Goal.GoalDelegate OnGoal = new Goal.GoalDelegate(delegate
	{
	});

	protected sealed override void OnRoomStart()
	{
		this.m_transform = base.transform;
		this.m_score = SceneSingleton<LevelScoreSystem>.GetInstance().GetGeneralScoreData("GoalObjScores");
		this.m_objectiveCeremonyController = base.GetComponent<ObjectiveCeremonyController>();
	}

	public bool OnAimLineCollision(RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new)
	{
		out_history.m_removed = true;
		return false;
	}

	public void OnAimLineTravellerCollision(AimLineTraveller in_traveller, SimpleCollisionData in_data)
	{
	}

	public bool CollisionShouldCreateAimLineInteractionHistory()
	{
		return true;
	}

	private void OnTriggerEnter(Collider in_collider)
	{
		if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(this.RoomIndex))
		{
			return;
		}
		if (this.m_blockingRollable == null && this.m_interactionRestricter.ShouldInteract(in_collider.gameObject.tag))
		{
			this.m_blockingRollable = in_collider.gameObject.GetComponentInChildren<Rollable>();
			// The rigidbody is stopped and made kinematic so that physics does not move the object
			// during the DOMove tween.
			in_collider.attachedRigidbody.velocity = Vector3.zero;
			in_collider.attachedRigidbody.isKinematic = true;
			this.m_blockingRollable.EnterHole();
			// Subscribing ClearHole lets the goal accept a new object once this one leaves the
			// hole.
			this.m_blockingRollable.OnExitHole += new Rollable.ExitHoleDelegate(this.ClearHole);
			Transform colliderTransform = in_collider.transform;
			colliderTransform.DOMove(this.m_transform.position, 0.5f, false).OnComplete(delegate
			{
				this.m_objectiveCeremonyController.StartObjectiveCompleteCeremony(null);
			});
			SceneSingleton<LevelScoreSystem>.GetInstance().AddScore(this.m_score.General, base.transform.position, true, default(Vector3));
			AppSingleton<AudioSystem>.GetInstance().Play("FootballGoal", 0f, 0);
			if (in_collider.gameObject.tag == "TrickObject")
			{
				this.m_currentGoalsRecieved++;
				this.OnGoal();
			}
		}
	}

	public void ClearHole()
	{
		this.m_blockingRollable.OnExitHole -= new Rollable.ExitHoleDelegate(this.ClearHole);
		this.m_blockingRollable = null;
	}

	protected sealed override void OnObjectDestroy()
	{
		if (this.m_blockingRollable != null)
		{
			this.m_blockingRollable.OnExitHole -= new Rollable.ExitHoleDelegate(this.ClearHole);
		}
	}

	public int GetRemainingCapacity()
	{
		return this.m_maximumNumberGoals - this.m_currentGoalsRecieved;
	}
}
