/*
 * Runs sphere overlap queries against the layers a given layer collides with, minus any layers
 * listed to ignore. The queries return either whether anything was hit or the hit colliders
 * themselves. The int overloads first turn a layer index into a LayerConstant, and the
 * position-only overload uses the DEFAULT layer.
 */
using UnityEngine;
using System.Linq;


public static class PhysicsUtils
{
	public static bool SphereContainsColliders(LayerConstant in_layerConstant, Vector3 in_position, float in_radius, bool in_ignoreTriggers, params LayerConstant[] in_layersToIgnore)
	{
		bool returnValue = true;

		int includeLayers = LayerUtils.GetCollisionLayerMask(in_layerConstant);
		int excludeLayers = LayerUtils.LayersListToMask(in_layersToIgnore);
		int layerMask = LayerUtils.SubtractMasks(includeLayers, excludeLayers);

		Collider[] colliders = Physics.OverlapSphere(in_position, in_radius, layerMask);
		// OverlapSphere may also report trigger colliders, depending on the physics query
		// settings, so triggers are filtered here when asked.
		if (in_ignoreTriggers)
		{
			// Comparing with returnValue, which is always true, leaves the result of Any
			// unchanged: true when at least one non-trigger collider overlaps.
			return colliders.Any(collider => !collider.isTrigger) == returnValue;
		}
		else
		{
			return colliders.Length > 0;
		}
	}

	public static bool SphereContainsColliders(int in_layer, Vector3 in_position, float in_radius, bool in_ignoreTriggers, params LayerConstant[] in_layersToIgnore)
	{
		LayerConstant layerConstant = LayerUtils.LayerToLayerConstant(in_layer);
		return SphereContainsColliders(layerConstant, in_position, in_radius, in_ignoreTriggers, in_layersToIgnore);
	}
	
	public static Collider[] CollidersInSphere(LayerConstant in_layerConstant, Vector3 in_position, float in_radius, bool in_ignoreTriggers, params LayerConstant[] in_layersToIgnore)
	{
		int includeLayers = LayerUtils.GetCollisionLayerMask(in_layerConstant);
		int excludeLayers = LayerUtils.LayersListToMask(in_layersToIgnore);
		int layerMask = LayerUtils.SubtractMasks(includeLayers, excludeLayers);

		Collider[] colliders = Physics.OverlapSphere(in_position, in_radius, layerMask);
		if (in_ignoreTriggers)
		{
			// Filtering produces a new array; when there are no non-trigger hits the result is
			// empty, not null.
			colliders = colliders.Where(collider => !collider.isTrigger).ToArray();
		}
		return colliders;
	}

	public static Collider[] CollidersInSphere(int in_layer, Vector3 in_position, float in_radius, bool in_ignoreTriggers, params LayerConstant[] in_layersToIgnore)
	{
		LayerConstant layerConstant = LayerUtils.LayerToLayerConstant(in_layer);
		return CollidersInSphere(layerConstant, in_position, in_radius, in_ignoreTriggers, in_layersToIgnore);
	}

	public static Collider[] CollidersInSphere(Vector3 in_position, float in_radius, bool in_ignoreTriggers, params LayerConstant[] in_layersToIgnore)
	{
		return CollidersInSphere(LayerConstant.DEFAULT, in_position, in_radius, in_ignoreTriggers, in_layersToIgnore);
	}
}
