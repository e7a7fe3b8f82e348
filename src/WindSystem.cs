/*
 * Scene-wide wind source that turns discrete direction and strength choices into settings on its
 * WindController. StartWind applies the strength first, then the yaw, then starts blowing.
 * TurnOffWind, which Start also calls, zeroes the acceleration and turn speed. The inspector
 * fields give the acceleration and turn speed for each strength.
 */
using UnityEngine;

[RequireComponent(typeof(WindController))]
public class WindSystem : SceneSingleton<WindSystem>
{
	public enum Density
	{
		DENSE = 0x0,
		SPARSE = 0x1,
		TOTAL = 0x2
	}

	public enum Direction
	{
		NORTH = 0x0,
		SOUTH = 0x1,
		EAST = 0x2,
		WEST = 0x3,
		TOTAL = 0x4
	}

	public enum Strength
	{
		WEAK = 0x0,
		MEDIUM = 0x1,
		STRONG = 0x2,
		TOTAL = 0x3
	}

	private const float k_densityModifierDense = 4f;

	private const float k_densityModifierSparse = 0.25f;

	/// <summary>
	/// Starts as DENSE, the default enum value, which stands for the authored emission rate since
	/// nothing has been multiplied yet.
	/// </summary>
	private Density m_particleDensity;

	private Strength m_windStrength;

	private Direction m_windDirection;

	private WindController m_windController;

	[Range(0f, 100f)]
	[Tooltip("The weak strength of the wind")]
	public float m_weakWindStrength = 1f;

	[Range(0f, 100f)]
	[Tooltip("The medium strength of the wind")]
	public float m_mediumWindStrength = 10f;

	[Range(0f, 100f)]
	[Tooltip("The strong strength of the wind")]
	public float m_strongWindStrength = 20f;

	[Range(0f, 500f)]
	[Tooltip("The weak turn speed of the wind")]
	public float m_weakWindTurnSpeed = 180f;

	[Range(0f, 500f)]
	[Tooltip("The medium turn speed of the wind")]
	public float m_mediumWindTurnSpeed = 180f;

	[Range(0f, 500f)]
	[Tooltip("The strong turn speed of the wind")]
	public float m_strongWindTurnSpeed = 180f;

	public override void OnAwake()
	{
		m_windController = GetComponent<WindController>();
	}

	private void Start()
	{
		TurnOffWind();
	}

	public void StartWind(Direction in_dir, Strength in_strength)
	{
		m_windStrength = in_strength;
		m_windDirection = in_dir;
		SetStrength();
		Rotate();
		m_windController.StartBlowing();
	}

	public void TurnOffWind()
	{
		m_windController.SetAcceleration(0f);
		// TOTAL falls to the default case in SetStrength, which sets both the acceleration and the
		// turn speed to 0.
		m_windStrength = Strength.TOTAL;
		SetStrength();
	}

	private void SetStrength()
	{
		float in_acceleration = 0f;
		float in_value = 0f;
		switch (m_windStrength)
		{
		case Strength.WEAK:
			in_acceleration = m_weakWindStrength;
			in_value = m_weakWindTurnSpeed;
			break;
		case Strength.MEDIUM:
			in_acceleration = m_mediumWindStrength;
			in_value = m_mediumWindTurnSpeed;
			break;
		case Strength.STRONG:
			in_acceleration = m_strongWindStrength;
			in_value = m_strongWindTurnSpeed;
			break;
		default:
			in_acceleration = 0f;
			in_value = 0f;
			break;
		}
		m_windController.SetAcceleration(in_acceleration);
		m_windController.SetWindTurnSpeed(in_value);
	}

	public void SetDensity(Density in_density)
	{
		switch (in_density)
		{
		case Density.DENSE:
			if (m_particleDensity != Density.DENSE)
			{
				m_particleDensity = in_density;
				// DENSE and SPARSE undo each other. From the start, SPARSE multiplies emission by
				// 0.25, and a later DENSE multiplies it by 4, back to the authored rate. TOTAL is
				// ignored.
				m_windController.ModifyParticleDensity(4f);
			}
			break;
		case Density.SPARSE:
			if (m_particleDensity != Density.SPARSE)
			{
				m_particleDensity = in_density;
				m_windController.ModifyParticleDensity(0.25f);
			}
			break;
		}
	}

	private void Rotate()
	{
		// Rotates by the difference between the current yaw and a fixed target: north 0, east 90,
		// south 180, west 270. For example, yaw 90 with WEST turns by 180 to reach 270.
		float y = base.transform.rotation.eulerAngles.y;
		switch (m_windDirection)
		{
		case Direction.NORTH:
			base.transform.Rotate(0f, 0f - y, 0f);
			break;
		case Direction.SOUTH:
			base.transform.Rotate(0f, 180f - y, 0f);
			break;
		case Direction.EAST:
			base.transform.Rotate(0f, 90f - y, 0f);
			break;
		case Direction.WEST:
			base.transform.Rotate(0f, 270f - y, 0f);
			break;
		}
	}

	public void SetGeneratorPositionForCurrentRoom()
	{
		base.transform.position = SceneSingleton<RoomStreamingSystem>.GetInstance().GetCurrentSegment().position;
	}

	public void FadeOutClouds()
	{
		m_windController.FadeOutClouds();
	}
}
