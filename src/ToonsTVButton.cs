/*
 * Opens the video popup from a UI button: Start finds the ToonsManager and prepares its loading
 * panel, and each press stuns the HUD buttons and pushes the manager as a high-priority popup.
 */
using UnityEngine;

public class ToonsTVButton : MonoBehaviour
{
    private ToonsManager m_toonsManager = null;

    //---------------------------------------------------------------------------

    private void Start()
    {
        m_toonsManager = FindObjectOfType<ToonsManager>();
        m_toonsManager.FindLoadingPanelRefs();
    }

    //---------------------------------------------------------------------------

    public void OnToonsTVButtonPressed()
    {
        //Disabling buttons in case the player taps multiple times on ToonsTV button
        if (SceneSingleton<UIMapHudController>.GetInstance() != null && !SceneSingleton<UIMapHudController>.GetInstance().TryStunButtons())
        {
            return;
        }

        // The ids are null, so OnShow falls back to the default group.
        SceneSingleton<PopupManager>.GetInstance().Push<string,string,string>(m_toonsManager, PopupManager.Priority.HIGH, null, null, null);
    }

}
