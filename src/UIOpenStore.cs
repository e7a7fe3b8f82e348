/*
 * Opens the storefront through its scene singleton and plays the menu sound.
 */
using UnityEngine;

public class UIOpenStore : MonoBehaviour
{
    public void ShowStore()
    {
        SceneSingleton<StorefrontUISystem>.GetInstance().ShowStore();
        AppSingleton<AudioSystem>.GetInstance().Play("MenuOn", 0f, 0);
    }
}
