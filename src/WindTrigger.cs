/*
 * Collider on a child of the wind object that passes physics stays and aim-line steps to the
 * parent's WindController, skipping objects on the warping layer. Aim-line enter and exit do
 * nothing and record no interaction history.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class WindTrigger : MonoBehaviour, IAimLineTrigger
{
	private WindController m_controller;

	private void Awake()
	{
		// Needs a parent transform that carries WindController; the aim-line calls return false if
		// it is absent.
		m_controller = base.transform.parent.GetComponent<WindController>();
	}

	private void OnTriggerStay(Collider in_collision)
	{
		if (!LayerUtils.IsSameLayer(in_collision.gameObject.layer, LayerConstant.CHARACTER_WARPING))
		{
			m_controller.TryAffectVelocity(in_collision);
		}
	}

	public bool OnAimLineTimeInside(GameObject in_object, AimLineGenerator.GenerationStep in_prev, AimLineGenerator.GenerationStep out_new, AimLineGenerator.InteractionHistory out_history)
	{
		if (m_controller == null)
		{
			return false;
		}
		if (LayerUtils.IsSameLayer(in_object.layer, LayerConstant.CHARACTER_WARPING))
		{
			return false;
		}
		return m_controller.TryAffectVelocity(out_new, out_history);
	}

	public bool OnAimLineEnter(RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new)
	{
		return false;
	}

	public bool OnAimLineExit(RaycastHit in_hit, GameObject in_object, AimLineGenerator.InteractionHistory out_history, AimLineGenerator.GenerationStep out_new)
	{
		return false;
	}

	public bool TriggerShouldCreateAimLineInteractionHistory()
	{
		return false;
	}
}
