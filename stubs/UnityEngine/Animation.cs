// Stand-in for UnityEngine's animation: Animator (with AnimatorStateInfo, AnimatorClipInfo, AnimationClip),
// StateMachineBehaviour, the legacy Animation component, AnimationCurve and Keyframe. An Animator keeps the
// states, parameters, weights and speed the game sets and calls no StateMachineBehaviour (the host may); only
// where the host gives it a controller does its Update pose the current state's clip (the clip of the state's
// name), whose curves move Transforms' local positions. AnimationCurve evaluates for real.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		private readonly List<KeyValuePair<string[], AnimationCurve>> m_curves = new List<KeyValuePair<string[], AnimationCurve>>();

		public float length { get; set; }

		/// <summary>Only a Transform's "localPosition.x", ".y" or ".z" is animated.</summary>
		public void SetCurve(string in_relativePath, System.Type in_type, string in_propertyName, AnimationCurve in_curve)
		{
			m_curves.Add(new KeyValuePair<string[], AnimationCurve>(new[] { in_relativePath, in_propertyName }, in_curve));
		}

		public void SampleAnimation(GameObject in_root, float in_time)
		{
			foreach (KeyValuePair<string[], AnimationCurve> curve in m_curves)
			{
				Transform target = curve.Key[0] == "" ? in_root.transform : in_root.transform.Find(curve.Key[0]);
				if (target == null)
				{
					continue;
				}
				Vector3 position = target.localPosition;
				float value = curve.Value.Evaluate(in_time);
				switch (curve.Key[1])
				{
					case "localPosition.x": position.x = value; break;
					case "localPosition.y": position.y = value; break;
					case "localPosition.z": position.z = value; break;
				}
				target.localPosition = position;
			}
		}
	}

	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}

	public struct AnimatorClipInfo
	{
		public AnimationClip clip { get; internal set; }
		public float weight { get; internal set; }
	}

	public struct AnimatorStateInfo
	{
		internal string m_name;

		public float normalizedTime { get; internal set; }

		public bool IsName(string in_name)
		{
			return m_name == in_name;
		}
	}

	public class Animator : Behaviour
	{
		private Dictionary<string, object> m_parameters = new Dictionary<string, object>();
		private Dictionary<int, AnimatorStateInfo> m_states = new Dictionary<int, AnimatorStateInfo>();
		private Dictionary<int, float> m_layerWeights = new Dictionary<int, float>();

		public float speed { get; set; } = 1.0f;

		/// <summary>A copy made by Instantiate starts from the defaults, as a fresh Unity animator does.</summary>
		internal override void ResetRuntimeState()
		{
			base.ResetRuntimeState();
			m_parameters = new Dictionary<string, object>();
			m_states = new Dictionary<int, AnimatorStateInfo>();
			m_layerWeights = new Dictionary<int, float>();
		}

		public void SetTrigger(string in_name) { m_parameters[in_name] = true; }
		public void SetBool(string in_name, bool in_value) { m_parameters[in_name] = in_value; }
		public void SetFloat(string in_name, float in_value) { m_parameters[in_name] = in_value; }
		public bool GetBool(string in_name) { object value; return m_parameters.TryGetValue(in_name, out value) && value is bool && (bool)value; }
		public float GetFloat(string in_name) { object value; return m_parameters.TryGetValue(in_name, out value) && value is float ? (float)value : 0.0f; }

		public void SetLayerWeight(int in_layer, float in_weight) { m_layerWeights[in_layer] = in_weight; }
		public float GetLayerWeight(int in_layer) { float weight; return m_layerWeights.TryGetValue(in_layer, out weight) ? weight : (in_layer == 0 ? 1.0f : 0.0f); }

		/// <summary>IK is not worked out: look-at targets and weights are dropped.</summary>
		public void SetLookAtPosition(Vector3 in_position) { }
		public void SetLookAtWeight(float in_weight, float in_bodyWeight = 0.0f, float in_headWeight = 1.0f, float in_eyesWeight = 0.0f, float in_clampWeight = 0.5f) { }

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		/// <summary>Moves the first layer's state on by the time at its speed and poses its clip there; without a controller, poses nothing.</summary>
		public void Update(float in_deltaTime)
		{
			AnimatorStateInfo state = GetCurrentAnimatorStateInfo(0);
			AnimationClip clip = runtimeAnimatorController == null ? null : System.Array.Find(runtimeAnimatorController.animationClips, c => c.name == state.m_name);
			if (clip == null || clip.length <= 0.0f)
			{
				return;
			}
			state.normalizedTime += in_deltaTime * speed / clip.length;
			m_states[0] = state;
			clip.SampleAnimation(gameObject, state.normalizedTime * clip.length);
		}

		/// <summary>No playback recording is kept, so there is nothing to stop.</summary>
		public void StopPlayback() { }

		/// <summary>Layer -1 means the first layer; a missing time starts the state at 0.</summary>
		public void Play(string in_stateName, int in_layer = -1, float in_normalizedTime = float.NegativeInfinity)
		{
			m_states[Mathf.Max(0, in_layer)] = new AnimatorStateInfo { m_name = in_stateName, normalizedTime = float.IsNegativeInfinity(in_normalizedTime) ? 0.0f : in_normalizedTime };
		}

		/// <summary>Switches at once: with no clips there is no length to turn the offset into a fraction.</summary>
		public void CrossFadeInFixedTime(string in_stateName, float in_fixedTransitionDuration, int in_layer = -1, float in_fixedTimeOffset = 0.0f)
		{
			Play(in_stateName, in_layer, 0.0f);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int in_layer)
		{
			AnimatorStateInfo state;
			return m_states.TryGetValue(in_layer, out state) ? state : default(AnimatorStateInfo);
		}

		/// <summary>Empty: there is no controller holding clips.</summary>
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int in_layer)
		{
			return new AnimatorClipInfo[0];
		}
	}

	/// <summary>Unity calls these from the states of a controller; here the host or a test does.</summary>
	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator in_animator, AnimatorStateInfo in_stateInfo, int in_layerIndex)
		{
		}
	}

	/// <summary>The legacy animation component; named by the game, no members called.</summary>
	public class Animation : Behaviour
	{
	}

	public struct Keyframe
	{
		public Keyframe(float in_time, float in_value) : this(in_time, in_value, 0.0f, 0.0f)
		{
		}

		public Keyframe(float in_time, float in_value, float in_inTangent, float in_outTangent)
		{
			time = in_time;
			value = in_value;
			inTangent = in_inTangent;
			outTangent = in_outTangent;
		}

		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
	}

	/// <summary>Cubic Hermite between keys by their tangents (an infinite tangent steps); held at the end values outside them.</summary>
	public class AnimationCurve
	{
		private Keyframe[] m_keys;

		public AnimationCurve(params Keyframe[] in_keys)
		{
			keys = in_keys;
		}

		public Keyframe[] keys
		{
			get { return (Keyframe[])m_keys.Clone(); }
			set
			{
				m_keys = (Keyframe[])(value ?? new Keyframe[0]).Clone();
				System.Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public float Evaluate(float in_time)
		{
			if (m_keys.Length == 0)
			{
				return 0.0f;
			}
			if (in_time <= m_keys[0].time)
			{
				return m_keys[0].value;
			}
			int last = m_keys.Length - 1;
			if (in_time >= m_keys[last].time)
			{
				return m_keys[last].value;
			}
			int i = 0;
			while (m_keys[i + 1].time < in_time)
			{
				++i;
			}
			Keyframe from = m_keys[i];
			Keyframe to = m_keys[i + 1];
			if (float.IsInfinity(from.outTangent) || float.IsInfinity(to.inTangent))
			{
				return from.value;
			}
			float span = to.time - from.time;
			float t = (in_time - from.time) / span;
			float t2 = t * t;
			float t3 = t2 * t;
			return (2.0f * t3 - 3.0f * t2 + 1.0f) * from.value + (t3 - 2.0f * t2 + t) * span * from.outTangent
				+ (-2.0f * t3 + 3.0f * t2) * to.value + (t3 - t2) * span * to.inTangent;
		}
	}
}
