/*
 * Moves a model along a spline at a fixed speed and raises OnEventCommand when a command or the
 * end of the path asks for it. SetSplineAndStart hands over a spline and clears m_initialised.
 * Update then retries InitialiseSpline each frame until the spline is ready, rewinds to the start
 * and switches to WALK. In WALK, each frame either runs one queued command, or moves, turns,
 * queues the commands of control points now in reach and checks for the end. m_hasRaisedEvent
 * keeps the end of the path from raising the event again after a command already did.
 */
using Curvy;
using System;
using System.Collections.Generic;
using UnityEngine;

public class FlyingObject : MonoBehaviour
{
	/// <summary>
	/// Serializable so control points can list command and value pairs in the Inspector.
	/// ProcessCommand acts only on m_command.
	/// </summary>
	[Serializable]
	public class CommandData
	{
		public Command m_command;

		public float m_value;

		public CommandData(Command in_command, float in_value)
		{
			m_command = in_command;
			m_value = in_value;
		}
	}

	public enum Command
	{
		RAISE_EVENT
	}

	/// <summary>
	/// NONE is only the value before Awake. ChangeState switches between WALK, which shows the
	/// model, and STOP, which hides it.
	/// </summary>
	private enum State
	{
		NONE = -1,
		WALK,
		STOP
	}

	[Tooltip("The node of the model")]
	public GameObject m_modelNode;

	[Tooltip("The speed of plane")]
	[Range(0f, 50f)]
	public float m_speed = 1f;

	private const float k_closeControlPointThreshold = 0.2f;

	private State m_currentState = State.NONE;

	private CurvySpline m_spline;

	private bool m_initialised;

	/// <summary>
	/// Normalised position along the spline, 0 at the start and 1 at the end. MoveBy advances it in
	/// place, and HasReachedTheEnd compares it with 1.
	/// </summary>
	private float m_normLinearPosition;

	private Queue<CommandData> m_commandsList = new Queue<CommandData>();

	private FlyingObjectControlPoint[] m_controlPoints;

	/// <summary>
	/// Control points currently inside the 0.2 window. Membership stops a point from queuing its
	/// commands again on every frame it stays close.
	/// </summary>
	private HashSet<FlyingObjectControlPoint> m_closeControlPoints = new HashSet<FlyingObjectControlPoint>();

	/// <summary>
	/// Set once the event is raised in this run, so reaching the end doesn't raise it a second
	/// time. InitialiseSpline clears it.
	/// </summary>
	private bool m_hasRaisedEvent;

	private RebuildingSystem.Type m_rebuilderType;

	public event Action<FlyingObject> OnEventCommand = delegate
	{
	};

	private void Awake()
	{
		ChangeState(State.STOP);
	}

	public void Init(RebuildingSystem.Type in_rebuilderType)
	{
		m_rebuilderType = in_rebuilderType;
	}

	public RebuildingSystem.Type GetRebuilderType()
	{
		return m_rebuilderType;
	}

	private void Update()
	{
		// Retried every frame. While the spline is missing or not yet initialised, the object
		// stays in STOP with its model hidden.
		if (!m_initialised)
		{
			if (m_spline != null && InitialiseSpline())
			{
				m_initialised = true;
				ChangeState(State.WALK);
			}
			else
			{
				ChangeState(State.STOP);
			}
		}
		if (m_spline != null && m_initialised)
		{
			UpdateFSM();
		}
	}

	private void UpdateFSM()
	{
		switch (m_currentState)
		{
		case State.WALK:
			// A queued command uses up the whole frame, so movement resumes only once the queue is
			// empty. For example, two commands queued by one point delay movement by two frames.
			if (!ProcessCommand())
			{
				UpdatePosition();
				UpdateRotation();
				FindCloseControlPoints();
				if (HasReachedTheEnd())
				{
					ChangeState(State.STOP);
					if (!m_hasRaisedEvent)
					{
						OnEventCommand(this);
						m_hasRaisedEvent = true;
					}
				}
			}
			break;
		case State.STOP:
			break;
		}
	}

	private void ChangeState(State in_nextState)
	{
		switch (in_nextState)
		{
		case State.WALK:
			m_modelNode.SetActive(true);
			// The pig plane plays its taunt; every other rebuilder type plays the eagle flying
			// sound.
			AppSingleton<AudioSystem>.GetInstance().Play((m_rebuilderType != RebuildingSystem.Type.PIG_PLANE) ? "MightyEagleFlyingOneshot" : "PigPilotDropTaunt", 0f, 0);
			break;
		case State.STOP:
			m_modelNode.SetActive(false);
			break;
		}
		m_currentState = in_nextState;
	}

