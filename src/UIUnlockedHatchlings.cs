/*
 * Runs a popup that behaves like UIUnlockedEagle step for step, except that Start registers it
 * through OnHatchlingsUnlockedPanelAvailable and its pulse table stores
 * UIUnlockedEagle.ElementPulseData values. Start resolves the named children, fills the
 * transform-to-pulse table, hides the panel via OnDismiss and registers it. OnShow runs ShowPanel,
 * which grows each element in with a staggered heartbeat, marks the reward viewed in storage and
 * pauses. Update beats the icon every second while showing, and OnDismiss shrinks the panel,
 * deactivates it and unpauses.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class UIUnlockedHatchlings : MonoBehaviour, IPopup
{
    private const float k_rootScaleDownTime = 0.1f;
    private const float k_itemTextDelay = 0.733f;
    private const float k_unlockedTextDelay = 0.8f;
    private const float k_unlockedItemDelay = 0.266f;
    private const float k_godRayDelay = 0.133f;
    /// <summary>
    /// The panel and icon share this 0.166 s delay; god rays start earlier at 0.133 s, and the
    /// texts and button later.
    /// </summary>
    private const float k_panelDelay = 0.166f;
    /// <summary>
    /// One icon beat takes 0.166 s of delay plus 0.332 s of tweening, well inside this one-second
    /// gap.
    /// </summary>
    private const float k_itemPulseGap = 1f;
    /// <summary>
    /// Leg durations in seconds: 0.2 up, 0.066 down, 0.033 up, 0.033 down.
    /// </summary>
    private const float k_firstPeakTime = 200f / 1000f;
    private const float k_firstTroughTime = 66f / 1000f;
    private const float k_secondPeakTime = 33f / 1000f;
    private const float k_secondTroughTime = 33f / 1000f;

    private const string k_pigTextName = "PigsText";
    private const string k_unlockedTextName = "UnlockedText";
    private const string k_godRayObjName = "GodRay";
    private const string k_okButtonName = "OkayButton";
    private const string k_panelRootObjName = "Panel";
    private const string k_pigIconObjName = "PigIcon";
    private const string k_pigsUnlockedPopupID = "UIPigsUnlocked";

    public delegate void DismissCompleteDelegate();

    public delegate void PanelDismissed();

    /// <summary>
    /// Must start true: the OnDismiss call in Start only hides the panel when this is true.
    /// </summary>
    private bool m_isShowing = true;

    /// <summary>
    /// No-op default so the OK button's call never needs a null check.
    /// </summary>
    private DismissCompleteDelegate m_onDismiss = () => { };

    /// <summary>
    /// Refreshed only by ShowPanel; AllowShow rejects the popup while it is true.
    /// </summary>
    private bool m_panelShown;

    /// <summary>
    /// Grows only while m_isShowing is true and is zeroed on each icon beat and at the end of the
    /// hide tween.
    /// </summary>
    private float m_timeSinceLastItemPulse;
    private GameObject m_rootObj;
    private GameObject m_itemTextObj;
    private GameObject m_unlockedTextObj;
    private GameObject m_godRays;
    private GameObject m_okButton;

    private UISpriteSetter m_unlockedIconSpriteSetter;
    public PanelDismissed OnPanelDismissed;

    /// <summary>
    /// Read by ShowPanel to pick the storage flag; defaults to HATCHLINGS.
    /// </summary>
    private DigimarcStateSystem.DigimarcReward m_unlockType =
        DigimarcStateSystem.DigimarcReward.HATCHLINGS;

    /// <summary>
    /// Any transform handed to HeartbeatPulse must be a key here, or the indexer throws
    /// KeyNotFoundException.
    /// </summary>
    private Dictionary<Transform, UIUnlockedEagle.ElementPulseData> m_uiElementPulseData =
        new Dictionary<Transform, UIUnlockedEagle.ElementPulseData>();

    /// <summary>
    /// Every later method dereferences the children found here, so each named child must exist and
    /// Start must run before OnShow.
    /// </summary>
    private void Start()
    {
        m_rootObj = gameObject;

        // Set up the sprite for the unlocked icon.
        m_unlockedIconSpriteSetter = gameObject
            .FindChildByName(k_pigIconObjName)
            .GetValue()
            .GetComponent<UISpriteSetter>();

        // Set up the text fields.
        m_itemTextObj = gameObject.FindChildByName(k_pigTextName).GetValueOrDefault(null);
        m_unlockedTextObj = gameObject.FindChildByName(k_unlockedTextName).GetValueOrDefault(null);

        // Set up the assets that need to bounce.
        m_godRays = gameObject.FindChildByName(k_godRayObjName).GetValueOrDefault(null);

        m_okButton = gameObject.FindChildByName(k_okButtonName).GetValueOrDefault(null);

        // Dismissal through the popup manager comes first, then the delegate from
        // SetDismissDelegate.
        m_okButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            SceneSingleton<PopupManager>.GetInstance().DismissPopup(this);
            m_onDismiss();
        });

        // Fill out the gameobject -> ElementPulseData map.
        PopulateElementPulseDataContainer();

        // Runs the full hide path at load: the shrink to zero, the zeroing of the elements,
        // OnPanelDismissed and deactivation.
        OnDismiss();

        // m_isShowing is already false here, though the shrink tween may not have finished.
        AppSingleton<PluginHandler>.GetInstance().OnHatchlingsUnlockedPanelAvailable(this);
    }

    /// <summary>
    /// ShowPanel reads this only when it runs, so call it before the popup is shown.
    /// </summary>
    public void SetUnlockType(DigimarcStateSystem.DigimarcReward in_unlockType)
    {
        m_unlockType = in_unlockType;
    }

    /// <summary>
    /// Clearing first keeps Add from throwing on keys from an earlier call. Texts peak at 1.848 and
    /// 1.336, the icon, rays and button at 1.35 and 1.12, and the panel at 1.02 and 1.01, all
    /// settling back to one.
    /// </summary>
    private void PopulateElementPulseDataContainer()
    {
        m_uiElementPulseData.Clear();

        m_uiElementPulseData.Add(
            m_rootObj.transform,
            new UIUnlockedEagle.ElementPulseData(
                Vector3.one,
                Vector3.one * 1.02f,
                Vector3.one * 1.01f,
                k_panelDelay,
                k_firstPeakTime,
                k_firstTroughTime,
                k_secondPeakTime,
                k_secondTroughTime
            )
        );

        m_uiElementPulseData.Add(
            m_unlockedIconSpriteSetter.transform,
            new UIUnlockedEagle.ElementPulseData(
                Vector3.one,
                Vector3.one * 1.35f,
                Vector3.one * 1.12f,
                k_panelDelay,
                k_firstPeakTime,
                k_firstTroughTime,
                k_secondPeakTime,
                k_secondTroughTime
            )
        );

        m_uiElementPulseData.Add(
            m_itemTextObj.transform,
            new UIUnlockedEagle.ElementPulseData(
                Vector3.one,
                Vector3.one * 1.848f,
                Vector3.one * 1.336f,
                k_itemTextDelay,
                k_firstPeakTime,
                k_firstTroughTime,
                k_secondPeakTime,
                k_secondTroughTime
            )
        );
        m_uiElementPulseData.Add(
            m_unlockedTextObj.transform,
            new UIUnlockedEagle.ElementPulseData(
                Vector3.one,
                Vector3.one * 1.848f,
                Vector3.one * 1.336f,
                k_unlockedTextDelay,
                k_firstPeakTime,
                k_firstTroughTime,
                k_secondPeakTime,
                k_secondTroughTime
            )
        );

        m_uiElementPulseData.Add(
            m_godRays.transform,
            new UIUnlockedEagle.ElementPulseData(
                Vector3.one,
                Vector3.one * 1.35f,
                Vector3.one * 1.12f,
                k_godRayDelay,
                k_firstPeakTime,
                k_firstTroughTime,
                k_secondPeakTime,
                k_secondTroughTime
            )
        );

        // Same 0.8 s delay as the unlocked text, so the button and text appear together.
        m_uiElementPulseData.Add(
            m_okButton.transform,
            new UIUnlockedEagle.ElementPulseData(
                Vector3.one,
                Vector3.one * 1.35f,
                Vector3.one * 1.12f,
                k_unlockedTextDelay,
                k_firstPeakTime,
                k_firstTroughTime,
                k_secondPeakTime,
                k_secondTroughTime
            )
        );
    }

    /// <summary>
    /// Stops beating the icon as soon as OnDismiss clears m_isShowing.
    /// </summary>
    private void Update()
    {
        if (m_isShowing)
        {
            // Tick the timer up for the pulse values.
            m_timeSinceLastItemPulse += Time.getDeltaTime(Time.Channel.APP);

            // Check if we need to pulse the items now.
            if (m_timeSinceLastItemPulse >= k_itemPulseGap)
            {
                // Zeroing instead of subtracting means a long frame postpones the next beat rather
                // than doubling it up.
                m_timeSinceLastItemPulse = 0.0f;

                HeartbeatPulse(m_unlockedIconSpriteSetter.transform);
            }
        }
    }

    /// <summary>
    /// Four DOScale legs, each started from the previous leg's OnComplete. The icon, for example,
    /// waits 0.166 s, grows to 1.35 over 0.2 s, returns to 1 over 0.066 s, grows to 1.12 over 0.033
    /// s and returns to 1 over 0.033 s.
    /// </summary>
    private void HeartbeatPulse(Transform in_objTransform)
    {
        UIUnlockedEagle.ElementPulseData elementPulseData = m_uiElementPulseData[in_objTransform];

        in_objTransform
            .DOScale(
                elementPulseData.GetFirstPeakScale(),
                elementPulseData.GetFirstPeakTime()
            )
            .SetDelay(elementPulseData.GetStartDelay())
            .SetEase(Ease.InQuad)
            .SetUpdate(true)
            .OnComplete(() =>
            {
                // SetUpdate(true) on each leg makes it ignore Time.timeScale, so the beat
                // completes even while the game is paused.
                in_objTransform
                    .DOScale(
                        elementPulseData.GetBaseScale(),
                        elementPulseData.GetFirstTroughTime()
                    )
                    .SetEase(Ease.OutQuad)
                    .SetUpdate(true)
                    .OnComplete(() =>
                    {
                        in_objTransform
                            .DOScale(
                                elementPulseData.GetSecondPeakScale(),
                                elementPulseData.GetSecondPeakTime()
                            )
                            .SetEase(Ease.InQuad)
                            .SetUpdate(true)
                            .OnComplete(() =>
                            {
                                in_objTransform
                                    .DOScale(
                                        elementPulseData.GetBaseScale(),
                                        elementPulseData.GetSecondTroughTime()
                                    )
                                    .SetEase(Ease.OutQuad)
                                    .SetUpdate(true);
                            });
                    });
            });
    }

    /// <summary>
    /// Zeroed elements reappear only through these heartbeats, whose final leg ends at scale one.
    /// The icon waits for Update's first beat one second later.
    /// </summary>
    private void ShowPanel()
    {
        m_isShowing = true;

        // Turn on the root object.
        m_rootObj.SetActive(true);

        // Start the pulsating for the root object.
        HeartbeatPulse(m_rootObj.transform);

        // Start the pulsating for the god rays.
        HeartbeatPulse(m_godRays.transform);

        // Start the pulsating for the item text.
        HeartbeatPulse(m_itemTextObj.transform);

        // Start the pulsating for the unlocked text.
        HeartbeatPulse(m_unlockedTextObj.transform);

        // Start the pulsating for the ok button.
        HeartbeatPulse(m_okButton.transform);

        // Storage is read before it is written, so m_panelShown reflects the state before this
        // show. MOVIE_CLIP is never written here, and unknown values give false.
        switch (m_unlockType)
        {
            case DigimarcStateSystem.DigimarcReward.MOVIE_CLIP:
                m_panelShown =
                    AppSingleton<MiscellaneousStorage>
                        .GetInstance()
                        .GetDigimarcPayloadSuccessfullyViewed(
                            DigimarcStateSystem.DigimarcReward.MOVIE_CLIP
                        );

                break;
            case DigimarcStateSystem.DigimarcReward.HATCHLINGS:
                m_panelShown =
                    AppSingleton<MiscellaneousStorage>
                        .GetInstance()
                        .GetDigimarcPayloadSuccessfullyViewed(
                            DigimarcStateSystem.DigimarcReward.HATCHLINGS
                        );

                // The storage flag is written only when it was unset; m_panelShown is not updated
                // after the write.
                if (!m_panelShown)
                    AppSingleton<MiscellaneousStorage>
                        .GetInstance()
                        .SetDigimarcPayloadSuccessfullyViewed(
                            DigimarcStateSystem.DigimarcReward.HATCHLINGS,
                            true
                        );

                break;
            case DigimarcStateSystem.DigimarcReward.MIGHTY_EAGLE:
                m_panelShown =
                    AppSingleton<MiscellaneousStorage>
                        .GetInstance()
                        .GetDigimarcPayloadSuccessfullyViewed(
                            DigimarcStateSystem.DigimarcReward.MIGHTY_EAGLE
                        );

                if (!m_panelShown)
                    AppSingleton<MiscellaneousStorage>
                        .GetInstance()
                        .SetDigimarcPayloadSuccessfullyViewed(
                            DigimarcStateSystem.DigimarcReward.MIGHTY_EAGLE,
                            true
                        );

                break;
            default:
                m_panelShown = false;
                break;
        }

        // Pauses only if a PauseSystem exists and is not already paused; OnDismiss unpauses on the
        // same condition reversed.
        if (SceneSingleton<PauseSystem>.GetInstance() != null &&
            !SceneSingleton<PauseSystem>.GetInstance().IsPaused())
            SceneSingleton<PauseSystem>.GetInstance().Pause();
    }

    public bool AllowDismissal()
    {
        return true;
    }

    /// <summary>
    /// Blocked while showing or once the last show saw the reward already viewed. Outside LEVEL
    /// scenes it is otherwise allowed.
    /// </summary>
    public bool AllowShow()
    {
        if (m_isShowing || m_panelShown)
            return false;

        if (AppSingleton<SceneLoadSystem>
            .GetInstance()
            .GetCurrentSceneType() == SceneLoadSystem.Scenes.LEVEL)
        {
            // Inside a level, all four checks must pass: both managers exist,
            // ShouldPauseForApplicationBackgrounding is true, and the pause button is visible.
            if (SceneSingleton<CutsceneManager>.GetInstance() != null &&
                SceneSingleton<PauseUIController>.GetInstance() != null &&
                SceneSingleton<CutsceneManager>
                .GetInstance()
                .ShouldPauseForApplicationBackgrounding() &&
                SceneSingleton<PauseUIController>.GetInstance().IsButtonVisible())
                return true;
        }
        else
        {
            return true;
        }

        return false;
    }

    public void OnShow()
    {
        ShowPanel();
    }

    /// <summary>
    /// Only the OK button's interactable flag changes with focus.
    /// </summary>
    public void OnGainFocus()
    {
        m_okButton.GetComponent<Button>().interactable = true;
    }

    public void OnLoseFocus()
    {
        m_okButton.GetComponent<Button>().interactable = false;
    }

    /// <summary>
    /// The guard makes repeat calls no-ops.
    /// </summary>
    public void OnDismiss()
    {
        if (!m_isShowing)
            return;

        m_rootObj.transform.DOScale(Vector3.zero, k_rootScaleDownTime)
            .SetUpdate(true)
            .OnComplete(() =>
            {
                // Zeroing these makes their next entry heartbeat grow from nothing; the icon keeps
                // its scale.
                m_itemTextObj.transform.localScale = Vector3.zero;
                m_unlockedTextObj.transform.localScale = Vector3.zero;
                m_godRays.transform.localScale = Vector3.zero;
                m_okButton.transform.localScale = Vector3.zero;

                OnPanelDismissed?.Invoke();
                m_timeSinceLastItemPulse = 0.0f;
                m_rootObj.SetActive(false);

                if (SceneSingleton<PauseSystem>.GetInstance() != null &&
                    SceneSingleton<PauseSystem>.GetInstance().IsPaused())
                    SceneSingleton<PauseSystem>.GetInstance().Unpause();
            });

        // Cleared before the shrink finishes, so Update and this guard react immediately.
        m_isShowing = false;
    }

    /// <summary>
    /// Overwrites any earlier delegate rather than combining with it.
    /// </summary>
    public void SetDismissDelegate(DismissCompleteDelegate in_del)
    {
        m_onDismiss = in_del;
    }

    public bool HandleBackButtonPress()
    {
        return false;
    }
}
