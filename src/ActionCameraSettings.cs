/// <summary>
/// Holds the camera options ActionCameraDirector reads: the angle off the line of action in degrees
/// (fed to Quaternion.AngleAxis), the distance from the near target, whether height may drop, and
/// the look-at policy. It has getters only, so the values are fixed once constructed.
/// </summary>
public class ActionCameraSettings
{
	public enum LookAtPolicy
	{
		LOOK_AT_NEAR,
		LOOK_AT_FAR,
		LOOK_AT_MIDPOINT
	}

	private float m_angleFromLOA = 0.0f;
	private float m_distanceToTarget = 2.0f;
	private bool m_restrictVerticalMovement = true;
	private LookAtPolicy m_currentLookAtPolicy = LookAtPolicy.LOOK_AT_MIDPOINT;

	/// <summary>
	/// Gives the same values as the field initializers: no angle, a distance of 2, restricted
	/// height and a midpoint look-at.
	/// </summary>
	public ActionCameraSettings() 
	{
		m_angleFromLOA = 0.0f;
		m_distanceToTarget = 2.0f;
		m_restrictVerticalMovement = true;
		m_currentLookAtPolicy = LookAtPolicy.LOOK_AT_MIDPOINT;
	}

	public ActionCameraSettings(
		float in_angleFromLOA,
		float in_distanceToTarget, 
		bool in_restrictVerticalMovement = true, 
		LookAtPolicy in_lookAtPolicy = LookAtPolicy.LOOK_AT_MIDPOINT)
	{
		m_angleFromLOA = in_angleFromLOA;
		m_distanceToTarget = in_distanceToTarget;
		m_restrictVerticalMovement = in_restrictVerticalMovement;
		m_currentLookAtPolicy = in_lookAtPolicy;
	}

	public float AngleFromLOA										{ get { return m_angleFromLOA; } }
	public float DistanceToTarget									{ get { return m_distanceToTarget; } }
	public bool RestrictVerticalMovement							{ get { return m_restrictVerticalMovement; } }
	public LookAtPolicy CurrentLookAtPolicy							{ get { return m_currentLookAtPolicy; } }
}
