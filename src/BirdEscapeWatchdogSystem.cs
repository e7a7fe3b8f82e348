/*
 * Keeps the current launchable inside its room's arena. At room start, if this room's segment is
 * current, it reads six named box colliders of the segment into boundary values. Each time aiming
 * starts, it turns detection on, records the launchable's position and ground state, and
 * subscribes to its exhaustion. Every late update it then tests the launchable's sphere against
 * the ceiling, side and depth bounds. On an escape it reflects the velocity on the offending
 * horizontal axes and snaps the launchable back to the last in-bounds position. Detection turns
 * off when the launchable is exhausted or the level ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BirdEscapeWatchdogSystem : RoomBehaviour, IRoomSystem
{
	/// <summary>
	/// The order matches k_colliderNames and the slots of m_currentBoundPoints.
	/// </summary>
	private enum Wall
	{
		Ground,
		Ceiling,
		Left,
		Right,
		Furthest,
		Closest
	}

	private const float k_threshold = 1f;

	/// <summary>
	/// These are looked up under the current segment at room start; the position in this array
	/// fixes the slot in m_currentBoundPoints.
	/// </summary>
	private readonly string[] k_colliderNames = new string[]
	{
		"ArenaGround",
		"CeilingCollider",
		"LeftWallCollider",
		"RightWallCollider",
		"TopWallCollider",
		"BottomWallCollider"
	};

	/// <summary>
	/// The last position at which every bounds test passed; ResetPosition restores it.
	/// </summary>
	private Vector3 m_lastValidPos = default(Vector3);

	/// <summary>
	/// Each value sits 1 unit beyond the collider's inner face, into the wall, so a sphere may
	/// overlap a wall by up to 1 unit before it counts as escaped.
	/// </summary>
	private float[] m_currentBoundPoints = new float[6];

	/// <summary>
	/// Set only in FindArenaBounds at room start; it stays fixed afterwards.
	/// </summary>
	private bool m_roomActive;

	private bool m_detectionActive;

	private BirdController m_activeBirdController;

	/// <summary>
	/// Recorded alongside m_lastValidPos so that a reset restores the matching ground state.
	/// </summary>
	private BirdController.GroundState m_previousGroundState = BirdController.GroundState.AIRBORNE;

	private GameObject m_currentLaunchable;

	protected sealed override void OnRoomStart()
	{
		this.FindArenaBounds();
		SceneSingleton<AimingSystem>.GetInstance().OnAimingStarted += new Action(this.OnAimingStarted);
	}

	protected sealed override void OnObjectDestroy()
	{
		// Skips the unsubscribe when the aiming singleton lookup returns null during teardown.
		if (SceneSingleton<AimingSystem>.GetInstance() != null)
		{
			SceneSingleton<AimingSystem>.GetInstance().OnAimingStarted -= new Action(this.OnAimingStarted);
		}
	}

	public void OnLevelEnded()
	{
		this.SetDetectionActive(false);
	}

	public void SetDetectionActive(bool in_isActive)
	{
		this.m_detectionActive = in_isActive;
	}

	/// <summary>
	/// Unsubscribes through the launcher's current launchable; when the launcher has none it
	/// returns early and detection stays on.
	/// </summary>
	public void OnBirdExhausted(GameObject in_bird)
	{
		Maybe<GameObject> currentLaunchable = SceneSingleton<LauncherSystem>.GetInstance().GetCurrentLaunchable();
		if (!currentLaunchable.HasValue())
		{
			return;
		}
		currentLaunchable.GetValue().GetComponent<ExhaustedEvent>().OnExhausted -= new Action<GameObject>(this.OnBirdExhausted);
		this.SetDetectionActive(false);
	}

	/// <summary>
	/// Rooms whose segment was not current at room start ignore aiming entirely.
	/// </summary>
	public void OnAimingStarted()
	{
		if (!this.m_roomActive)
		{
			return;
		}
		this.SetDetectionActive(true);
		Maybe<GameObject> currentLaunchable = SceneSingleton<LauncherSystem>.GetInstance().GetCurrentLaunchable();
		if (!currentLaunchable.HasValue())
		{
			return;
		}
		this.m_currentLaunchable = currentLaunchable.GetValue();
		// Seeds the restore point, so an escape on the first checked frame returns the launchable
		// to its launch position.
		this.m_lastValidPos = this.m_currentLaunchable.transform.position;
		this.m_currentLaunchable.GetComponent<ExhaustedEvent>().OnExhausted += new Action<GameObject>(this.OnBirdExhausted);
		this.m_activeBirdController = this.m_currentLaunchable.GetComponent<BirdController>();
		this.m_previousGroundState = this.m_activeBirdController.GetGroundState();
	}

	private void FindArenaBounds()
	{
		// The segment number is one ahead of the room index; for example, room 0 is active only
		// while segment 1 is current.
		if (SceneSingleton<RoomStreamingSystem>.GetInstance().GetCurrentSegmentNumber() != this.RoomIndex + 1)
		{
			this.m_roomActive = false;
			return;
		}
		this.m_roomActive = true;
		List<BoxCollider> boundColliders = new List<BoxCollider>(6);
		Transform currentSegment = SceneSingleton<RoomStreamingSystem>.GetInstance().GetCurrentSegment();
		GameObject segmentObject = currentSegment.gameObject;
		for (int i = 0; i < this.k_colliderNames.Length; i++)
		{
			Maybe<GameObject> colliderObject = GameObjectUtils.FindChildByName(segmentObject, this.k_colliderNames[i]);
			BoxCollider boundCollider = colliderObject.GetValue().GetComponent<BoxCollider>();
			boundColliders.Add(boundCollider);
		}
		// Example: a ground collider at y 0 with centre 0 and size.y 2 has its top face at 1,
		// which gives a bound of 0.
		this.m_currentBoundPoints[0] = (boundColliders[0].transform.position + boundColliders[0].center + boundColliders[0].size.y * 0.5f * Vector3.up).y - 1f;
		this.m_currentBoundPoints[1] = (boundColliders[1].transform.position + boundColliders[1].center - boundColliders[1].size.y * 0.5f * Vector3.up).y + 1f;
		// Example: a left wall at x -10 with size.x 2 has its inner face at -9, so the bound is
		// -10. A radius 0.5 sphere escapes once x < -9.5.
		this.m_currentBoundPoints[2] = (boundColliders[2].transform.position + boundColliders[2].center + boundColliders[2].size.x * 0.5f * Vector3.right).x - 1f;
		this.m_currentBoundPoints[3] = (boundColliders[3].transform.position + boundColliders[3].center - boundColliders[3].size.x * 0.5f * Vector3.right).x + 1f;
		this.m_currentBoundPoints[4] = (boundColliders[4].transform.position + boundColliders[4].center - boundColliders[4].size.z * 0.5f * Vector3.forward).z + 1f;
		this.m_currentBoundPoints[5] = (boundColliders[5].transform.position + boundColliders[5].center + boundColliders[5].size.z * 0.5f * Vector3.forward).z - 1f;
	}

	/// <summary>
	/// Only the ceiling is tested vertically; a ceiling escape resets the position without changing
	/// velocity.
	/// </summary>
	protected sealed override void OnRoomLateUpdate()
	{
		if (!this.m_detectionActive)
		{
			return;
		}
		Vector3 position = this.m_currentLaunchable.transform.position;
		SphereCollider sphereCollider = this.m_currentLaunchable.GetComponent<SphereCollider>();
		float radius = sphereCollider.radius;
		bool isOutOfBounds = false;
		Rigidbody rigidbody = this.m_currentLaunchable.GetComponent<Rigidbody>();
		Vector3 velocity = rigidbody.velocity;
		float y = position.y;
		float ceilingY = this.m_currentBoundPoints[1];
		if (y + radius > ceilingY)
		{
			isOutOfBounds = true;
		}
		// Example: with a right bound of 10 and radius 0.5, x = 9.6 gives 10.1 > 10, so x velocity
		// is negated and the position is reset.
		if (position.x - radius < this.m_currentBoundPoints[2] || position.x + radius > this.m_currentBoundPoints[3])
		{
			velocity.x *= -1f;
			isOutOfBounds = true;
		}
		// The far bound lies at larger z and the near bound at smaller z.
		if (position.z + radius > this.m_currentBoundPoints[4] || position.z - radius < this.m_currentBoundPoints[5])
		{
			velocity.z *= -1f;
			isOutOfBounds = true;
		}
		if (isOutOfBounds)
		{
			rigidbody.velocity = velocity;
			this.ResetPosition();
		}
		else
		{
			// The restore point and ground state are updated only on frames that pass every test.
			this.m_lastValidPos = position;
			this.m_previousGroundState = this.m_activeBirdController.GetGroundState();
		}
	}

	private void ResetPosition()
	{
		this.m_currentLaunchable.transform.position = this.m_lastValidPos;
		this.m_activeBirdController.WatchdogOverrideSetGroundState(this.m_previousGroundState);
		AimLineTraveller aimLineTraveller = this.m_currentLaunchable.GetComponent<AimLineTraveller>();
		if (aimLineTraveller != null && aimLineTraveller.IsTravelling())
		{
			// Stops an aim-line travel that is still running after the launchable has been moved.
			aimLineTraveller.InterruptTravelling();
		}
	}
}
