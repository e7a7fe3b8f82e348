/*
 * Runs the timed free-chest panel and hands out its reward. UpdateContents and UpdateTimer are
 * given the number of rewards ready, and the chest sprites, the available label and the countdown
 * follow that count. Pressing the panel asks TimedRewardSystem for a reward and, when one exists,
 * pushes this panel with it to PopupManager. OnShow receives a payout, marks it collected and
 * plays the award ceremony, dismissing the popup when the ceremony finishes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class UITimedRewardPanelController : MonoBehaviour, IPopup<Payout>
{
    private const string k_mainChestName = "Chest_Main";
    private const string k_secondaryChestName = "Chest_Secondary";
    private const string k_timerTextName = "TimerText";
    private const string k_availableTextName = "AvailableText";
    private const string k_godRayName = "GodRay";
    private const string k_normalBoxSprite = "BoxGoldenSmall";
    private const string k_darkenedBoxSprite = "BoxGoldenSmallDark";
    private const string k_normalBoxAtlas = "SharedUI/SharedUI";
    private const string k_darkenedBoxAtlas = "MenuUI/MenuUI";

    private UISpriteSetter m_mainChest;
    private UISpriteSetter m_secondaryChest;
    private TMP_Text m_timerText;
    private TMP_Text m_availableText;

    private PunchAnimator m_mainPunchAnimator;
    private PunchAnimator m_godRayPunchAnimator;

    private SystemLanguage m_cachedLanguage;
    private string m_cachedLocalisedTimerText = string.Empty;
    /// <summary>
    /// Starts at int.MinValue, so the first UpdateContents call always applies.
    /// </summary>
    private int m_currentRewardsDisplayed = int.MinValue;

    private void Awake()
    {
        m_mainChest = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_mainChestName).GetValueOrDefault(null);
        m_secondaryChest = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_secondaryChestName).GetValueOrDefault(null);
        m_timerText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_timerTextName).GetValueOrDefault(null);
        m_availableText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_availableTextName).GetValueOrDefault(null);
        m_mainPunchAnimator = GetComponent<PunchAnimator>();
        m_godRayPunchAnimator = GameObjectUtils.FindComponentFromChildObject<PunchAnimator>(gameObject, k_godRayName).GetValueOrDefault(null);
    }

    public void UpdateContents(int in_numRewardsAvailable)
    {
        // Unchanged counts skip the sprite and localisation work.
        if (in_numRewardsAvailable != m_currentRewardsDisplayed)
        {
            // With 1 reward the main chest is golden and the secondary is dark but visible. With 0
            // both are dark and the secondary chest and label are hidden. With 2 or more both are
            // golden.
            string boxSprite = in_numRewardsAvailable > 0 ? k_normalBoxSprite : k_darkenedBoxSprite;
            string boxAtlas = in_numRewardsAvailable > 0 ? k_normalBoxAtlas : k_darkenedBoxAtlas;
            m_mainChest.SetAtlasAndSprite(boxAtlas, boxSprite);
            boxSprite = in_numRewardsAvailable > 1 ? k_normalBoxSprite : k_darkenedBoxSprite;
            boxAtlas = in_numRewardsAvailable > 1 ? k_normalBoxAtlas : k_darkenedBoxAtlas;
            m_secondaryChest.SetAtlasAndSprite(boxAtlas, boxSprite);
            m_secondaryChest.gameObject.SetActive(in_numRewardsAvailable > 0);
            m_availableText.gameObject.SetActive(in_numRewardsAvailable > 0);
            // The key is plural only above one reward. The text is set even when the label is
            // hidden.
            string availableTextKey = in_numRewardsAvailable > 1 ? "FREE_CHESTS" : "FREE_CHEST";
            m_availableText.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText(availableTextKey);
            m_currentRewardsDisplayed = in_numRewardsAvailable;
        }
    }

    public void UpdateTimer(double in_secondsRemaining, int in_numRewardsAvailable)
    {

        // Rounding up means 0.2 s left still shows as 1 s, and the timer hides only at 0 or below.
        int secondsRemainingCeil = Mathf.CeilToInt((float) in_secondsRemaining);
        // The countdown shows only while no reward is ready.
        bool showTimer = secondsRemainingCeil > 0 && in_numRewardsAvailable == 0;
        m_timerText.gameObject.SetActive(showTimer);
        if (showTimer)
        {
            // The localised template is fetched again only when it is empty or the language has
            // changed since it was cached.
            if (string.IsNullOrEmpty(m_cachedLocalisedTimerText) || AppSingleton<LocalisationSystem>.GetInstance().GetLanguage() != m_cachedLanguage)
            {
                m_cachedLanguage = AppSingleton<LocalisationSystem>.GetInstance().GetLanguage();
                m_cachedLocalisedTimerText = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("FREE_CHEST_IN");
            }
            string timerText = m_cachedLocalisedTimerText;
            string formattedTimeString = StringUtils.GetShortFormattedTimeStringWithFidelity(secondsRemainingCeil);
            // The formatted time fills the "time" placeholder in the template.
            timerText = NamedFormatter.Inject(timerText, "time", formattedTimeString);
            m_timerText.text = timerText;
        }
    }

    public void PlayReadyAnimation()
    {
        m_godRayPunchAnimator.Punch();
    }

    public void OnPress()
    {
        // When a map HUD exists and refuses the button stun, the press is ignored. Otherwise the
        // stun is reset.
        if (SceneSingleton<UIMapHudController>.GetInstance() != null && !SceneSingleton<UIMapHudController>.GetInstance().TryStunButtons())
        {
            return;
        }
        if (SceneSingleton<UIMapHudController>.GetInstance() != null)
        {
            SceneSingleton<UIMapHudController>.GetInstance().ResetButtonStun();
        }
        Maybe<Payout> maybePayout = SceneSingleton<TimedRewardSystem>.GetInstance().TryGetReward();
        // With no reward ready, the panel just plays its punch animation.
        if (!maybePayout.HasValue())
        {
            m_mainPunchAnimator.Punch();
            return;
        }
        // This panel becomes the popup and carries the payout.
        SceneSingleton<PopupManager>.GetInstance().PushImmediate(this, maybePayout.GetValue());
    }

    public void OnShow(Payout in_payout)
    {
        // The reward is marked collected before the ceremony starts.
        SceneSingleton<TimedRewardSystem>.GetInstance().OnCollect();
        List<InventoryEconomyMetadata.Resource> collectedPayout = new List<InventoryEconomyMetadata.Resource>(1);
        collectedPayout.Add(new InventoryEconomyMetadata.Resource(in_payout.Type, in_payout.Quantity));
        // The ceremony animates from this panel's RectTransform. Its callback dismisses the popup
        // only if a PopupManager still exists.
        SceneSingleton<MapCeremonyController>.GetInstance().ShowAwardItemsFromUIElement(collectedPayout, (RectTransform) transform, () =>
        {
            if (SceneSingleton<PopupManager>.GetInstance() != null)
            {
                SceneSingleton<PopupManager>.GetInstance().DismissPopup(this);
            }
        });
    }

    /// <summary>
    /// These focus and dismiss hooks have no work to do here.
    /// </summary>
    public void OnGainFocus(){}
    public void OnLoseFocus() {}
    public void OnDismiss() {}
    /// <summary>
    /// Dismissal and showing are always allowed.
    /// </summary>
    public bool AllowDismissal()
    {
        return true;
    }
    public bool AllowShow()
    {
        return true;
    }
    public bool HandleBackButtonPress()
    {
        // Returns false for every back-button press.
        return false;
    }
}
