using UnityEngine;

// disable/enable a button based on the current state of Lock Out
public class UIButtonInteractionController : MonoBehaviour {
    bool m_disabled = false; // used to test whether we need to just reenable on UI becoming available
    bool m_lockedOut = false;

	void Start () {
        UIMapHudController ui = SceneSingleton<UIMapHudController>.GetInstance();
        if (ui != null)
        {
            ui.UIInteractibilityChanged += OnInteractabilityChanged;
        }

    }

    public void Enable()
    {
        // During a lockout the button is only marked, and shown when the lockout ends.
        if (m_lockedOut)
            m_disabled = true;
        else
            gameObject.SetActive(true);
    }

    public void Disable()
    {
        // An explicit Disable clears the flag, so a later interactivity change will not re-show
        // the button.
        m_disabled = false;
        gameObject.SetActive(false);
    }

    void ReEnableInternal()
    {
        m_disabled = false;
        gameObject.SetActive(true);
    }

    void DisableInternal()
    {
        m_disabled = true;
        gameObject.SetActive(false);
    }

    public void OnInteractabilityChanged(bool in_interactive)
    {
        m_lockedOut = !in_interactive;
        if(in_interactive && m_disabled)
        {
            ReEnableInternal();
        }
        else if (!in_interactive && !m_disabled && gameObject.activeSelf)
        {
            DisableInternal();
        }
    }
}
