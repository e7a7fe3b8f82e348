/*
 * Sets the badge sprite on the child named MusicStoreButton when the object starts, and opens a
 * fixed store web page through Application.OpenURL when OnOpenStorePressed is invoked.
 */
using UnityEngine;

public class UIDigimarcDeLaSoulController : MonoBehaviour
{
    private const string k_musicButtonName = "MusicStoreButton";

    private const string k_googlePlayButtonSprite = "GooglePlayBadge";
    private const string k_iTunesButtonSprite = "iTunesBadge";

	// Use this for initialization
	void Start ()
    {
        // The button is located by child name, and GetValueOrDefault(null) gives null when that
        // child is absent.
        UISpriteSetter spriteSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_musicButtonName).GetValueOrDefault(null);

        spriteSetter.SetSprite(k_googlePlayButtonSprite);
    }

    public void OnOpenStorePressed()
    {
        Application.OpenURL("https://play.google.com/store/music/album/De_La_Soul_Action?id=Bdyeom6rmzt4v3yawnq6zvwyn2y&hl=en_GB");
    }
}
