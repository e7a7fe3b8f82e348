using System.Collections.Generic;
using System.Reflection;

namespace AnimationDuration.Beagle
{
	public static class AnimationDurationUtils
	{
		/// <summary>
		/// Durations read so far, keyed by constant name.
		/// </summary>
		private static readonly Dictionary<string, float> s_durations = new Dictionary<string, float>();

		/// <summary>
		/// The value of the AnimationDurations constant with this exact name, e.g.
		/// "k_BombLow_Celebrate01". An unknown name logs a warning and gives 0.
		/// </summary>
		public static float GetDurationByName(string in_constantName)
		{
			float duration;
			if (in_constantName != null && s_durations.TryGetValue(in_constantName, out duration))
			{
				return duration;
			}

			FieldInfo field = string.IsNullOrEmpty(in_constantName) ? null : typeof(AnimationDurations).GetField(in_constantName, BindingFlags.Public | BindingFlags.Static);
			if (field == null || field.FieldType != typeof(float))
			{
				LogUtils.WarningLog("AnimationDurationUtils::GetDurationByName - No duration named " + in_constantName);
				return 0f;
			}

			duration = (float)field.GetValue(null);
			s_durations[in_constantName] = duration;
			return duration;
		}
	}
}
