/*
 * Shows or hides this object by toggling its active state and raises a matching event, so
 * listeners can react when visibility changes.
 */
using UnityEngine;

public class HideableObject : MonoBehaviour
{
    public event Shown OnShown = () => { };
    public event Shown OnHidden = () => { };

    public delegate void Shown();

    public delegate void Hidden();

    public void Show()
    {
        gameObject.SetActive( true );
        OnShown();
    }

    public void Hide()
    {
        // OnHidden fires before deactivation and OnShown after activation, so handlers always run
        // while the object is active.
        OnHidden();
        gameObject.SetActive( false );
    }

    public void ToggleHidden()
    {
        if( gameObject.activeSelf )
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    public bool IsObjectVisible()
    {
        return gameObject.activeSelf;
    }
}
