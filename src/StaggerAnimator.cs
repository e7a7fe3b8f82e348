/*
 * Staggers an object's Animator. Start disables it, then re-enables it after a random unscaled
 * delay between the min and max times, so identical objects animate out of step.
 */
using UnityEngine;

public class StaggerAnimator : MonoBehaviour {
	private const float k_maxWaitTime = 100.0f;

	[Tooltip("Minimum Period of time(s) to wait before re-enabling animator")]
	[Range(0.0f, k_maxWaitTime)]
	public float m_minStaggerTime = 0.0f;

	[Tooltip("Maximum Period of time(s) to wait before re-enabling animator")]
	[Range(0.0f, k_maxWaitTime)]
	public float m_maxStaggerTime = 1.0f;

	// Use this for initialization
	void Start () {
		Animator animator = GetComponent<Animator>();
		animator.enabled = false;

		// Random.Range on floats can return either bound. The lambda captures the local animator.
		StartCoroutine(CoroutineUtils.ScheduleUnscaled(this, Random.Range(m_minStaggerTime, m_maxStaggerTime), () => { animator.enabled = true; }));
	}
}
