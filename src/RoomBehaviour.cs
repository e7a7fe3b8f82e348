/*
 * Base class that routes a component's lifecycle through the room system manager. In play mode,
 * Start copies the room index from the nearest RoomContainer on this object or its parents and
 * registers the room awake, start, update, fixed-update and late-update hooks. OnDestroy calls
 * OnObjectDestroy and unregisters. Subclasses override the virtual hooks. ExecuteInEditMode also
 * runs Unity messages in the editor, where Start and OnDestroy return early.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RoomBehaviour : MonoBehaviour
{
	/// <summary>
	/// int.MinValue marks that no container was found. OnDestroy skips OnObjectDestroy and
	/// unregistering while the index is negative.
	/// </summary>
	private int m_roomIndex = int.MinValue;

	public int RoomIndex
	{
		get
		{
			return this.m_roomIndex;
		}
		set
		{
			this.m_roomIndex = value;
		}
	}

	protected virtual void OnRoomAwake()
	{
	}

	protected virtual void OnRoomStart()
	{
	}

	protected virtual void OnEditorAwake()
	{
	}

	protected virtual void OnRoomUpdate()
	{
	}

	protected virtual void OnEditorUpdate()
	{
	}

	protected virtual void OnRoomFixedUpdate()
	{
	}

	protected virtual void OnRoomLateUpdate()
	{
	}

	protected virtual void OnObjectDestroy()
	{
	}

	private void Awake()
	{
	}

	private void Start()
	{
		if (!Application.isPlaying)
		{
			return;
		}
		RoomContainer componentInParent = base.gameObject.GetComponentInParent<RoomContainer>();
		if(componentInParent != null)
		{
			this.m_roomIndex = componentInParent.m_index;
		}
		if(SceneSingleton<RoomSystemManager>.GetInstance() != null)
		{
			SceneSingleton<RoomSystemManager>.GetInstance().SubscribeToRoomEvents(this, new RoomSystemManager.RoomUpdateSystem.RoomDelegate(this.OnRoomAwake), new RoomSystemManager.RoomUpdateSystem.RoomDelegate(this.OnRoomStart), new RoomSystemManager.RoomUpdateSystem.RoomDelegate(this.OnRoomUpdate), new RoomSystemManager.RoomUpdateSystem.RoomDelegate(this.OnRoomFixedUpdate), new RoomSystemManager.RoomUpdateSystem.RoomDelegate(this.OnRoomLateUpdate));
		}
	}

	public bool IsRoomBehaviourActive()
	{
		// Requires both an active object in the hierarchy and an enabled component.
		return base.gameObject.activeInHierarchy && base.enabled;
	}

	private void OnDestroy()
	{
		if(!Application.isPlaying)
		{
			return;
		}
		if(this.m_roomIndex < 0)
		{
			return;
		}
		this.OnObjectDestroy();
		if(SceneSingleton<RoomSystemManager>.GetInstance() != null)
		{
			SceneSingleton<RoomSystemManager>.GetInstance().UnsubscribeFromRoomEvents(this);
		}
	}
}
