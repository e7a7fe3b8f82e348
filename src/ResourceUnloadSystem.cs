using UnityEngine;

/// <summary>
/// System responsible for managing in memory assets, and ensuring they
/// are removed correctly on a scene by scene basis.
/// </summary>
public class ResourceUnloadSystem : SceneSingleton<ResourceUnloadSystem>
{
    /// <summary>
    /// The scene name is captured on awake so the same name is used on release, even if the current
    /// scene has changed by then.
    /// </summary>
    private string m_sceneName = string.Empty;

    public override void OnAwake()
    {
        m_sceneName = SceneLoadSystem.GetCurrentSceneName();
    }

    public override void OnRelease()
    {
        TaggedResourceLoadSystem taggedResourceLoadSystem = TaggedResourceLoadSystem.GetInstance();
        // The app-level loader may already be gone at shutdown, so the unload is skipped rather
        // than failing.
        if (taggedResourceLoadSystem != null)
        {
            taggedResourceLoadSystem.UnloadSceneAssets(m_sceneName);
        }
    }
}
