/*
 * Turns this object by m_angleChange around y at each interval and moves it forward one unit per
 * second.
 */
using UnityEngine;

public class InvalidatorTester : MonoBehaviour {

	public float m_angleChange = 45f;
	public float m_timeBetweenChanges = 1f;
	
	private float m_timeTillChange = 0f;
	
	private void Update ()
	{
		m_timeTillChange -= UnityEngine.Time.deltaTime;
		// A loop rather than an if, so one long frame catches up on every turn it missed.
		while (m_timeTillChange <= 0f)
		{
			m_timeTillChange += m_timeBetweenChanges;
			transform.Rotate (new Vector3 (0f, m_angleChange, 0f));
		}
		
		transform.position += transform.forward * UnityEngine.Time.deltaTime;
	}
}
