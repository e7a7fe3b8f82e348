/*
 * Coroutines that wait on real time and not on scaled time. The pause-aware wait stops its clock
 * while the scene's PauseSystem reports paused. The Schedule variants run an action once their
 * wait finishes. DelayUntil polls a condition and also has a time limit.
 */
using System;
using System.Collections;
using UnityEngine;


public static class CoroutineUtils
{
	public static IEnumerator WaitForUnscaledSecondsNoPause(float in_time)
	{
		var start = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < start + in_time)
		{
			yield return null;
		}
	}

	public static IEnumerator WaitForUnscaledSeconds(float in_time)
	{
		var start = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < start + in_time)
		{
			var diff = Time.realtimeSinceStartup - start;
			while (SceneSingleton<PauseSystem>.GetInstance() != null
			       && SceneSingleton<PauseSystem>.GetInstance().IsPaused())
			{
				yield return null;
				// Rebasing start keeps the elapsed diff fixed, so paused frames do not count
				// toward in_time.
				start = Time.realtimeSinceStartup - diff;
			}

			yield return null;
		}
	}
	
	public static IEnumerator DelayUntil(Func<bool> in_condition, Action in_scheduledFunction, float in_maxDelay)
	{
		float time = 0;
		while (!in_condition())
		{
			// Time is summed from the APP channel, and the action still runs after a timeout.
			time += Time.getDeltaTime(Time.Channel.APP);

			if (time >= in_maxDelay)
			{
				LogUtils.WarningLog("CoroutineUtils : DelayUntil - Delay until timed out");
				break;
			}

			yield return null;
		}

		in_scheduledFunction();
	}

	public static IEnumerator Schedule(float in_time, Action in_scheduledFunction)
	{
		yield return new WaitForSeconds(in_time);
		in_scheduledFunction();
	}

	public static IEnumerator ScheduleUnscaled(MonoBehaviour in_monoBehaviour, float in_time,
	                                           Action in_scheduledFunction)
	{
		// The nested wait runs on the given MonoBehaviour, and this coroutine resumes when it
		// finishes.
		yield return in_monoBehaviour.StartCoroutine(WaitForUnscaledSeconds(in_time));
		in_scheduledFunction();
	}

	public static IEnumerator ScheduleUnscaledNoPause(MonoBehaviour in_monoBehaviour,
	                                                  float in_time,
	                                                  Action in_scheduledFunction)
	{
		yield return in_monoBehaviour.StartCoroutine(WaitForUnscaledSecondsNoPause(in_time));
		in_scheduledFunction();
	}
}	
