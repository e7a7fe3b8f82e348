/*
 * Runs an unlock popup that stays hidden until OnShow is called, then brings in its panel, god
 * rays, texts and OK button with staggered two-bounce scale tweens and makes the icon throb once a
 * second. Start looks up the children by name, builds the per-transform pulse table that
 * HeartbeatPulse reads, hides the panel through OnDismiss and hands the popup to the plugin
 * handler. ShowPanel also records in persistent storage that the reward was viewed and pauses the
 * game. OnDismiss shrinks the panel away, deactivates it and unpauses. m_isShowing gates Update,
 * AllowShow and OnDismiss.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Implements the popup interface: AllowShow and AllowDismissal decide whether the popup may appear
/// or close, OnShow and OnDismiss drive visibility, and OnGainFocus and OnLoseFocus toggle the OK
/// button.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class UIUnlockedEagle : MonoBehaviour, IPopup
{
    private const float k_rootScaleDownTime = 0.1f;
    /// <summary>
    /// Start delays stagger the entrance: god rays at 0.133 s, panel and icon at 0.166 s, item text
    /// at 0.733 s, and unlocked text and OK button at 0.8 s.
    /// </summary>
    private const float k_itemTextDelay = 0.733f;
    private const float k_unlockedTextDelay = 0.8f;
    private const float k_unlockedItemDelay = 0.266f;
    private const float k_godRayDelay = 0.133f;
    private const float k_panelDelay = 0.166f;
    /// <summary>
    /// Seconds between icon beats in Update. One icon beat lasts 0.166 + 0.332 = 0.498 s, so a new
    /// beat never starts while the previous one is still tweening the same transform.
    /// </summary>
    private const float k_itemPulseGap = 1f;
    /// <summary>
    /// These four values set the length of each heartbeat leg in seconds: 0.2 + 0.066 + 0.033 +
    /// 0.033 = 0.332 s after the element's start delay.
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
    /// Holds the scale and timing settings for one element's heartbeat and cannot be changed after
    /// construction. HeartbeatPulse copies it into a local, so its chained lambdas capture that
    /// copy.
    /// </summary>
    public struct ElementPulseData
    {
        private Vector3 m_baseScale;
        private Vector3 m_firstPeakScale;
        private Vector3 m_secondPeakScale;
        private float m_startDelay;
        private float m_firstPeakTime;
        private float m_firstTroughTime;
        private float m_secondPeakTime;
        private float m_secondTroughTime;

        public ElementPulseData(
            Vector3 in_baseScale,
            Vector3 in_firstPeakScale,
            Vector3 in_secondPeakScale,
            float in_startDelay,
            float in_firstPeakTime,
            float in_firstTroughTime,
            float in_secondPeakTime,
            float in_secondTroughTime
        )
        {
            m_baseScale = in_baseScale;
            m_firstPeakScale = in_firstPeakScale;
            m_secondPeakScale = in_secondPeakScale;
            m_startDelay = in_startDelay;
            m_firstPeakTime = in_firstPeakTime;
            m_firstTroughTime = in_firstTroughTime;
            m_secondPeakTime = in_secondPeakTime;
            m_secondTroughTime = in_secondTroughTime;
        }

        public Vector3 GetBaseScale()
        {
            return m_baseScale;
        }

        public Vector3 GetFirstPeakScale()
        {
            return m_firstPeakScale;
        }

        public Vector3 GetSecondPeakScale()
        {
            return m_secondPeakScale;
        }

        public float GetStartDelay()
        {
            return m_startDelay;
        }

        public float GetFirstPeakTime()
        {
            return m_firstPeakTime;
        }

        public float GetFirstTroughTime()
        {
            return m_firstTroughTime;
        }

        public float GetSecondPeakTime()
        {
            return m_secondPeakTime;
        }

        public float GetSecondTroughTime()
        {
            return m_secondTroughTime;
        }
    }

    /// <summary>
    /// Starts true so that the OnDismiss call at the end of Start passes its guard and actually
    /// hides the panel. After that it is true only between ShowPanel and OnDismiss.
    /// </summary>
    private bool m_isShowing = true;

    /// <summary>
    /// Defaults to a no-op so the OK button handler can call it without a null check;
    /// SetDismissDelegate replaces it.
    /// </summary>
    private DismissCompleteDelegate m_onDismiss = () => { };

    /// <summary>
    /// Written only in ShowPanel, from storage. It is true when the reward had already been marked
    /// viewed before that show, and AllowShow refuses to show while it is true.
    /// </summary>
    private bool m_panelShown;

    /// <summary>
    /// Accumulates app-channel delta time while showing. It is reset on each icon beat and when the
    /// dismiss tween completes.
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
    /// Selects which storage flag ShowPanel reads and writes. It stays HATCHLINGS unless
    /// SetUnlockType is called first.
    /// </summary>
    private DigimarcStateSystem.DigimarcReward m_unlockType =
        DigimarcStateSystem.DigimarcReward.HATCHLINGS;

    /// <summary>
    /// Maps each animated transform to its pulse settings. HeartbeatPulse indexes it directly, so
    /// any transform passed there must have been added by PopulateElementPulseDataContainer.
    /// </summary>
    private Dictionary<Transform, ElementPulseData> m_uiElementPulseData =
        new Dictionary<Transform, ElementPulseData>();

    /// <summary>
    /// Start must run before OnShow because it resolves the children that every other method
    /// dereferences. Each named child must exist, since the pulse table reads their transforms.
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

        // Clicking asks the popup manager to dismiss this popup, then runs the delegate set by
        // SetDismissDelegate.
        m_okButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            SceneSingleton<PopupManager>.GetInstance().DismissPopup(this);
            m_onDismiss();
        });

        // Fill out the gameobject -> ElementPulseData map.
        PopulateElementPulseDataContainer();

        // Hides the freshly loaded panel. Because m_isShowing is still true, this starts the
        // shrink tween, and its callback zeroes the elements, fires OnPanelDismissed and
        // deactivates the object.
        OnDismiss();

        // Registration happens after the pulse table is built and m_isShowing is false; the hide
        // tween started by OnDismiss may still be running.
        AppSingleton<PluginHandler>.GetInstance().OnEagleUnlockedPanelAvailable(this);
    }

    /// <summary>
    /// Takes effect only if called before OnShow, because ShowPanel reads m_unlockType only when it
    /// runs.
    /// </summary>
    public void SetUnlockType(DigimarcStateSystem.DigimarcReward in_unlockType)
    {
        m_unlockType = in_unlockType;
    }

    /// <summary>
    /// Clear runs first because Dictionary.Add throws on a key that is already present, so a repeat
    /// call rebuilds the table instead. Every entry returns to a base scale of one. The texts peak
    /// at 1.848 then 1.336; the icon, god rays and button at 1.35 then 1.12; the whole panel only
    /// at 1.02 then 1.01.
    /// </summary>
    private void PopulateElementPulseDataContainer()
    {
        m_uiElementPulseData.Clear();

        m_uiElementPulseData.Add(
            m_rootObj.transform,
            new ElementPulseData(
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
            new ElementPulseData(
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
            new ElementPulseData(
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
            new ElementPulseData(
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
            new ElementPulseData(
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

        // The OK button reuses the unlocked text's 0.8 s delay, so both appear together.
        m_uiElementPulseData.Add(
            m_okButton.transform,
            new ElementPulseData(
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
    /// Only the icon beats repeatedly; the other elements beat once, in ShowPanel.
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
                // Resetting to zero rather than subtracting the gap drops any overshoot. A long
                // frame therefore delays the next beat instead of causing a catch-up beat.
                m_timeSinceLastItemPulse = 0.0f;

                HeartbeatPulse(m_unlockedIconSpriteSetter.transform);
            }
        }
    }

    /// <summary>
    /// Chains four DOScale tweens through OnComplete. After the start delay, the element goes from
    /// its current scale up to the first peak (InQuad), back to base (OutQuad), up to the smaller
    /// second peak, and back to base. For the item text: wait 0.733 s, grow to 1.848 over 0.2 s,
    /// return to 1 over 0.066 s, grow to 1.336 over 0.033 s, return to 1 over 0.033 s, ending 1.065
    /// s after the call.
    /// </summary>
    private void HeartbeatPulse(Transform in_objTransform)
    {
        ElementPulseData elementPulseData = m_uiElementPulseData[in_objTransform];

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
                // Every leg sets SetUpdate(true), so it ignores Time.timeScale and can finish even
                // after ShowPanel pauses the game.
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
    /// Elements zeroed by OnDismiss come back only through their heartbeat, whose last leg ends at
    /// scale one. The root, for example, grows from zero to 1.02 after 0.166 s and settles at one.
    /// The icon is not beaten here; its first beat comes from Update one second later.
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

        // For HATCHLINGS and MIGHTY_EAGLE the flag is read before it is set, so m_panelShown
        // records whether this reward had been viewed before this show. MOVIE_CLIP is only read,
        // and any other value leaves m_panelShown false.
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

                // Written only when not yet set; m_panelShown keeps the value read before this
                // write.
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

        // Pauses only when a PauseSystem exists in the scene and is not already paused; OnDismiss
        // makes the matching unpause.
        if (SceneSingleton<PauseSystem>.GetInstance() != null &&
            !SceneSingleton<PauseSystem>.GetInstance().IsPaused())
            SceneSingleton<PauseSystem>.GetInstance().Pause();
    }

    public bool AllowDismissal()
    {
        return true;
    }

    /// <summary>
    /// Refuses while already showing, or when the last show found the reward already viewed.
    /// </summary>
    public bool AllowShow()
    {
        if (m_isShowing || m_panelShown)
            return false;

        // In a LEVEL scene, showing needs a cutscene manager and a pause UI controller,
        // ShouldPauseForApplicationBackgrounding to be true, and a visible pause button. Every
        // other scene type allows it.
        if (AppSingleton<SceneLoadSystem>
            .GetInstance()
            .GetCurrentSceneType() == SceneLoadSystem.Scenes.LEVEL)
        {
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
    /// Focus changes only toggle whether the OK button accepts clicks; the tweens and icon beat
    /// keep running.
    /// </summary>
    public void OnGainFocus()
    {
        m_okButton.GetComponent<Button>().interactable = true;
    }

    public void OnLoseFocus()
    {
        m_okButton.GetComponent<Button>().interactable = false;
    }

    public void OnDismiss()
    {
        // Returns early once hidden, so repeat calls during or after the 0.1 s shrink start no
        // further tweens.
        if (!m_isShowing)
            return;

        m_rootObj.transform.DOScale(Vector3.zero, k_rootScaleDownTime)
            .SetUpdate(true)
            .OnComplete(() =>
            {
                // The icon keeps its scale; only the elements that ShowPanel beats on entry are
                // zeroed, so their next heartbeat grows them from nothing.
                m_itemTextObj.transform.localScale = Vector3.zero;
                m_unlockedTextObj.transform.localScale = Vector3.zero;
                m_godRays.transform.localScale = Vector3.zero;
                m_okButton.transform.localScale = Vector3.zero;

                OnPanelDismissed?.Invoke();
                m_timeSinceLastItemPulse = 0.0f;
                // Deactivation comes after OnPanelDismissed, so its handlers still see the object
                // active.
                m_rootObj.SetActive(false);

                if (SceneSingleton<PauseSystem>.GetInstance() != null &&
                    SceneSingleton<PauseSystem>.GetInstance().IsPaused())
                    SceneSingleton<PauseSystem>.GetInstance().Unpause();
            });

        // Cleared at once rather than in the callback, so Update stops the icon beat as the shrink
        // begins.
        m_isShowing = false;
    }

    /// <summary>
    /// Replaces the previous delegate rather than combining with it.
    /// </summary>
    public void SetDismissDelegate(DismissCompleteDelegate in_del)
    {
        m_onDismiss = in_del;
    }

    /// <summary>
    /// Returns false in every state.
    /// </summary>
    public bool HandleBackButtonPress()
    {
        return false;
    }
}
