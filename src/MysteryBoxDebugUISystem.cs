/*
 * Drives a debug overlay made of two child objects, a menu and a button, and hides both in Start.
 * The button's visibility flips each time the app-wide debug toggle raises its status event.
 * Pressing the button flips the menu and pauses or unpauses the scene's pause system to match. The
 * skip action closes the menu, stops every running tween and loads the map scene, and OnRelease
 * unhooks the event handler.
 */
using UnityEngine;

public class MysteryBoxDebugUISystem : SceneSingleton<MysteryBoxDebugUISystem>
{
    private const string k_debugMenu = "Menu";
    private const string k_debugButton = "DebugButton";

    private GameObject m_menu       = null;
    private GameObject m_button     = null;

    private void Start()
    {
        m_menu      = transform.FindChild(k_debugMenu).gameObject;
        m_button    = transform.FindChild(k_debugButton).gameObject;

        m_button.SetActive(false);
        m_menu.SetActive(false);

        // Subscribed here and removed in OnRelease, so the app-wide singleton holds no handler
        // into this object after it is released.
        AppSingleton<DebugUIToggleSystem>.GetInstance().OnDebugStatusChanged += ToggleDebugButton;
    }

    public void ToggleDebugButton()
    {
        // This flips the button rather than setting it, so its visibility alternates on each
        // event, starting from the hidden state set in Start.
        m_button.SetActive(!m_button.activeSelf);
    }

    public void OnDebugPressed()
    {
        m_menu.SetActive(!m_menu.activeSelf);
        // Reads the state just flipped: opening pauses and closing unpauses, and a missing pause
        // system is skipped.
        if(m_menu.activeSelf)
        {
            PauseSystem pauseSys = SceneSingleton<PauseSystem>.GetInstance();
            if(pauseSys != null)
            {
                pauseSys.Pause();
            }
        }
        else 
        {
            PauseSystem pauseSys = SceneSingleton<PauseSystem>.GetInstance();
            if(pauseSys != null)
            {
                pauseSys.Unpause();
            }
        }
    }
    
    public void OnShowMenu()
    {
        m_menu.SetActive(true);
    }

    public void OnSkipButtonPressed()
    {
        AppSingleton<AudioSystem>.GetInstance().Play("MenuOn");
        ResetDebugUI();
        DG.Tweening.DOTween.KillAll();
        AppSingleton<SceneLoadSystem>.GetInstance().LoadScene(SceneLoadSystem.Scenes.MAP);
    }

    public void ResetDebugUI()
    {
        m_menu.SetActive(false);
        m_button.SetActive(true);
        AppSingleton<AudioSystem>.GetInstance().Play("CloseUI");
    }
    
    public override void OnRelease()
    {
        if(AppSingleton<DebugUIToggleSystem>.GetInstance() != null)
        {
            AppSingleton<DebugUIToggleSystem>.GetInstance().OnDebugStatusChanged -= ToggleDebugButton;
        }
    }
}
