using UnityEngine;

/// <summary>
/// Layer and layer-mask helpers over LayerConstant. A mask has bit n set for layer n.
/// </summary>
public static class LayerUtils
{
	private const int k_layerCount = 32;

	/// <summary>
	/// For each layer, the mask of the layers it collides with in the physics collision matrix.
	/// </summary>
	private static int[] s_collisionMasks;

	/// <summary>
	/// Reads the physics collision matrix once; called at app load by InitialiseSystem.
	/// </summary>
	public static void Initialise()
	{
		s_collisionMasks = new int[k_layerCount];
		for (int layer = 0; layer < k_layerCount; ++layer)
		{
			for (int other = 0; other < k_layerCount; ++other)
			{
				if (!Physics.GetIgnoreLayerCollision(layer, other))
				{
					s_collisionMasks[layer] |= 1 << other;
				}
			}
		}
	}

	public static bool IsLayerInMask(int in_layer, int in_mask)
	{
		return in_layer >= 0 && in_layer < k_layerCount && (in_mask & (1 << in_layer)) != 0;
	}

	public static bool IsSameLayer(int in_layer, LayerConstant in_layerConstant)
	{
		return in_layer == (int)in_layerConstant;
	}

	public static bool IsSameLayer(LayerConstant in_layerConstant, int in_layer)
	{
		return in_layer == (int)in_layerConstant;
	}

	public static int LayerToMask(LayerConstant in_layer)
	{
		return 1 << (int)in_layer;
	}

	public static int LayersListToMask(params LayerConstant[] in_layers)
	{
		return AddLayersToMask(0, in_layers);
	}

	public static int AddLayersToMask(int in_mask, params LayerConstant[] in_layers)
	{
		for (int i = 0; i < in_layers.Length; ++i)
		{
			in_mask |= LayerToMask(in_layers[i]);
		}
		return in_mask;
	}

	/// <summary>
	/// The layers of in_mask that are not in in_subtractedMask.
	/// </summary>
	public static int SubtractMasks(int in_mask, int in_subtractedMask)
	{
		return in_mask & ~in_subtractedMask;
	}

	/// <summary>
	/// The layers that in_layer collides with; 0 for a value outside 0 to 31.
	/// </summary>
	public static int GetCollisionLayerMask(LayerConstant in_layer)
	{
		if (s_collisionMasks == null)
		{
			Initialise();
		}
		int layer = (int)in_layer;
		return layer >= 0 && layer < k_layerCount ? s_collisionMasks[layer] : 0;
	}

	public static int LayerConstantToLayer(LayerConstant in_layer)
	{
		return (int)in_layer;
	}

	public static LayerConstant LayerToLayerConstant(int in_layer)
	{
		return (LayerConstant)in_layer;
	}
}
