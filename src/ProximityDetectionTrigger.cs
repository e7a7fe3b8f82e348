/*
 * Tracks objects inside a range sphere and, on each room update, decides whether each one is
 * inside or moving horizontally toward a smaller near sphere on a child named NearTrigger. Physics
 * triggers and aim line travellers share one enter and exit path. That path records only objects
 * carrying a component of m_TriggerType, and only while m_trackEntries is set. Objects judged near
 * join m_nearObjects and raise OnObjectEntersProximity. They leave with OnObjectLeavesProximity
 * when no longer near, or with an ObjectiveSystem callback when they exit the range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class ProximityDetectionTrigger : RoomBehaviour, IAimLineTravellerTrigger
{
	public delegate void ObjectEntersProximity();

	public delegate void ObjectLeavesProximity();

	public class ObjectInside
	{
		public GameObject m_object;

		public Vector3 m_lastPosition;

		public ObjectInside(GameObject in_object, Vector3 in_lastPosition)
		{
			this.m_object = in_object;
			this.m_lastPosition = in_lastPosition;
		}
	}

	protected Type m_TriggerType = typeof(object);

	protected SphereCollider m_rangeTrigger;

	protected SphereCollider m_nearTrigger;

	protected GameObject m_originLink;

	protected FinalObjectiveOrigin m_origin;

	/// <summary>
	/// While this is false, enter and exit events are ignored, so nothing is added to or removed
	/// from either list.
	/// </summary>
	protected bool m_trackEntries;

	/// <summary>
	/// Each entry keeps its position from the previous update, so the update can compute a
	/// horizontal movement direction.
	/// </summary>
	protected List<ProximityDetectionTrigger.ObjectInside> m_validObjectsInside = new List<ProximityDetectionTrigger.ObjectInside>();

	protected List<GameObject> m_nearObjects = new List<GameObject>();

	public event ProximityDetectionTrigger.ObjectEntersProximity OnObjectEntersProximity = new ProximityDetectionTrigger.ObjectEntersProximity(delegate {
	});

	public event ProximityDetectionTrigger.ObjectLeavesProximity OnObjectLeavesProximity = new ProximityDetectionTrigger.ObjectLeavesProximity(delegate {
	});

	protected sealed override void OnRoomAwake()
	{
		this.CacheReferences();
		this.OnDetectionTriggerAwake();
	}

	protected void CacheReferences()
	{
		this.m_rangeTrigger = base.GetComponent<SphereCollider>();
		// The object's own SphereCollider is the range trigger, and the near trigger must be a
		// SphereCollider on a child named NearTrigger.
		this.m_nearTrigger = base.transform.FindChild("NearTrigger").transform.GetComponent<SphereCollider>();
	}

	protected virtual void OnDetectionTriggerAwake()
	{
	}

	public virtual void OnDetectionTriggerReset()
	{
	}

	/// <summary>
	/// Zero radii shrink both spheres to nothing until they are set again. The subclass hook runs
	/// last, after the base fields are reset.
	/// </summary>
	public void PerformReset()
	{
		this.m_TriggerType = typeof(object);
		this.SetNearTriggerRadius(0f);
		this.SetRangeTriggerRadius(0f);
		this.OnDetectionTriggerReset();
	}

	public void SetRangeTriggerRadius(float in_radius)
	{
		this.m_rangeTrigger.radius = in_radius;
	}

	public void SetNearTriggerRadius(float in_radius)
	{
		this.m_nearTrigger.radius = in_radius;
	}

	private void OnTriggerEnter(Collider in_collider)
	{
		if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(this.RoomIndex))
		{
			return;
		}
		this.OnObjectEnters(in_collider.gameObject);
	}

	private void OnTriggerExit(Collider in_collider)
	{
		if (!SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(this.RoomIndex))
		{
			return;
		}
		this.OnObjectExits(in_collider.gameObject);
	}

	public bool OnAimLineTravellerEnter(AimLineTraveller in_traveller, SimpleCollisionData in_data)
	{
		this.OnObjectEnters(in_traveller.gameObject);
		return true;
	}

	public bool OnAimLineTravellerExit(AimLineTraveller in_traveller, SimpleCollisionData in_data)
	{
		this.OnObjectExits(in_traveller.gameObject);
		return true;
	}

	public bool OnAimLineTravellerTimeInside(AimLineTraveller in_traveller, float in_time)
	{
		return false;
	}

	public void OnAimLineTravellerInsideTriggerAtEnd(AimLineTraveller in_traveller)
	{
	}

	private void OnObjectEnters(GameObject in_object)
	{
		if (this.m_trackEntries)
		{
			UnityEngine.Object component = in_object.GetComponent(this.m_TriggerType);
			if (component != null && this.GetIndexForValidObjectInside(in_object) < 0)
			{
				this.m_validObjectsInside.Add(new ProximityDetectionTrigger.ObjectInside(in_object, in_object.transform.position));
			}
		}
	}

	private void OnObjectExits(GameObject in_object)
	{
		if (this.m_trackEntries)
		{
			int indexForValidObjectInside = this.GetIndexForValidObjectInside(in_object);
			if (indexForValidObjectInside >= 0)
			{
				this.m_validObjectsInside.RemoveAt(indexForValidObjectInside);
				// Leaving the range while near notifies ObjectiveSystem instead of raising
				// OnObjectLeavesProximity. A plain range exit raises nothing.
				if (this.m_nearObjects.Contains(in_object))
				{
					this.m_nearObjects.Remove(in_object);
					AppSingleton<ObjectiveSystem>.GetInstance().OnObjectNoLongerNearFinalObjective(in_object, this, base.gameObject);
				}
			}
		}
	}

	protected sealed override void OnRoomUpdate()
	{
		this.CheckForPotentialObjectsOnTarget();
	}

	protected virtual void CheckForPotentialObjectsOnTarget()
	{
		// Destroyed objects compare equal to null in Unity. Both lists are therefore swept
		// backwards to drop them before any positions are read.
		for (int i = this.m_validObjectsInside.Count - 1; i >= 0; i--)
		{
			if (this.m_validObjectsInside[i].m_object == null)
			{
				this.m_validObjectsInside.RemoveAt(i);
			}
		}
		for (int j = this.m_nearObjects.Count - 1; j >= 0; j--)
		{
			if (this.m_nearObjects[j] == null)
			{
				this.m_nearObjects.RemoveAt(j);
			}
		}
		for (int k = 0; k < this.m_validObjectsInside.Count; k++)
		{
			Vector3 position = this.m_validObjectsInside[k].m_object.transform.position;
			Vector3 lastPosition = this.m_validObjectsInside[k].m_lastPosition;
			Vector3 horizontalMove = position - lastPosition;
			horizontalMove.y = 0f;
			bool isNear = false;
			// An object that moved less than about 0.03 units horizontally since the last update
			// (0.001 squared) counts as not near, even when it sits inside the near sphere.
			if (Mathf.Abs(horizontalMove.sqrMagnitude) > 0.001f)
			{
				Vector3 toNearCentre = this.m_nearTrigger.bounds.center - position;
				if (toNearCentre.magnitude <= this.m_nearTrigger.radius)
				{
					isNear = true;
				}
				else
				{
					// Casts from the current position along the horizontal movement, up to the
					// range radius. An object outside the near sphere but heading toward it counts
					// as near once that ray would hit the sphere within this distance.
					Ray ray = new Ray(position, horizontalMove);
					RaycastHit raycastHit;
					if (this.m_nearTrigger.Raycast(ray, out raycastHit, this.m_rangeTrigger.radius))
					{
						isNear = true;
					}
				}
			}
			if (isNear && !this.m_nearObjects.Contains(this.m_validObjectsInside[k].m_object))
			{
				this.m_nearObjects.Add(this.m_validObjectsInside[k].m_object);
				this.OnObjectEntersProximity();
			}
			else if (!isNear && this.m_nearObjects.Contains(this.m_validObjectsInside[k].m_object))
			{
				this.m_nearObjects.Remove(this.m_validObjectsInside[k].m_object);
				this.OnObjectLeavesProximity();
			}
			// Storing the position after the check makes the next update measure movement over a
			// single frame.
			this.m_validObjectsInside[k].m_lastPosition = position;
		}
	}

	private int GetIndexForValidObjectInside(GameObject in_object)
	{
		for (int i = 0; i < this.m_validObjectsInside.Count; i++)
		{
			if (this.m_validObjectsInside[i].m_object == in_object)
			{
				return i;
			}
		}
		return -1;
	}
}
