using UnityEngine;

/// <summary>
/// Level Pools manager. Provides external cross system access to the Pools System manager
/// </summary>
public class LevelPoolsManager : SceneSingleton<LevelPoolsManager>
{
    /// <summary>
    /// The pools manager component.
    /// </summary>
    [Tooltip("Pools Manager Component")]
    public PoolsManagerComponent m_poolsManagerComponent = new PoolsManagerComponent();

    /// <summary>
    /// Setup the singleton.
    /// </summary>
    public override void OnAwake()
    {
        // Init runs on awake, so pools are available to callers from then on.
        m_poolsManagerComponent.Init(transform);
    }

    /// <summary>
    /// Controlled access to specified pool
    /// </summary>
    /// <param name="in_key">The pool key.</param>
    public Maybe<PoolsManagerPool> TryGetPool(string in_key)
    {
        // The pool lookup is delegated to the component initialised in OnAwake.
        return m_poolsManagerComponent.TryGetPool(in_key);
    }
}
