/*
 * Scalar and vector easing curves. Some take a 0–1 ratio, others time and duration; the
 * InOut/OutIn variants join two quad halves at the value midpoint. The Smooth* methods keep a
 * caller-owned speed across frames. They raise it by in_acceleration each call and cap it in
 * proportion to the remaining distance or angle. They step by that speed times the GAME_UNSCALED
 * delta from Time.getDeltaTime.
 */
using UnityEngine;

public static class EasingUtils
{
	public const float k_baseOvershoot = 1.70158f;

	public static float Lerp(float in_start, float in_end, float in_time, float in_duration)
	{
		return Mathf.Lerp(in_start, in_end, in_time / in_duration);
	}

	public static Vector2 Lerp(Vector2 in_start, Vector2 in_end, float in_normalisedTime)
	{
		return Vector2.Lerp(in_start, in_end, in_normalisedTime);
	}

	public static Vector3 Lerp(Vector3 in_start, Vector3 in_end, float in_normalisedTime)
	{
		return Vector3.Lerp(in_start, in_end, in_normalisedTime);
	}

	public static float QuadEaseInOut(float in_starting, float in_ending, float in_timeRatio)
	{
		if (in_timeRatio < 0.5f)
		{
			// Example (0,10,0.25): QuadEaseIn(0,5,0.5) = 5*0.25 = 1.25; at 0.75,
			// QuadEaseOut(5,10,0.5) = 8.75.
			return QuadEaseIn(in_starting, (in_starting + in_ending) * 0.5f, in_timeRatio*2);
		}
		return QuadEaseOut((in_starting + in_ending) * 0.5f, in_ending, (in_timeRatio - 0.5f) * 2);
	}

	public static float QuadEaseOutIn(float in_starting, float in_ending, float in_timeRatio)
	{
		if (in_timeRatio < 0.5f)
		{
			return QuadEaseOut(in_starting, (in_starting + in_ending) * 0.5f, in_timeRatio*2);
		}
		return QuadEaseIn((in_starting + in_ending) * 0.5f, in_ending, (in_timeRatio - 0.5f) * 2);
	}

	public static float QuadEaseIn(float in_starting, float in_ending, float in_timeRatio)
	{
		return (in_ending - in_starting) * in_timeRatio * in_timeRatio + in_starting;
	}

	public static float QuadEaseOut(float in_starting, float in_ending, float in_timeRatio)
	{
		// This curve has zero slope at ratio 1, so motion settles into the end value.
		return -(in_ending - in_starting) * in_timeRatio * (in_timeRatio - 2) + in_starting;
	}

	public static float BackEaseIn(float in_start, float in_end, float in_time, float in_duration,
	                               float in_overshootFactor = k_baseOvershoot)
	{
		var progress = in_time / in_duration;
		// With the default factor, progress 0.5 gives about -0.088 of the range, dipping below
		// start before reaching end at progress 1.
		return (in_end - in_start) * progress * progress * ((in_overshootFactor + 1) * progress - in_overshootFactor) + in_start;
	}

	public static float BackEaseOut(float in_start, float in_end, float in_time, float in_duration,
	                                float in_overshootFactor = k_baseOvershoot)
	{
		// progress runs from -1 to 0, so the curve passes end and settles back onto it.
		var progress = in_time / in_duration - 1;
		return (in_end - in_start) * (progress * progress * ((in_overshootFactor + 1) * progress + in_overshootFactor) + 1) + in_start;
	}

	public static float HalfSineYoYo(float in_start, float in_midpoint, float in_time, float in_duration)
	{
		var normedProgress = in_time / in_duration;
		var displacement = in_midpoint - in_start;

		// At half duration the value reaches in_midpoint, and at the full duration it returns to
		// in_start.
		return in_start + Mathf.Sin(normedProgress * Mathf.PI) * displacement;
	}

	public static Vector3 SmoothMoveTowards(ref float out_currentSpeed,
	                                        Vector3 in_currentPosition,
	                                        Vector3 in_targetPosition,
	                                        float in_acceleration,
	                                        float in_speedDistanceFactor)
	{
		var displacement = in_targetPosition - in_currentPosition;
		var distance = Mathf.Abs(displacement.magnitude);
		var maxSpeed = distance * in_speedDistanceFactor;

		// The speed cap shrinks with distance, so the approach slows near the target and the speed
		// is 0 on arrival.
		out_currentSpeed = Mathf.Clamp(out_currentSpeed + in_acceleration, 0, maxSpeed);

		return Vector3.MoveTowards(in_currentPosition, in_targetPosition, out_currentSpeed * Time.getDeltaTime(Time.Channel.GAME_UNSCALED));
	}
	
	public static Quaternion SmoothLookTowards(ref float out_currentSpeed,
	                                           Transform in_currentTransform,
	                                           Vector3 in_targetLookAt,
	                                           float in_acceleration,
	                                           float in_speedAngleFactor)
	{
		var displacement = in_targetLookAt - in_currentTransform.position;
		var dotProduct = Vector3.Dot(in_currentTransform.forward, displacement.normalized);
		// The angle is in degrees, from 0 when already facing the target to 180 when facing away.
		var angle = Mathf.Rad2Deg * Mathf.Acos(dotProduct);
		var maxSpeed = angle * in_speedAngleFactor;

		out_currentSpeed = Mathf.Clamp(out_currentSpeed + in_acceleration, 0, maxSpeed);

		var targetRotation = Quaternion.LookRotation(in_targetLookAt - in_currentTransform.position);

		// Slerp clamps its t to 1, so a large speed or delta snaps straight to the target
		// rotation.
		return Quaternion.Slerp(in_currentTransform.rotation, targetRotation, out_currentSpeed * Time.getDeltaTime(Time.Channel.GAME_UNSCALED));
	}
	
	public static float SmoothSmoothSmoothStep(float in_start, float in_end, float in_normTime)
	{
		// Each nested SmoothStep flattens the curve further near 0 and 1.
		return Mathf.SmoothStep(in_start, in_end, Mathf.SmoothStep(0, 1, Mathf.SmoothStep(0, 1, in_normTime)));
	}
}
