/*
 * At start, sets this object's skybox to a material whose path is built from the current island
 * name, and holds a transition lock while the material loads.
 */
using UnityEngine;

[RequireComponent(typeof(Skybox))]
public class MapSkyboxController : MonoBehaviour {
	private const string k_skyboxNameFormat = "Art/Skyboxes/{0}Skybox";

	private void Start() {
		AppSingleton<TransitionSystem>.GetInstance().IncrementLock("MapSkyboxController-Awake");

		var skybox = GetComponent<Skybox>();

		Material skyboxMat = AssetBundleLoaderSystem.LoadResource<Material>(string.Format(k_skyboxNameFormat, AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland()), ".mat");
		skybox.material = skyboxMat;

		// Uses the same key string as the increment above, so the two lock calls pair up.
		AppSingleton<TransitionSystem>.GetInstance().DecrementLock("MapSkyboxController-Awake");
	}
}
