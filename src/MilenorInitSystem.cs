/*
 * A Unity singleton component that forwards each call to the MilenorInitSystemHatch it creates in
 * OnAwake, so OnAwake must run before any other method. Init and InitPostSession gather the
 * IMilenorSystem components on the same GameObject, and each runs at most once. Update drives the
 * SDK each frame, but only when ShouldAllowUpdate permits it.
 */
using UnityEngine;
using Rcs;

public interface IMilenorInitSystem
{
	void Init(IMilenorSystem[] in_systems, System.Action in_completeDelegate);
	void InitPostSession(IMilenorSystem[] in_systems, System.Action in_completeDelegate);
	void RequestNewServiceManager();
	void RegisterTestDevice();
	void OnApplicationPause(bool in_paused);

	void UpdateApplication();
	void CleanUp();
}

/// <summary>
/// Unity-facing singleton that forwards every call to a MilenorInitSystemHatch created in OnAwake.
/// </summary>
public class MilenorInitSystem : AppSingleton< MilenorInitSystem >
{
	private IMilenorInitSystem m_milenorInitSystemImpl = null;
	private bool m_isInitialised = false;
	private bool m_isInitialisedPostSession = false;
    private bool m_forceUpdate = false;

	public override void OnAwake()
	{
		m_milenorInitSystemImpl = new MilenorInitSystemHatch();
	}

	public void RegisterTestDevice()
	{
		m_milenorInitSystemImpl.RegisterTestDevice();
	}

	public void Init(System.Action in_completeDelegate)
	{
		// The flag is set as soon as the call is handed on, not when the callback fires. A second
		// call is therefore dropped and its delegate never runs.
		if(!m_isInitialised)
		{
			// Collects the IMilenorSystem components on this same GameObject.
			IMilenorSystem[] systems = GetComponents<IMilenorSystem>();
			m_milenorInitSystemImpl.Init(systems, in_completeDelegate);
			m_isInitialised = true;
		}
	}
	
	public void InitPostSession(System.Action in_completeDelegate)
	{
		if(!m_isInitialisedPostSession)
		{
			IMilenorSystem[] systems = GetComponents<IMilenorSystem>();
			m_milenorInitSystemImpl.InitPostSession(systems, in_completeDelegate);
			m_isInitialisedPostSession = true;
		}
	}

	public void RequestNewServiceManager()
	{
		m_milenorInitSystemImpl.RequestNewServiceManager();
	}

    /// <summary>
    /// Allows updates when forced or outside LEVEL scenes. Inside a level it allows them only while
    /// the active scene state is the review win or review lose state, so normal play in a level
    /// returns false.
    /// </summary>
    private bool ShouldAllowUpdate() 
    {
        if( m_forceUpdate == true )
        {
            return true;
        }
        
        if( AppSingleton< SceneLoadSystem >.GetInstance().GetCurrentSceneType() != SceneLoadSystem.Scenes.LEVEL ||
            (SceneSingleton< SceneStateSystem >.GetInstance()!=null && (SceneSingleton< SceneStateSystem >.GetInstance().GetCurrentActiveState() == SceneSingleton< ReviewWinState >.GetInstance() || SceneSingleton< SceneStateSystem >.GetInstance().GetCurrentActiveState() == SceneSingleton< ReviewLoseState >.GetInstance())) )
        {
            return true;
        }
        
        return false;
    }

    public void SetForceUpdate(bool in_isForced)
    {
        m_forceUpdate = in_isForced;
    }

	void Update () 
	{
        if(ShouldAllowUpdate())
        {
            m_milenorInitSystemImpl.UpdateApplication();
        }
	}

	void OnApplicationPause(bool in_paused)
	{
		m_milenorInitSystemImpl.OnApplicationPause(in_paused);
	}

	public override void OnRelease()
	{
		m_milenorInitSystemImpl.CleanUp();
	}
}
