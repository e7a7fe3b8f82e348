/*
 * Shows an open button for the level debug tools only when the scene has a UILevelDebugToolsSystem
 * and debug UI is enabled. It rechecks both whenever DebugUIToggleSystem announces a change.
 */
using UnityEngine;

public class UILevelDebugToolsButtonController : MonoBehaviour
{
	//-----------------------------------------------------
	public void Start()
	{
		gameObject.SetActive(SceneSingleton<UILevelDebugToolsSystem>.GetInstance() != null && AppSingleton<DebugUIToggleSystem>.GetInstance().ShouldShowDebugUI());
		// Subscribing after possibly deactivating still works, because the event is a plain
		// delegate and its handler runs even while this object is inactive.
		AppSingleton<DebugUIToggleSystem>.GetInstance().OnDebugStatusChanged += ToggleButton;
	}

	//-----------------------------------------------------
	public void OnOpenPressed()
	{
		if (SceneSingleton<UILevelDebugToolsSystem>.GetInstance() != null)
		{
			// The menu sound plays only when the tools system exists, just before the tools are
			// shown.
			AppSingleton<AudioSystem>.GetInstance().Play("MenuOn");
			SceneSingleton<UILevelDebugToolsSystem>.GetInstance().Show();
		}
	}

	//----------------------------------------------------
	private void ToggleButton()
	{
        gameObject.SetActive(SceneSingleton<UILevelDebugToolsSystem>.GetInstance() != null && AppSingleton<DebugUIToggleSystem>.GetInstance().ShouldShowDebugUI());
    }

    //-----------------------------------------------------
    private void OnDestroy()
	{
        if (AppSingleton<DebugUIToggleSystem>.GetInstance() != null)
        {
            AppSingleton<DebugUIToggleSystem>.GetInstance().OnDebugStatusChanged -= ToggleButton;
        }
    }
}
