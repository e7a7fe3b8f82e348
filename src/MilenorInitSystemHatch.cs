/*
 * Sets up the Rcs SDK, builds a session-based ServiceManager from fixed identity parameters, and
 * hands it to each IMilenorSystem. Init must run first because it stores the system array that
 * InitPostSession and RequestNewServiceManager reuse, and it creates the manager that
 * RegisterTestDevice reads. Each init phase counts completions down and calls the caller's
 * delegate once the counter reaches zero. Pause handling suspends and reactivates the SDK and logs
 * session analytics only after post-session init.
 */
using UnityEngine;
using Rcs;

/// <summary>
/// Owns the service manager and hands it to each IMilenorSystem.
/// </summary>
public class MilenorInitSystemHatch : IMilenorInitSystem 
{
	private const string k_publisherName = "ExampleStudio";
	private const string k_appName 		 = "Popcorn";
	private const string k_clientId 	 = "YOUR_CLIENT_ID";
	private const string k_clientSecret  = "YOUR_CLIENT_SECRET";

	private IMilenorSystem[] m_milenorSystems;
	private ServiceManager m_serviceManager;

	private bool m_appSuspened 				= false;
	// Post session init not called
	private bool m_postSessionInitDone = false;

	public MilenorInitSystemHatch() {}
	public void Init(IMilenorSystem[] in_systems, System.Action in_completeDelegate)
	{
		RCSSDK.Initialize(k_publisherName, k_appName);

		// Request a new service manager
		CreateServiceManager();
		
		// Set the systems and call init on them
		m_milenorSystems = in_systems;

		// The counter drops by one per system callback, so with three systems the delegate runs on
		// the third callback. An empty array calls no system, so the delegate is never invoked.
		int initCount = m_milenorSystems.Length;
		foreach (IMilenorSystem system in m_milenorSystems)
		{
			system.Init(m_serviceManager, delegate()
			{
				initCount--;
				if (initCount <= 0)
				{
					in_completeDelegate();
				}
			});
		}
	}
	
	public void InitPostSession(IMilenorSystem[] in_systems, System.Action in_completeDelegate)
	{
		// Uses the array stored by Init rather than in_systems, so Init must have run first.
		int initCount = m_milenorSystems.Length;
		foreach (IMilenorSystem system in m_milenorSystems)
		{
			system.InitPostSession(m_serviceManager, delegate()
			{
				initCount--;
				if (initCount <= 0)
				{
					in_completeDelegate();
				}
			});
		}

		// Set when the calls are issued, not when they complete. OnApplicationPause checks it
		// before suspending or activating the SDK.
		m_postSessionInitDone = true;
	}

	public void RequestNewServiceManager()
	{
		// Request a new service manager
		CreateServiceManager();
		
		foreach (IMilenorSystem system in m_milenorSystems)
		{
			system.OnServiceManagerChanged(m_serviceManager);
		}
	}

	private void CreateServiceManager()
	{
		// Disposes any previous manager before the field is replaced, so a renewal does not leave
		// the old one alive.
		CleanUp();

		IdentitySessionParameters serviceManagerParams = new IdentitySessionParameters();
		serviceManagerParams.ClientId 			= k_clientId;
		serviceManagerParams.ClientSecret 		= k_clientSecret;
		serviceManagerParams.ClientVersion 		= "2.6.2";
		serviceManagerParams.ServerUrl 			= Rcs.Application.ServerProduction;
		serviceManagerParams.DistributionChannel = "GooglePlay";

		m_serviceManager = new ServiceManager(serviceManagerParams, ServiceManager.ServiceAuthenticationMode.ModeSessionBased);
	}

	public void RegisterTestDevice()
	{
		TestDevice testDevice = new TestDevice(m_serviceManager.GetServiceSession());
		testDevice.RegisterDevice(TestDevice.GetDeviceName(), delegate(bool success)
		{
		});
	}
	
	public void UpdateApplication()
	{
		Rcs.Application.Update();
	}

	public void OnApplicationPause(bool in_paused)
	{
		if(in_paused)
		{
			m_appSuspened=true;

			if(m_postSessionInitDone)
			{
				if(AnalyticsEventSystem.GetInstance() != null )
				{
					AnalyticsEventSystem.GetInstance().CreateData( AnalyticMicroEvents.SESSION_END );
				}
				else
				{
					LogUtils.WarningLog("MilenorInitSystemHatch : OnApplicationPause - AnalyticsEventSystem singleton is null");
				}

				// Suspend milenor system
				Rcs.Application.Suspend();
			}
		}
		else if(m_appSuspened)
		{
			// Only a resume that follows a recorded pause reaches here. Clearing the flag makes
			// repeated resume events do nothing.
			m_appSuspened=false;
			
			if(m_postSessionInitDone)
			{
				Rcs.Application.Activate();

				if(AnalyticsEventSystem.GetInstance() != null )
				{
					AnalyticsEventSystem.GetInstance().CreateData( AnalyticMicroEvents.SESSION_START );
				}
				else
				{
					LogUtils.WarningLog("MilenorInitSystemHatch : OnApplicationPause - AnalyticsEventSystem singleton is null");
				}
			}
		}
	}

	void OnApplicationQuit()
	{
		if(AnalyticsEventSystem.GetInstance() != null )
		{
			AnalyticsEventSystem.GetInstance().CreateData( AnalyticMicroEvents.SESSION_END );
		}

		Rcs.Application.Suspend();
	}

	public void CleanUp()
	{
		if(m_serviceManager != null)
		{
			m_serviceManager.Dispose();
		}
	}
}
