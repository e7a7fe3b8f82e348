/*
 * Fills one friend entry with a display name and an avatar fetched through AvatarSystem, falling
 * back to a default texture when the fetch fails.
 */
using UnityEngine;
using TMPro;

public class SendGiftElementController : MonoBehaviour
{
    private const string k_nameLabel = "NameLabel";
    private const string k_avatarImage = "PlayerImage";

    private TMP_Text m_nameLabel;
    private UnityEngine.UI.Image m_avatarImage;

    private void Awake()
    {
        m_nameLabel = transform.FindChild(k_nameLabel).GetComponent<TMP_Text>();
        m_avatarImage = transform.FindChild(k_avatarImage).GetComponent<UnityEngine.UI.Image>();
    }

    public void SetUI(string in_name, int in_score, int in_rank, string in_accountID)
    {
        // A null or empty name is shown as Unknown.
        m_nameLabel.text = string.IsNullOrEmpty(in_name) ? "Unknown" : in_name;

        AppSingleton<AvatarSystem>.GetInstance().GetAvatar(in_accountID,
            SetAvatarImage,
            (error, defaultTex) =>
        {
            // On failure the default texture from the callback is shown and the account ID and
            // error are logged.
            SetAvatarImage(defaultTex);
            LogUtils.WarningLog(string.Format("{0}::AsyncDownloadAvatar - failed to pull avatar for ID:{1} Error: {2}", this.GetType(), in_accountID, error));
        });
    }

    public void SetAvatarImage(Texture2D in_texture)
    {
        // The sprite covers the whole texture with its pivot at the centre.
        m_avatarImage.sprite = Sprite.Create(in_texture, new Rect(0, 0, in_texture.width, in_texture.height), Vector2.one * 0.5f);
    }
}
