using UnityEngine;

/// <summary>
/// Mecanim state machine behaviour that allows for random arbitrary animations for a particular state. Just attach
/// the script to the state, and render up how many animations you want to random between and the name of the parameter
/// to write the value to. Then in the animation transition that uses the state with the script, use
/// (ParameterValue == k_randomParameter) as the condition to activate the transition.
/// </summary>
public class AnimationStateRandomMecanimBehaviour : StateMachineBehaviour
{
	public int m_randomSeed;
	public string k_randomParameter = string.Empty;
	public int k_numRandomAnims = 1;

	public override void OnStateEnter(Animator in_animator, AnimatorStateInfo in_stateInfo, int in_layerIndex)
	{
		// Swapping in the stored seed keeps picks reproducible, and the seed is advanced after each
		// pick so that each entry can choose a different value. Restoring the old seed
		// afterwards leaves the global random sequence as other code expects it.
		int oldRandomSeed = Random.seed;
		Random.seed = m_randomSeed;

        // The int Range excludes its upper bound, so the picks are 0 to n-1 spread over 0 to 1.
        // For example, with 3 anims the values are 0, 0.5 and 1.
        float parameterValue = (float)Random.Range(0, k_numRandomAnims) / (k_numRandomAnims - 1);
		in_animator.SetFloat(k_randomParameter, parameterValue);
		m_randomSeed = Random.Range(int.MinValue, int.MaxValue);
		Random.seed = oldRandomSeed;
	}
}
