using UnityEngine;

/**
 * Convenience class just for debugging/prototyping of AimLine.
 * 
 * Does NOT depend on the rest of the prototype 'game' to function.
 **/

[ExecuteInEditMode]
public class AimLineTester : MonoBehaviour 
{
	private AimLine m_aimLine;

	public float m_maxDistance = 1000;
	public float m_maxTime = 10;
	public int m_maxBounces = 5;
	public float m_startSpeed;
	private AimLineGenerator.ExtentParameters m_extents;
	private Vector3 m_velocity;

	void Awake()
	{
		m_aimLine = GetComponent<AimLine>();
	}

	void Update()
	{
		// The extents are rebuilt every frame so changes in the inspector take effect at once, in
		// edit mode too.
		m_extents = new AimLineGenerator.ExtentParameters(m_maxDistance, m_maxTime, m_maxBounces);

		m_velocity = transform.forward * m_startSpeed;
		// The line is regenerated from this object's forward direction and start speed each frame,
		// then drawn for debugging.
		AimLineGenerator.GenerateAimLineForObject(gameObject, m_velocity, false, m_extents, m_aimLine);

		m_aimLine.DebugVisualise();
	}
}
