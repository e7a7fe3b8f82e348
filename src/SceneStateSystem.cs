/// <summary>
/// Drives one top-level scene state from Unity's Update and FixedUpdate, and activates IntroState
/// on the first Update. Switching deactivates the old state before activating the new one, and it
/// remembers the old state for RestorePreviousState.
/// </summary>
public class SceneStateSystem : SceneSingleton<SceneStateSystem>
{
  private ISceneState m_activeState;
  private ISceneState m_previousState;

  private bool m_hasSetInitialState = false;

  public void SetActiveState(ISceneState in_state)
  {
    // Setting the state that is already active is ignored, so its callbacks do not run again.
    if ( m_activeState == in_state ) { return; }

    if(m_activeState != null)
    {
      m_activeState.OnInactiveInternal();
    }

    // Calling RestorePreviousState twice swaps back, because the state being left becomes the new
    // previous state.
    m_previousState = m_activeState;
    m_activeState = in_state;

    if(m_activeState != null)
    {
      m_activeState.OnActiveInternal();
    }
  }

  public void RestorePreviousState()
  {
    SetActiveState(m_previousState);
  }
  
  private void Update()
  {
    if ( ! m_hasSetInitialState )
    {
      SetActiveState( IntroState.GetInstance() );
      m_hasSetInitialState = true;
    }

    if (m_activeState != null)
    {
      m_activeState.OnUpdateInternal();
    }
  }
  private void FixedUpdate()
  {
    if (m_activeState != null)
    {
      m_activeState.OnFixedUpdateInternal();
    }
  }

  public ISceneState GetCurrentActiveState()
  {
    return m_activeState;
  }

  public override void OnRelease()
  {
    if (m_activeState != null)
    {
      m_activeState.OnInactiveInternal();
      m_activeState = null;
    }
  }
}