	/// <summary>
	/// Dequeues at most one command per call and returns true if it did, which tells UpdateFSM to
	/// skip movement for this frame.
	/// </summary>
	private bool ProcessCommand()
	{
		bool result = false;
		if (m_commandsList.Count > 0)
		{
			switch (m_commandsList.Dequeue().m_command)
			{
			case Command.RAISE_EVENT:
				OnEventCommand(this);
				m_hasRaisedEvent = true;
				break;
			}
			result = true;
		}
		return result;
	}

	private void EnqueueCommand(Command in_command, float in_value = float.MinValue)
	{
		m_commandsList.Enqueue(new CommandData(in_command, in_value));
	}

	/// <summary>
	/// Compares arc distances along the spline rather than TF values, so the 0.2 window is in
	/// spline units. Example: at 10.0 units with a point at 10.15, the gap of 0.15 is inside, so
	/// the point's commands queue once. When the gap grows past 0.2, the point leaves the set and
	/// would queue again if approached again.
	/// </summary>
	private void FindCloseControlPoints()
	{
		for (int i = 0; i < m_controlPoints.Length; i++)
		{
			FlyingObjectControlPoint flyingObjectControlPoint = m_controlPoints[i];
			float currentDistance = m_spline.TFToDistance(m_normLinearPosition);
			float pointDistance = m_spline.TFToDistance(flyingObjectControlPoint.m_DistanceFromSplineOrigin);
			if (Mathf.Abs(pointDistance - currentDistance) < 0.2f)
			{
				if (!m_closeControlPoints.Contains(flyingObjectControlPoint))
				{
					for (int j = 0; j < flyingObjectControlPoint.m_commands.Length; j++)
					{
						EnqueueCommand(flyingObjectControlPoint.m_commands[j].m_command, flyingObjectControlPoint.m_commands[j].m_value);
					}
					m_closeControlPoints.Add(flyingObjectControlPoint);
				}
			}
			else
			{
				m_closeControlPoints.Remove(flyingObjectControlPoint);
			}
		}
	}

	/// <summary>
	/// Succeeds only once the spline reports IsInitialized. It then gathers the control points
	/// under the spline, places the object at TF 0 and clears the queue, the close set and the
	/// raised flag, so each run starts fresh.
	/// </summary>
	private bool InitialiseSpline()
	{
		bool result = false;
		if (m_spline.IsInitialized)
		{
			bool hasRaiseEvent = false;
			m_controlPoints = m_spline.gameObject.GetComponentsInChildren<FlyingObjectControlPoint>();
			for (int i = 0; i < m_controlPoints.Length && !hasRaiseEvent; i++)
			{
				CommandData[] commands = m_controlPoints[i].m_commands;
				for (int j = 0; j < commands.Length && !hasRaiseEvent; j++)
				{
					hasRaiseEvent |= (commands[j].m_command == Command.RAISE_EVENT);
				}
			}
			base.gameObject.transform.position = m_spline.Interpolate(0f);
			m_normLinearPosition = 0f;
			m_hasRaisedEvent = false;
			m_commandsList.Clear();
			m_closeControlPoints.Clear();
			result = true;
		}
		return result;
	}

	public void SetSplineAndStart(CurvySpline in_spline)
	{
		m_spline = in_spline;
		// Clearing the flag makes the next Update run InitialiseSpline again, which restarts from
		// the beginning of the new spline.
		m_initialised = false;
	}

	private void UpdatePosition()
	{
		int direction = 1;
		// direction is 1, so movement is always forward, and Clamp holds the position at the end
		// instead of wrapping. Example: speed 10 and a 0.02 s game-channel step advance 0.2 along
		// the spline.
		base.gameObject.transform.position = m_spline.MoveBy(ref m_normLinearPosition, ref direction, m_speed * Time.getDeltaTime(Time.Channel.GAME), CurvyClamping.Clamp);
	}

	private bool HasReachedTheEnd()
	{
		return m_normLinearPosition >= 1f;
	}

	private void UpdateRotation()
	{
		base.gameObject.transform.localRotation = m_spline.GetOrientationFast(m_normLinearPosition);
	}
}
