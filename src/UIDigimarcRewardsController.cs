/*
 * Dims or restores three reward groups under a Rewards child, one per reward, according to whether
 * the state-system singleton reports that reward as unlocked. Awake resolves the group transforms
 * by child name, and Start applies the first update. UpdateRewardButtonStatus is public, so other
 * code can reapply it when unlock state changes. Dimming changes the alpha of every Image and text
 * component across a group's whole subtree.
 */
using UnityEngine;

public class UIDigimarcRewardsController : MonoBehaviour
{
    private const string k_rewardsParentName = "Rewards";

    private const string k_hatchlingsRewardParentName = "Hatchlings";
    private const string k_mightyEagleRewardParentName = "MightyEagle";
    private const string k_movieRewardParentName = "ExtraMovieClip";

    private const float k_fullAlpha = 1.0f;
    /// <summary>
    /// Locked groups are drawn at 75% opacity instead of being hidden.
    /// </summary>
    private const float k_hiddenAlpha = 0.75f;

    private RectTransform m_hatchlingsRewardParent;
    private RectTransform m_mightyEagleRewardParent;
    private RectTransform m_movieRewardParent;

    private void Awake()
    {
        // Each group is looked up under the Rewards child, so the three names must be children of
        // that object.
        GameObject rewardsParent = GameObjectUtils.FindChildByName(this.gameObject, k_rewardsParentName).GetValueOrDefault(null);
        m_hatchlingsRewardParent = GameObjectUtils.FindComponentFromChildObject<RectTransform>(rewardsParent, k_hatchlingsRewardParentName).GetValueOrDefault(null);
        m_mightyEagleRewardParent = GameObjectUtils.FindComponentFromChildObject<RectTransform>(rewardsParent, k_mightyEagleRewardParentName).GetValueOrDefault(null);
        m_movieRewardParent = GameObjectUtils.FindComponentFromChildObject<RectTransform>(rewardsParent, k_movieRewardParentName).GetValueOrDefault(null);
    }

    // Use this for initialization
    void Start ()
    {
        UpdateRewardButtonStatus();
    }

    /// <summary>
    /// Depth-first: children are handled before the transform itself, so every descendant gets the
    /// same alpha.
    /// </summary>
    private void SetGroupAlphaRecursive(Transform in_parentTransform, bool in_active)
    {
        for(int i = 0; i < in_parentTransform.childCount; i++)
        {
            SetGroupAlphaRecursive(in_parentTransform.GetChild(i), in_active);
        }

        SetVisualActive(in_parentTransform, in_active);
    }

    /// <summary>
    /// A transform may carry an Image, a TMP text, both or neither; each one present gets the
    /// alpha, and a transform with neither is left as it is.
    /// </summary>
    private void SetVisualActive(Transform in_transform, bool in_active)
    {
        float alpha = in_active ? k_fullAlpha : k_hiddenAlpha;

        UnityEngine.UI.Image image = in_transform.GetComponent<UnityEngine.UI.Image>();
        if (image != null)
        {
            UIUtils.SetAlpha(image, alpha);
        }

        TMPro.TMP_Text text = in_transform.GetComponent<TMPro.TMP_Text>();
        if (text != null)
        {
            text.alpha = alpha;
        }
    }

    /// <summary>
    /// Each group is set from its own unlock query, so one reward's state does not affect the
    /// others.
    /// </summary>
    public void UpdateRewardButtonStatus()
    {
        SetGroupAlphaRecursive(m_hatchlingsRewardParent, AppSingleton<DigimarcStateSystem>.GetInstance().IsDigimarcContentUnlocked(DigimarcStateSystem.DigimarcReward.HATCHLINGS));
        SetGroupAlphaRecursive(m_mightyEagleRewardParent, AppSingleton<DigimarcStateSystem>.GetInstance().IsDigimarcContentUnlocked(DigimarcStateSystem.DigimarcReward.MIGHTY_EAGLE));
        SetGroupAlphaRecursive(m_movieRewardParent, AppSingleton<DigimarcStateSystem>.GetInstance().IsDigimarcContentUnlocked(DigimarcStateSystem.DigimarcReward.MOVIE_CLIP));
    }
}
