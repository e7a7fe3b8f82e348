using UnityEngine;

/// <summary>
/// Gives an object a second layer that aim lines observe it on while enabled, so that a warping
/// bird still reports what it passes through on its normal layer.
/// </summary>
public class SecondaryLayerObserver : MonoBehaviour
{
	[Tooltip("Layer observed besides the object's own")]
	public LayerConstant m_layer = LayerConstant.CHARACTER;
	[Tooltip("Whether the layer is observed")]
	public bool m_enabled = false;

	/// <summary>
	/// The observed layer, or -1 while disabled.
	/// </summary>
	public int GetLayerOrDisabled()
	{
		return m_enabled ? LayerUtils.LayerConstantToLayer(m_layer) : -1;
	}
}
