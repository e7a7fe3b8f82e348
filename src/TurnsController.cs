/*
 * Counts a bird's remaining turns from SpeedData's initial count, firing OnTurnsChanged on each
 * change and OnOutOfTurns, with rage disabled, when none are left. PerformReset must run before
 * the other calls because it fetches the components and counts. ReviveTurns restores the revived
 * count and re-enables rage. Completing a room or an objective disables rage and locks it.
 */
using UnityEngine;

[RequireComponent(typeof(SpeedData))]
[RequireComponent(typeof(BirdController))]
public class TurnsController : RoomBehaviour
{
	public event System.Action OnTurnsChanged = () => { };
	public event System.Action OnOutOfTurns = () => { };

	private int m_startingTurns;
	private int m_revivedTurns;
	private int m_turnsLeft;
	private bool m_firstTurn = true;
	/// <summary>
	/// When false, DecrementTurns does nothing, not even clearing the first-turn flag.
	/// </summary>
	private bool m_canDecrement = true;

	private SpeedData m_speedData;
	private BirdController m_birdController;

	/// <summary>
	/// Leaves m_canDecrement as it is.
	/// </summary>
	public void PerformReset()
	{
		m_speedData = GetComponent<SpeedData>();
        m_birdController = GetComponent<BirdController>();
		m_startingTurns = m_speedData.GetTurnsInitial();
		m_revivedTurns = m_speedData.GetTurnsRevived();
		m_turnsLeft = m_startingTurns;
		m_firstTurn = true;
    }

	public void DecrementTurns()
	{
		if(!m_canDecrement)
		{
			return;
		}
        m_firstTurn = false;
		m_turnsLeft--;
		OnTurnsChanged();
		// Each further decrement at or below zero fires OnOutOfTurns again as the count goes
		// negative.
		if(m_turnsLeft <= 0)
		{
			OnOutOfTurns();
            m_birdController.SetRageAvailable(false);
		}
	}

	public float GetTurnsLeftAsPercentage()
	{
		// Example: 2 of 4 turns left gives 50; a starting count of 0 yields NaN or infinity rather
		// than throwing.
		return 100f*((float)m_turnsLeft / (float)m_startingTurns);
	}

	public int GetTurnsLeft()
	{
		return m_turnsLeft;
	}

	public int GetStartingTurns()
	{
		return m_startingTurns;
	}

	public bool IsFirstTurn()
	{
		return m_firstTurn;
	}

	public void SetCanDecrement(bool in_canDecrement)
	{
		m_canDecrement = in_canDecrement;
	}

	public void ReviveTurns()
	{
		// Sets the count rather than adding to it, and leaves m_firstTurn unchanged.
		m_turnsLeft = m_revivedTurns;
        m_birdController.SetRageAvailable(true);
        OnTurnsChanged();
	}

    protected override sealed void OnRoomStart()
    {
        AppSingleton<ObjectiveSystem>.GetInstance().OnRoomComplete += OnRoomComplete;
        AppSingleton<ObjectiveSystem>.GetInstance().OnObjectiveComplete += OnObjectiveComplete;
    }

    private void OnRoomComplete(int in_room)
    {
        m_birdController.SetRageAvailable(false);
        m_birdController.SetRageLocked(true);
    }

    private void OnObjectiveComplete()
    {
        m_birdController.SetRageAvailable(false);
        m_birdController.SetRageLocked(true);
    }

    protected override sealed void OnObjectDestroy()
    {
        // Unsubscribes only when the ObjectiveSystem instance is still non-null.
        if(AppSingleton<ObjectiveSystem>.GetInstance() != null)
        {
            AppSingleton<ObjectiveSystem>.GetInstance().OnRoomComplete -= OnRoomComplete;
            AppSingleton<ObjectiveSystem>.GetInstance().OnObjectiveComplete -= OnObjectiveComplete;
        }

    }
}
