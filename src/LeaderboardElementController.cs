/*
 * Fills one leaderboard row. Awake caches the name, score, rank and avatar components by child
 * path. SetUI stores the account ID, writes the trimmed name, score and rank, and asks the avatar
 * system for a texture. Subclasses can react to the account ID through OnAccountIDSet, which runs
 * before the labels are filled.
 */
using UnityEngine.UI;
using TMPro;
using UnityEngine;

public class LeaderboardElementController : MonoBehaviour
{
    /// <summary>
    /// Paths are relative to this row's transform and are resolved once in CacheLabels.
    /// </summary>
    private const string k_nameLabel = "NameLabel/NameLabel";
    private const string k_scoreLabel = "NameLabel/ScoreLabel";
    private const string k_rankLabel = "Rank/NumberText";
    private const string k_avatarImage = "ImageContainer/ImageMask/PlayerImage";

    private Text m_nameLabel;
    private TMP_Text m_scoreLabel;
    private TMP_Text m_rankLabel;
    private Image m_avatarImage;
    protected string m_accountID;
    //Character Limits are used to ensure consistent character across for different plugin.
    protected int m_nameCharacterLimit = 18;
    protected int m_scoreCharacterLimit = 11;

    private void Awake()
    {
        CacheLabels();    
    }

    protected void CacheLabels()
    {
        m_nameLabel = transform.FindChild(k_nameLabel).GetComponent<Text>();
        m_scoreLabel = transform.FindChild(k_scoreLabel).GetComponent<TMP_Text>();
        m_rankLabel = transform.FindChild(k_rankLabel).GetComponent<TMP_Text>();
        m_avatarImage = transform.FindChild(k_avatarImage).GetComponent<Image>();
    }

    /// <summary>
    /// Hook with an empty body here; it runs from SetUI with the new ID.
    /// </summary>
    protected virtual void OnAccountIDSet(string in_accountID)
    {

    }

    private void SetAccountID(string in_accountID)
    {
        m_accountID = in_accountID;
        OnAccountIDSet(in_accountID);
    }

    private void SetName(string in_name)
    {
        // A null or empty name is shown as "Unknown" before the limit is applied.
        m_nameLabel.text = StringUtils.EnforceCharacterLimit(string.IsNullOrEmpty(in_name) ? "Unknown" : in_name, m_nameCharacterLimit);
    }

    public void SetTextColour(Color in_colour)
    {
        m_scoreLabel.color = in_colour;
        m_nameLabel.color = in_colour;
    }

    public virtual void SetUI( string in_name, int in_score, int in_rank, string in_accountID)
    {
        SetAccountID(in_accountID);
        SetName(in_name);
        // "{0:n0}" adds group separators of the current culture, for example 1234567 becomes
        // "1,234,567", which is within 11 characters.
        m_scoreLabel.text = StringUtils.EnforceCharacterLimit(string.Format("{0:n0}", in_score), m_scoreCharacterLimit);
        // Example: rank 3 shows "3.".
        m_rankLabel.text = string.Format("{0}.", in_rank);

        // Without an avatar system the image keeps whatever sprite it already had.
        if (AppSingleton<AvatarSystem>.GetInstance() != null)
        {
            AppSingleton<AvatarSystem>.GetInstance().GetAvatar(in_accountID,
                (Texture2D texture) =>
                {
                    m_avatarImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                },
                (string error, Texture2D defaultTex) =>
                {
                    // On failure the default texture is shown and the error is logged; both
                    // sprites use a centred pivot.
                    m_avatarImage.sprite = Sprite.Create(defaultTex, new Rect(0, 0, defaultTex.width, defaultTex.height), new Vector2(0.5f, 0.5f));
                    LogUtils.ErrorLog("AsyncDownloadAvatar Failed: " + error);
                });
        }
    }
}
