/*
 * Provides MonoBehaviours limited to one instance per type, plus a base class for nestable scene
 * states. Each generic class keeps a static instance per T. The first Awake claims it and calls
 * OnAwake, later components of the same type are destroyed, and OnDestroy calls OnRelease only for
 * the claimed one. AppSingleton also keeps its object alive across scene loads. SceneSingleton
 * does not, so its instance is cleared when its scene unloads. SceneState builds a tree in which
 * each state may hold an active sub-state that receives the same callbacks.
 */
using UnityEngine;

public class AppSingleton<T> : MonoBehaviour, ISingleton where T : Component
{
  private static T m_instance = null;

  public static T GetInstance()
  {
    return m_instance;
  }

  public void Awake()
  {
    // If the object has no T component, the instance stays null, but OnAwake still runs.
    T thisComponent = GetComponent<T>();

    if(m_instance == null)
    {
      m_instance = thisComponent;

      if (m_instance != null)
      {
        DontDestroyOnLoad(m_instance);
      }

      OnAwake();
    }
    else if(m_instance != thisComponent)
    {
      // Only the duplicate component is destroyed, not its GameObject.
      Destroy(thisComponent);
    }
  }

  public void OnDestroy()
  {
    if (m_instance == GetComponent<T>()) {
      OnRelease();
      m_instance = null;
    }
  }

  public virtual void OnAwake() {}
  public virtual void OnRelease() {}
};

public class SceneSingleton<T> : MonoBehaviour, ISingleton where T : Component
{
  private static T m_instance = null;
  
  public static T GetInstance()
  {
    return m_instance;
  }
  
  public void Awake()
  {
    T thisComponent = GetComponent<T>();
    
    if(m_instance == null)
    {
      m_instance = thisComponent;      
      OnAwake();
    }
    else if(m_instance != thisComponent)
    {
      Destroy(thisComponent);
    }
  }
  
  public virtual void OnAwake() {}
  
  public void OnDestroy()
  {
    if(m_instance == GetComponent<T>())
    {
      OnRelease();
      m_instance = null;
    }
  }
  public virtual void OnRelease() {}
};

public abstract class SceneState<T> : SceneSingleton<T>, ISceneState where T : Component
{
  public delegate void ActivationDelegate();
  public event ActivationDelegate OnActivated;
  public event ActivationDelegate OnDeactivated;
  
  private ISceneState m_activeState;
  private ISceneState m_previousState;

  /// <summary>
  /// Unlike SceneStateSystem, setting the same state again reruns its deactivation and activation.
  /// </summary>
  public void SetActiveState(ISceneState in_state)
  {
    if(m_activeState != null)
    {
      m_activeState.OnInactiveInternal();
    }

    m_previousState = m_activeState;
    m_activeState = in_state;

    if(m_activeState != null)
    {
      m_activeState.OnActiveInternal();
    }
  }

  public  void RestorePreviousState()
  {
    SetActiveState(m_previousState);
  }
  
  protected virtual void OnActive() { }
  protected virtual void OnUpdate() { }
  protected virtual void OnFixedUpdate() { }
  protected virtual void OnInactive() { }

  /// <summary>
  /// Activation runs this state first, then its sub-state, then OnActivated. Deactivation runs the
  /// sub-state first, then this state, then OnDeactivated.
  /// </summary>
  public void OnActiveInternal()
  {
    OnActive();
    if (m_activeState != null)
    {
      m_activeState.OnActiveInternal();
    }

    if (OnActivated != null)
    {
      OnActivated();
    }
  }
  public void OnUpdateInternal()
  {
    OnUpdate();
    if (m_activeState != null)
    {
      m_activeState.OnUpdateInternal();
    }
  }

  public void OnFixedUpdateInternal()
  {
    OnFixedUpdate();
    if (m_activeState != null)
    {
      m_activeState.OnFixedUpdateInternal();
    }
  }

  public void OnInactiveInternal()
  {
    if (m_activeState != null)
    {
      m_activeState.OnInactiveInternal();
    }
    OnInactive();

    if (OnDeactivated != null)
    {
      OnDeactivated();
    }
  }

  /// <summary>
  /// Unity calls these methods, but they do nothing. Per-frame work arrives instead through
  /// OnUpdateInternal and OnFixedUpdateInternal.
  /// </summary>
  public void Update() { }
  public void FixedUpdate() { }
}
