/*
 * Builds named object pools from initialisers set in the inspector and looks them up by name. Init
 * stores the container transform and then clones a shared empty-pool prefab once per initialiser.
 * Each clone is parented under that container, optionally given a screen-overlay or world canvas,
 * and its PoolsManagerPool component is asked to create the pool. Each pool is registered under
 * the initialiser's name, and TryGetPool reads from that registry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class PoolsManagerComponent
{
	[System.Serializable]
	public class PoolInitialiser
	{
		public enum PoolCanvas
		{
			NONE,

			//Screen-space: All UI is rendered as flat images on a screen, with depth (if any) simulated using draw order.
			SCREEN,

			//World-space: UI is rendered as objects in the scene, with true depth. The UI canvas can be static or attached to the main camera.
			WORLD
		}


		[Tooltip("What goes into this pool?")]
		public GameObject[] m_population;

		[Tooltip("How many items are in the pool?")]
		public int m_size;

		[Tooltip("What is the the pool named?")]
		public string m_name;

		[Tooltip("What is the pool policy")]
		public PoolsManagerPool.PoolPolicy m_poolPolicy;

		[Tooltip("Canvas type?")]
		public PoolCanvas m_poolCanvasType;
	}

	/// <summary>
	/// Resource path of the prefab cloned for every pool; the clone is expected to carry a
	/// PoolsManagerPool component.
	/// </summary>
	private const string k_emptyPoolPrefabName = "Pools/EmptyPool";

	[Tooltip("What pools do I make on initialisation?")]
	public PoolInitialiser[] m_poolInitialisers;

	private Transform m_containerTransform = null;
	private Dictionary<string, PoolsManagerPool> m_lootObjectPools = new Dictionary<string, PoolsManagerPool>();

	public void Init( Transform in_containerTransform )
	{
		m_containerTransform = in_containerTransform;

		PopulatePoolsDictionary();
	}

	private void PopulatePoolsDictionary()
	{
		// Clearing first keeps a repeated Init from colliding with keys registered by an earlier
		// call.
		m_lootObjectPools.Clear();

		GameObject emptyPoolPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>( k_emptyPoolPrefabName, ".prefab" );

		foreach ( PoolInitialiser poolInitialiser in m_poolInitialisers )
		{
			//Creates a gameObject and parent it to the Items node
			GameObject newPool = Object.Instantiate<GameObject>( emptyPoolPrefab );
			newPool.transform.SetParent( m_containerTransform );
			newPool.name = poolInitialiser.m_name;

			switch ( poolInitialiser.m_poolCanvasType )
			{
				case PoolInitialiser.PoolCanvas.SCREEN:
				{
					// A canvas is only added when the prefab lacks one, so a canvas already on the
					// prefab keeps its own settings.
					if ( newPool.GetComponent<Canvas>() == null )
					{
						Canvas poolCanvas = newPool.AddComponent<Canvas>();
						poolCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
						poolCanvas.pixelPerfect = false;
						CanvasScaler scaler = newPool.AddComponent<CanvasScaler> ();
						// Scaling with screen size keeps pooled UI proportionate across
						// resolutions.
						scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
					}
				}
					break;
				case PoolInitialiser.PoolCanvas.WORLD:
				{
					if ( newPool.GetComponent<Canvas>() == null )
					{
						Canvas poolCanvas = newPool.AddComponent<Canvas>();
						poolCanvas.pixelPerfect = false;
					}
				}
					break;
				default:
					break;
			}

			PoolsManagerPool newPoolScript = newPool.GetComponent<PoolsManagerPool>();
			newPoolScript.RequestPoolCreation( poolInitialiser.m_poolPolicy, poolInitialiser.m_size, poolInitialiser.m_population );

			// Dictionary.Add throws on a duplicate key, so every initialiser needs a distinct
			// name.
			m_lootObjectPools.Add( poolInitialiser.m_name, newPoolScript );
		}
	}

	public Maybe<PoolsManagerPool> TryGetPool( string in_key )
	{
		// A missing key yields None rather than throwing.
		return ( m_lootObjectPools != null ) ? DictionaryUtils.TryGetValue( m_lootObjectPools, in_key ) : Maybe<PoolsManagerPool>.None();
	}
}
