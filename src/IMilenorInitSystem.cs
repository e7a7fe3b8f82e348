/*
 * Coordinates IMilenorSystem arrays through Init and InitPostSession, each with a completion
 * action, plus device registration, service-manager requests, updates, pause handling and cleanup.
 */
using UnityEngine;

public interface IMilenorInitSystem
{
	void Init( IMilenorSystem[] in_systems, System.Action in_completeDelegate );
	void InitPostSession( IMilenorSystem[] in_systems, System.Action in_completeDelegate );
	
	void RegisterTestDevice();

	void RequestNewServiceManager();

	void UpdateApplication();

	void OnApplicationPause( bool in_paused );

	void CleanUp();
}
