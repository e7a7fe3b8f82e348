using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Debug list button that loads the level it names.
/// </summary>
[RequireComponent(typeof(Button))]
public class UIDebugStartLevelButton : MonoBehaviour
{
    private string m_sceneName = string.Empty;

    public string SceneName
    {
        get { return m_sceneName; }
        set { m_sceneName = value; }
    }

    /// <summary>
    /// Call once SceneName is set; each call adds another listener.
    /// </summary>
    public void SetupButtonClickListener()
    {
        GetComponent<Button>().onClick.AddListener(OnButtonClicked);
    }

    private void OnButtonClicked()
    {
        AppSingleton<SceneLoadSystem>.GetInstance().LoadLevel(m_sceneName);
    }
}
