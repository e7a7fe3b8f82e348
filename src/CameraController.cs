using DG.Tweening;
using UnityEngine;

/// <summary>
/// Sits on the main camera: frames the current room from its ground, and shakes for explosions and
/// for a final objective coming into play.
/// </summary>
[RequireComponent(typeof(Camera), typeof(FollowCameraAffector), typeof(PanCameraAffector))]
public class CameraController : MonoBehaviour
{
	private const float k_explosionShakeDuration = 0.4f;
	private const float k_explosionShakeStrength = 0.3f;
	private const int k_shakeVibrato = 20;
	private const float k_shakeRandomness = 90f;
	private const float k_finalObjectiveShakeDuration = 0.25f;
	private const float k_finalObjectiveShakeStrength = 0.1f;
	private const float k_roomMoveDuration = 1f;
	private const float k_panMinSpeed = 1f;
	private const float k_panMaxSpeed = 8f;
	private const float k_followMaxSpeed = 20f;

	[Tooltip("Offset of the camera from the room's framing position")]
	public Vector3 m_roomCameraOffset = Vector3.zero;
	[Tooltip("Downward tilt of the room view in degrees")]
	public float m_roomCameraAngle = 45f;

	private Camera m_camera;
	private Tweener m_shakeTween;

	void Awake()
	{
		m_camera = GetComponent<Camera>();
	}

	/// <summary>
	/// Each new room is framed; the affectors that sit beside this on the camera pan it while aiming and follow
	/// the bird in flight.
	/// </summary>
	void Start()
	{
		SceneSingleton<RoomStreamingSystem>.GetInstance().OnCurrentSegmentChange += in_segment => ShowRoom(k_roomMoveDuration);
		SceneSingleton<AimingSystem>.GetInstance().OnAimingStarted += () =>
		{
			GetComponent<FollowCameraAffector>().StopFollowing();
			GetComponent<PanCameraAffector>().StartPanning(k_panMinSpeed, k_panMaxSpeed);
		};
		SceneSingleton<AimingSystem>.GetInstance().OnAimingFinished += in_result =>
		{
			GetComponent<PanCameraAffector>().StopPanning();
			Maybe<GameObject> bird = SceneSingleton<LauncherSystem>.GetInstance().GetCurrentLaunchable();
			if (bird.HasValue())
			{
				Vector3 offset = transform.position - bird.GetValue().transform.position;
				GetComponent<FollowCameraAffector>().StartFollowing(bird.GetValue().transform, offset.y, offset.z, k_followMaxSpeed);
			}
		};
	}

	/// <summary>
	/// Moves the camera to where the whole ground of the current room is in view, at once when
	/// in_duration is zero.
	/// </summary>
	public void ShowRoom(float in_duration)
	{
		GetComponent<FollowCameraAffector>().StopFollowing();
		BoxCollider ground = SceneSingleton<RoomStreamingSystem>.GetInstance().GetCurrentSegmentGround();
		if (ground == null)
		{
			return;
		}

		Bounds bounds = ground.bounds;
		RoomCameraUtils.RoomFixedViewData view = RoomCameraUtils.CalculateRoomFixedCameraData(m_roomCameraOffset, m_roomCameraAngle, bounds.center, m_camera.GetHorizontalFieldOfView(), m_camera.fieldOfView, bounds);
		Vector3 position = view.m_position + m_roomCameraOffset;
		Quaternion rotation = Quaternion.LookRotation(view.m_lookAtTarget - view.m_position);

		if (in_duration <= 0f)
		{
			transform.position = position;
			transform.rotation = rotation;
		}
		else
		{
			transform.DOMove(position, in_duration);
			transform.DORotate(rotation.eulerAngles, in_duration);
		}
	}

	public void ShakeExplosion(float in_strengthScalar)
	{
		Shake(k_explosionShakeDuration, k_explosionShakeStrength * in_strengthScalar);
	}

	public void OnFinalObjectiveActivation()
	{
		Shake(k_finalObjectiveShakeDuration, k_finalObjectiveShakeStrength);
	}

	/// <summary>
	/// A new shake replaces one still running, so shakes never add up and move the camera away.
	/// </summary>
	private void Shake(float in_duration, float in_strength)
	{
		if (m_shakeTween != null)
		{
			m_shakeTween.Complete();
		}
		m_shakeTween = transform.DOShakePosition(in_duration, in_strength, k_shakeVibrato, k_shakeRandomness).OnComplete(() => m_shakeTween = null);
	}
}
