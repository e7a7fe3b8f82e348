/*
 * Shows a popup announcing a newly unlocked item, with an icon sprite, atlas and localisation key
 * looked up for each unlockable. Its child elements animate in a two-peak scale "heartbeat" built
 * from chained DOTween tweens. Start finds the child objects and fills both lookup tables, then
 * calls OnDismiss so the panel begins hidden at zero scale. OnShow reactivates the root and pulses
 * each element from its current scale, which is zero after a dismissal, so the pulse also serves
 * as the entrance. While showing, Update repeats the pulse on the icon. m_isShowing makes a
 * repeated OnShow or OnDismiss return early.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

/// <summary>
/// Displays the new item that has been unlocked to the player.
/// </summary>

public class NewUnlockController : MonoBehaviour, IPopup<UnlockEconomyMetadata.Unlockable>, IPopupInternal
{
    /// <summary>
    /// Display data for one unlockable: the sprite key and atlas path handed to the icon's
    /// UISpriteSetter, and the key passed to the localisation system for the item text.
    /// </summary>
    private struct UnlockableData
    {
        private string m_spriteName;
        private string m_atlasName;
        private string m_masterTextKey;

        public UnlockableData(string in_spriteName, string in_atlasName, string in_masterTextKey)
        {
            m_spriteName = in_spriteName;
            m_atlasName = in_atlasName;
            m_masterTextKey = in_masterTextKey;
        }

        public string GetSpriteName()
        {
            return m_spriteName;
        }

        public string GetAtlasName()
        {
            return m_atlasName;
        }

        public string GetMasterTextKey()
        {
            return m_masterTextKey;
        }
    }

    /// <summary>
    /// Timings and target scales for one element's heartbeat. The element waits the start delay,
    /// rises to the first peak, falls to base, rises to the smaller second peak, then settles at
    /// base again.
    /// </summary>
    private struct ElementPulseData
    {
        private Vector3 m_baseScale;
        private Vector3 m_firstPeakScale;
        private Vector3 m_secondPeakScale;
        private float m_startDelay;
        private float m_firstPeakTime;
        private float m_firstTroughTime;
        private float m_secondPeakTime;
        private float m_secondTroughTime;

        public ElementPulseData(Vector3 in_baseScale, Vector3 in_firstPeakScale, Vector3 in_secondPeakScale, float in_startDelay, float in_firstPeakTime, float in_firstTroughTime, float in_secondPeakTime, float in_secondTroughTime)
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
    /// Duration of the root's shrink to zero in OnDismiss; the hide callback runs only after it
    /// ends.
    /// </summary>
    private const float k_rootScaleDownTime = 0.1f;
    /// <summary>
    /// Start delays that stagger the entrance. Relative to OnShow, god rays start at 0.133 s, the
    /// panel and icon at 0.166 s, the item text at 0.733 s, and the unlocked text and OK button at
    /// 0.8 s.
    /// </summary>
    private const float k_itemTextDelay = 0.733f;
    private const float k_unlockedTextDelay = 0.8f;
    private const float k_unlockedItemDelay = 0.266f;
    private const float k_godRayDelay = 0.133f;
    private const float k_panelDelay = 0.166f;

    /// <summary>
    /// Seconds of game time between repeated icon pulses. One pulse lasts 0.166 delay + 0.2 + 0.066
    /// + 0.033 + 0.033 = 0.498 s, so with a 1 s gap consecutive icon pulses never overlap.
    /// </summary>
    private const float k_itemPulseGap = 1.0f;
    private const float k_firstPeakTime = 0.2f;
    private const float k_firstTroughTime = 0.066f;
    private const float k_secondPeakTime = 0.033f;
    private const float k_secondTroughTime = 0.033f;

    private const string k_itemTextName = "ItemText";
    private const string k_unlockedTextName = "UnlockedText";
    private const string k_godRayObjName = "GodRay";
    private const string k_okButtonName = "OkayButton";
    private const string k_unlockedIconObjName = "UnlockedIcon";

    private const string k_inventoryAtlasName = "InventoryUI/InventoryUI";
    private const string k_levelAtlasName = "LevelUI/LevelUI";
    private const string k_aimlineIconSpriteName = "HUDIconPowerUp_TokenAimLine";
    private const string k_bounceIconSpriteName = "HUDIconPowerUp_TokenBounce";
    private const string k_freezeIconSpriteName = "HUDIconPowerUp_TokenFreeze";
    private const string k_stickyIconSpriteName = "HUDIconPowerUp_TokenSticky";
    private const string k_warpIconSpriteName = "HUDIconPowerUp_TokenWarp";
    private const string k_bombIconSpriteName = "NextBirdBomb";
    private const string k_chuckIconSpriteName = "NextBirdChuck";
    private const string k_terenceIconSpriteName = "NextBirdTerence";

    /// <summary>
    /// Keyed by unlockable; OnShow treats an item missing from this table as unknown and dismisses
    /// the popup.
    /// </summary>
    private Dictionary<UnlockEconomyMetadata.Unlockable, UnlockableData> m_unlockedItemPanelData = new Dictionary<UnlockEconomyMetadata.Unlockable, UnlockableData>();
    /// <summary>
    /// Keyed by the element transforms found in Start; HeartbeatPulse can only animate transforms
    /// registered here.
    /// </summary>
    private Dictionary<Transform, ElementPulseData> m_uiElementPulseData = new Dictionary<Transform, ElementPulseData>();

    private TMP_Text m_textBox;
    private string m_unlockedItemText;

    /// <summary>
    /// Accumulates game-time delta while showing and is reset when a pulse fires and when the hide
    /// completes.
    /// </summary>
    private float m_timeSinceLastItemPulse;

    // UI items.
    private GameObject m_rootObj;
    private GameObject m_itemTextObj;
    private GameObject m_unlockedTextObj;
    private GameObject m_godRays;
    private GameObject m_okButton;
    private Button m_okButtonComponent;
    private UISpriteSetter m_unlockedIconSpriteSetter;

    /// <summary>
    /// Starts true so that the OnDismiss call at the end of Start passes its guard and hides the
    /// panel.
    /// </summary>
    private bool m_isShowing = true;

    public delegate void ComponentReady(NewUnlockController in_newUnlockController);
    /// <summary>
    /// Static, so listeners learn of each instance as it starts; it is raised before the child
    /// lookups below assign the element fields.
    /// </summary>
    public static event ComponentReady OnComponentAvailable;

    public delegate void PanelDismissed();
    /// <summary>
    /// Invoked from the hide callback, after the scale-down finishes and before the root is
    /// deactivated.
    /// </summary>
    public PanelDismissed OnPanelDismissed;

    void Start()
    {
        if (OnComponentAvailable != null)
        {
            OnComponentAvailable(this);
        }

        m_rootObj = gameObject;
        // The child lookups must come before the two Populate calls, which use these objects'
        // transforms as dictionary keys.
        m_unlockedIconSpriteSetter = GameObjectUtils.FindChildByName(gameObject, k_unlockedIconObjName).GetValue().GetComponent<UISpriteSetter>();

        m_itemTextObj = GameObjectUtils.FindChildByName(gameObject, k_itemTextName).GetValueOrDefault(null);
        m_textBox = m_itemTextObj.GetComponent<TMP_Text>();

        m_unlockedTextObj = GameObjectUtils.FindChildByName(gameObject, k_unlockedTextName).GetValueOrDefault(null);
        m_godRays = GameObjectUtils.FindChildByName(gameObject, k_godRayObjName).GetValueOrDefault(null);
        m_okButton = GameObjectUtils.FindChildByName(gameObject, k_okButtonName).GetValueOrDefault(null);
        m_okButtonComponent = m_okButton.GetComponent<Button>();

        // The OK button does not hide the panel itself; it asks PopupManager to dismiss this
        // popup.
        m_okButtonComponent.onClick.AddListener(
            () =>
            {
                SceneSingleton<PopupManager>.GetInstance().DismissPopup(this);
            }
        );

        // Both tables are cleared before filling, because Dictionary.Add throws on a key that is
        // already present.
        PopulateUnlockDataContainer();
        PopulateElementPulseDataContainer();

        // Sends the freshly started panel through the normal hide path: root scaled to zero, child
        // elements zeroed, root deactivated.
        OnDismiss();
    }

    /// <summary>
    /// Eight unlockables are supported; power-up tokens use the inventory atlas, birds use the
    /// level atlas.
    /// </summary>
    private void PopulateUnlockDataContainer()
    {
        m_unlockedItemPanelData.Clear();

        m_unlockedItemPanelData.Add(UnlockEconomyMetadata.Unlockable.AIMLINE, new UnlockableData(k_aimlineIconSpriteName, k_inventoryAtlasName, "NEW_UNLOCK_AIMLINE"));
        m_unlockedItemPanelData.Add(UnlockEconomyMetadata.Unlockable.BOMB, new UnlockableData(k_bombIconSpriteName, k_levelAtlasName, "NEW_UNLOCK_BOMB"));
        m_unlockedItemPanelData.Add(UnlockEconomyMetadata.Unlockable.BOUNCY, new UnlockableData(k_bounceIconSpriteName, k_inventoryAtlasName, "NEW_UNLOCK_BOUNCY"));
        m_unlockedItemPanelData.Add(UnlockEconomyMetadata.Unlockable.CHUCK, new UnlockableData(k_chuckIconSpriteName, k_levelAtlasName, "NEW_UNLOCK_CHUCK"));
        m_unlockedItemPanelData.Add(UnlockEconomyMetadata.Unlockable.ICEWAND, new UnlockableData(k_freezeIconSpriteName, k_inventoryAtlasName, "NEW_UNLOCK_ICE"));
        m_unlockedItemPanelData.Add(UnlockEconomyMetadata.Unlockable.STICKY, new UnlockableData(k_stickyIconSpriteName, k_inventoryAtlasName, "NEW_UNLOCK_STICKY"));
        m_unlockedItemPanelData.Add(UnlockEconomyMetadata.Unlockable.TERENCE, new UnlockableData(k_terenceIconSpriteName, k_levelAtlasName, "NEW_UNLOCK_TERENCE"));
        m_unlockedItemPanelData.Add(UnlockEconomyMetadata.Unlockable.WARP, new UnlockableData(k_warpIconSpriteName, k_inventoryAtlasName, "NEW_UNLOCK_GHOST"));
    }

    /// <summary>
    /// The text elements overshoot the most. For the item text: after 0.733 s it grows to 1.848 by
    /// 0.933 s, returns to 1 by 0.999 s, peaks at 1.336 by 1.032 s and rests at 1 by 1.065 s.
    /// </summary>
    private void PopulateElementPulseDataContainer()
    {
        m_uiElementPulseData.Clear();

        m_uiElementPulseData.Add(m_rootObj.transform, new ElementPulseData(Vector3.one, Vector3.one * 1.02f, Vector3.one * 1.01f, k_panelDelay, k_firstPeakTime, k_firstTroughTime, k_secondPeakTime, k_secondTroughTime));
        m_uiElementPulseData.Add(m_unlockedIconSpriteSetter.transform, new ElementPulseData(Vector3.one, Vector3.one * 1.35f, Vector3.one * 1.12f, k_panelDelay, k_firstPeakTime, k_firstTroughTime, k_secondPeakTime, k_secondTroughTime));
        m_uiElementPulseData.Add(m_itemTextObj.transform, new ElementPulseData(Vector3.one, Vector3.one * 1.848f, Vector3.one * 1.336f, k_itemTextDelay, k_firstPeakTime, k_firstTroughTime, k_secondPeakTime, k_secondTroughTime));
        m_uiElementPulseData.Add(m_unlockedTextObj.transform, new ElementPulseData(Vector3.one, Vector3.one * 1.848f, Vector3.one * 1.336f, k_unlockedTextDelay, k_firstPeakTime, k_firstTroughTime, k_secondPeakTime, k_secondTroughTime));
        m_uiElementPulseData.Add(m_godRays.transform, new ElementPulseData(Vector3.one, Vector3.one * 1.35f, Vector3.one * 1.12f, k_godRayDelay, k_firstPeakTime, k_firstTroughTime, k_secondPeakTime, k_secondTroughTime));
        m_uiElementPulseData.Add(m_okButton.transform, new ElementPulseData(Vector3.one, Vector3.one * 1.35f, Vector3.one * 1.12f, k_unlockedTextDelay, k_firstPeakTime, k_firstTroughTime, k_secondPeakTime, k_secondTroughTime));
    }

    /// <summary>
    /// Only the icon pulses repeatedly; the other elements pulse once per OnShow.
    /// </summary>
    void Update()
    {
        if (m_isShowing)
        {
            // The pulse fires on the first frame where the total reaches 1 s and the counter
            // restarts from zero, so any overshoot is dropped and the rhythm is frame-dependent.
            m_timeSinceLastItemPulse += Time.getDeltaTime(Time.Channel.GAME);

            if (m_timeSinceLastItemPulse >= k_itemPulseGap)
            {
                m_timeSinceLastItemPulse = 0.0f;
                HeartbeatPulse(m_unlockedIconSpriteSetter.transform);
            }
        }
    }

    /// <summary>
    /// m_unlockedItemText holds a localisation key, not display text; OnShow sets it before calling
    /// this.
    /// </summary>
    private void RefreshText()
    {
        m_textBox.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText(m_unlockedItemText);
    }

    /// <summary>
    /// Anims an in_objTransform to imitate a heartbeat (zigzagging up and down in a rhythm).
    /// </summary>
    private void HeartbeatPulse(Transform in_objTransform)
    {
        // The indexer throws KeyNotFoundException for an unregistered transform. The struct is
        // copied here and captured by the callbacks below, so every stage uses the same values.
        ElementPulseData elementPulseData = m_uiElementPulseData[in_objTransform];

        in_objTransform
             .DOScale(elementPulseData.GetFirstPeakScale(), elementPulseData.GetFirstPeakTime())
             .SetDelay(elementPulseData.GetStartDelay())
             .SetEase(Ease.OutSine)
             .OnComplete(
                () =>
                {
                    // Each stage begins in the previous stage's OnComplete, so the four tweens run
                    // one after another and only the first one waits out the start delay.
                    in_objTransform.DOScale(elementPulseData.GetBaseScale(), elementPulseData.GetFirstTroughTime())
                                    .SetEase(Ease.InSine)
                                    .OnComplete(
                                        () =>
                                        {
                                            in_objTransform.DOScale(elementPulseData.GetSecondPeakScale(), elementPulseData.GetSecondPeakTime())
                                                            .SetEase(Ease.OutSine)
                                                            .OnComplete(
                                                                () =>
                                                                {
                                                                    // The final stage ends at the base scale, leaving
                                                                    // the element at rest size for the next pulse.
                                                                    in_objTransform.DOScale(elementPulseData.GetBaseScale(), elementPulseData.GetSecondTroughTime())
                                                                                    .SetEase(Ease.InSine);
                                                                }
                                                            );
                                        }
                                    );
                }
            );
    }

    /// <summary>
    /// Always allows showing; the guard against showing twice is the m_isShowing check in OnShow.
    /// </summary>
    public bool AllowShow()
    {
        return true;
    }

    /// <summary>
    /// A call while already showing returns at once, so the displayed item is not replaced.
    /// </summary>
    public void OnShow(UnlockEconomyMetadata.Unlockable in_itemUnlocked)
    {
        if (m_isShowing)
        {
            return;
        }

        // Completing rather than killing runs the hide callback now, so its SetActive(false)
        // happens before the SetActive(true) below and not afterwards.
        m_rootObj.transform.DOKill(true);

        m_isShowing = true;

        // m_isShowing is already true here, so a later OnDismiss for the unknown item passes its
        // guard and runs the hide path.
        if (!m_unlockedItemPanelData.ContainsKey(in_itemUnlocked))
        {
            SceneSingleton<PopupManager>.GetInstance().DismissPopup(this);
            return;
        }

        // Each element is pulsed from its current scale, which is zero after a hide, so the first
        // tween grows it into view.
        m_rootObj.SetActive(true);

        // Do the heartbeat pulses.
        HeartbeatPulse(m_rootObj.transform);
        HeartbeatPulse(m_godRays.transform);
        HeartbeatPulse(m_itemTextObj.transform);
        HeartbeatPulse(m_unlockedTextObj.transform);
        HeartbeatPulse(m_okButton.transform);

        // The icon is not pulsed here; Update starts its first pulse once one second of game time
        // has passed.
        m_unlockedIconSpriteSetter.m_atlasFilePath = m_unlockedItemPanelData[in_itemUnlocked].GetAtlasName();
        m_unlockedIconSpriteSetter.m_spriteKey = m_unlockedItemPanelData[in_itemUnlocked].GetSpriteName();
        m_unlockedItemText = m_unlockedItemPanelData[in_itemUnlocked].GetMasterTextKey();

        m_unlockedIconSpriteSetter.Refresh();
        RefreshText();
    }

    /// <summary>
    /// Focus toggles the OK button's interactability so it cannot dismiss the popup while another
    /// popup has focus.
    /// </summary>
    public void OnGainFocus()
    {
        (m_okButtonComponent as Selectable).interactable = true;
    }

    public void OnLoseFocus()
    {
        (m_okButtonComponent as Selectable).interactable = false;
    }

    /// <summary>
    /// Returns early if the panel is already hidden, so a second dismissal does not start another
    /// scale-down.
    /// </summary>
    public void OnDismiss()
    {
        if (!m_isShowing)
        {
            return;
        }

        m_rootObj.transform.DOScale(Vector3.zero, k_rootScaleDownTime)
                            .OnComplete(
                                () =>
                                {
                                    // The icon is not zeroed here. It therefore keeps its scale
                                    // across a hide and appears inside the growing root without
                                    // its own entrance pulse.
                                    m_itemTextObj.transform.localScale = Vector3.zero;
                                    m_unlockedTextObj.transform.localScale = Vector3.zero;
                                    m_godRays.transform.localScale = Vector3.zero;
                                    m_okButton.transform.localScale = Vector3.zero;

                                    if (OnPanelDismissed != null)
                                    {
                                        OnPanelDismissed();
                                    }

                                    // Resetting here makes the next showing wait a full second
                                    // before the icon's first pulse.
                                    m_timeSinceLastItemPulse = 0.0f;

                                    m_rootObj.SetActive(false);
                                }
                            );

        // Set before the scale-down tween finishes, so an OnShow arriving during that tenth of a
        // second goes ahead after completing the pending scale-down first.
        m_isShowing = false;
    }

    /// <summary>
    /// Dismissal is always allowed, and the back button is reported as unhandled without any action
    /// being taken.
    /// </summary>
    public bool AllowDismissal()
    {
        return true;
    }

    public bool HandleBackButtonPress()
    {
        return false;
    }
};
