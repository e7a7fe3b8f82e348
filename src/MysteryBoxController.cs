/*
 * Drives one mystery box and the prize hidden inside it: it holds the prize data, plays the box's
 * bounce, shake and explosion effects, and runs the award sequence for the prize. Awake caches the
 * child objects by name, and every later method relies on them. The usual order is SetPrize, then
 * PlayExplode, then PlayAwardPrize, which hands off to AwardPrize. Both the tweens and the UI
 * ceremony singletons finish by calling back the caller's completion action. Reset returns the box
 * to its starting state so that it can be used again.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MysteryBoxController : MonoBehaviour
{
    /// <summary>
    /// Raised for premium currency and energy with the box's world position. The empty default
    /// handler means raising it needs no null check, but the caller's completion action is only
    /// called if a subscriber calls the action it is passed.
    /// </summary>
    public event OnInventoryItemAwardedDelegate OnInventoryItemAwarded = delegate { };

    /// <summary>
    /// Plain data holder for the prize. m_desirability is only stored and read back, and nothing in
    /// this class uses it.
    /// </summary>
    public class Prize
    {
        public Transform m_transform;
        public InventoryItemType m_itemType;
        public Image m_image;
        public int m_amount;
        public int m_desirability;
    }

    private const float k_prizeScaleDuration = 0.5f;
    private const float k_shakeDuration = 1f;
    private const float k_explodeTime = 0.75f;
    private readonly Vector3 k_prizeScaleTarget = new Vector3(1.2f, 1.2f, 1.2f);
    private const float k_prizeScaleDelay = 0.4f;
    private const float k_prizeScaleOvershoot = 1.2f;
    private const string k_bounceAnimation = "Play";
    private const string k_boxLocator = "MysteryBoxLocator";
    private const string k_boxModel = "MysteryBoxModel";
    private const string k_mbActiveParticles = "CFXM4 Mystery Box";
    private const string k_prizeLocator = "Prize";
    private readonly Vector3 k_unavailableShake = new Vector3(0.1f, 0f, 0f);
    private Prize m_prize = new Prize();
    private Transform m_mysteryBoxLocator;
    private GameObject m_mysteryBoxModel;
    private bool m_isOpen;
    private bool m_isPlayingUnavailable;

    [Tooltip("Whether the box should show randomly of the 4 faces or just the default one")]
    public bool m_showRandomFace;
    [Tooltip("The random variation of rotation on each axis")]
    [Range(0, 90)]
    public float m_randomAngle;

    /// <summary>
    /// Gathered once in Awake and played together when the box explodes.
    /// </summary>
    private ParticleSystem[] m_explosionEffects;
    private Animator m_bounceAnimator;
    private Renderer m_renderer;
    private Transform m_activeParticles;

    private void Awake()
    {
        m_bounceAnimator = GetComponentInChildren<Animator>();
        m_renderer = GetComponentInChildren<Renderer>();
        m_mysteryBoxLocator = transform.FindChild(k_boxLocator);
        m_mysteryBoxModel = GameObjectUtils.FindChildByName(m_mysteryBoxLocator.gameObject, k_boxModel).GetValueOrDefault(null);

        // Rotates the box locator only, so the prize and particle children keep their orientation.
        RandomiseBoxRotation(m_mysteryBoxLocator, m_showRandomFace, m_randomAngle);

        m_explosionEffects = GetComponentsInChildren<ParticleSystem>();
        m_prize.m_transform = transform.FindChild(k_prizeLocator);
        // Starts at zero scale, so the prize stays invisible until an award tween or a ceremony
        // enlarges it.
        m_prize.m_transform.localScale = Vector3.zero;
        m_prize.m_image = m_prize.m_transform.GetComponent<Image>();

        m_activeParticles = transform.FindChild(k_mbActiveParticles);
    }

    public void SetPrize(InventoryItemType in_type, int in_amount, int in_desirability)
    {
        m_prize.m_itemType = in_type;
        m_prize.m_amount = in_amount;
        m_prize.m_desirability = in_desirability;
        UISpriteSetter spriteSetter = m_prize.m_transform.GetComponent<UISpriteSetter>();
        // The sprite key array is indexed by the enum's integer value, so its order must match
        // InventoryItemType. A value past its end throws here.
        spriteSetter.SetSprite(InventoryItemTypeUtils.k_inventorySpriteKeys[(int)in_type]);
    }

    public Prize GetPrize()
    {
        return m_prize;
    }

    public void SetMaterial(Material in_material)
    {
        m_renderer.sharedMaterial = in_material;
    }

    /// <summary>
    /// Records the prize in DiffInventory first, for every item type. An item type with no case in
    /// the switch gets no animation and no callback.
    /// </summary>
    public void PlayAwardPrize(Action<InventoryItemType, int> in_onComplete)
    {
        DiffInventory diffInventory = AppSingleton<DiffInventory>.GetInstance();
        diffInventory.AddItem(m_prize.m_itemType, m_prize.m_amount);

        Vector3 screenPosition = Camera.main.WorldToScreenPoint(m_prize.m_transform.position);
        // Zeroing z turns the projected point into a flat screen position for the UI overlay.
        screenPosition.z = 0f;

        switch (m_prize.m_itemType)
        {
            case InventoryItemType.PREMIUM_CURRENCY:
            case InventoryItemType.GRIND_CURRENCY:
                // Only grind currency asks the ceremony controller for an icon index, and that
                // index is later passed to PlayAwardGrindCeremony. Premium currency uses 0.
                int ceremonyIndex = (m_prize.m_itemType == InventoryItemType.GRIND_CURRENCY)
                                    ? SceneSingleton<CurrencyCeremonyUIController>.GetInstance()
                                           .ShowGrindAwardIcon(m_prize.m_amount, screenPosition, 0.5f)
                                    : 0;

                // This path tries the continue button after awarding. The power-up path below
                // tries it before. The social challenge's board has no MysteryBoxSystem, so no
                // continue button to try.
                m_prize.m_transform.DOScale(1f, k_prizeScaleDuration).SetEase(Ease.OutElastic).OnComplete(() =>
                {
                    AwardPrize(in_onComplete, ceremonyIndex);
                    SceneSingleton<MysteryBoxSystem>.GetInstance()?.TryShowContinueButton();
                });
                break;
            case InventoryItemType.POWERUP_AIMLINE:
            case InventoryItemType.POWERUP_STICKY:
            case InventoryItemType.POWERUP_WARP:
            case InventoryItemType.POWERUP_ICEWAND:
            case InventoryItemType.POWERUP_BOUNCY:
                UIPowerupSelectionController powerupSelectionController = SceneSingleton<UIPowerupSelectionController>.GetInstance();
                powerupSelectionController.AlignPowerUpSelectionBar(UIPowerupSelectionController.BarAlignment.CENTER);
                powerupSelectionController.ShowPowerupAwardCeremony(
                    m_prize.m_itemType,
                    Camera.main.WorldToScreenPoint(m_prize.m_transform.position),
                    () =>
                    {
                        SceneSingleton<MysteryBoxSystem>.GetInstance()?.TryShowContinueButton();
                        AwardPrize(in_onComplete);
                    },
                    1f,
                    m_prize.m_amount);
                break;
        }
    }

    /// <summary>
    /// Branches on item type again, and each branch ends by calling in_onComplete with the prize
    /// type and amount, directly or through a callback.
    /// </summary>
    private void AwardPrize(Action<InventoryItemType, int> in_onComplete, int in_ceremonyIndex = 0)
    {
        AnalyticsEventSystem.TrySendCollectedEvent(m_prize.m_itemType);

        switch (m_prize.m_itemType)
        {
            case InventoryItemType.GRIND_CURRENCY:
                m_prize.m_transform.localScale = Vector3.one;

                Vector3 screenPosition = Camera.main.WorldToScreenPoint(m_prize.m_transform.position);
                screenPosition.z = 0f;

                // With the independent-update flag set, the fade ignores Time.timeScale. Reset
                // later sets the colour back to white.
                m_prize.m_transform.gameObject.GetComponentInChildren<Image>().DOFade(0f, 0.5f).SetUpdate(UpdateType.Normal, true);

                SceneSingleton<CurrencyCeremonyUIController>.GetInstance().PlayAwardGrindCeremony(
                    m_prize.m_amount,
                    screenPosition,
                    () => { },
                    () => { },
                    () => in_onComplete(m_prize.m_itemType, m_prize.m_amount),
                    in_ceremonyIndex);
                break;
            case InventoryItemType.PREMIUM_CURRENCY:
            case InventoryItemType.ENERGY:
                // The amount is added to PlayerInventory at once, and the prize is hidden before
                // listeners animate the award from the box position.
                AppSingleton<PlayerInventory>.GetInstance().AddItem(m_prize.m_itemType, m_prize.m_amount, false);
                m_prize.m_transform.localScale = Vector3.zero;

                OnInventoryItemAwarded(m_prize.m_itemType, transform.position, () => in_onComplete(m_prize.m_itemType, m_prize.m_amount));
                break;
            case InventoryItemType.POWERUP_AIMLINE:
            case InventoryItemType.POWERUP_ICEWAND:
            case InventoryItemType.POWERUP_BOUNCY:
            case InventoryItemType.POWERUP_STICKY:
            case InventoryItemType.POWERUP_WARP:
                // The image stays hidden for 0.9 s while the power-up ceremony plays. It is then
                // shown again before the completion callback runs.
                m_prize.m_image.enabled = false;
                const float k_powerupAwardCeremonyDelay = 0.9f;
                StartCoroutine(CoroutineUtils.Schedule(k_powerupAwardCeremonyDelay, () =>
                {
                    m_prize.m_image.enabled = true;
                    in_onComplete(m_prize.m_itemType, m_prize.m_amount);
                }));
                break;
            default:
                AppSingleton<PlayerInventory>.GetInstance().AddItem(m_prize.m_itemType, m_prize.m_amount, false);

                // Waits 0.4 s, then grows the prize to 1.2 with an elastic ease and an overshoot
                // of 1.2. It hides the prize again before reporting completion.
                m_prize.m_transform.transform.DOScale(k_prizeScaleTarget, k_prizeScaleDuration)
                           .SetEase(Ease.InElastic, k_prizeScaleOvershoot)
                           .SetDelay(k_prizeScaleDelay)
                           .OnComplete(() =>
                           {
                               m_prize.m_transform.localScale = Vector3.zero;
                               in_onComplete(m_prize.m_itemType, m_prize.m_amount);
                           });
                break;
        }
    }

    public void PlayBounce()
    {
        // Picks a random playback speed between 0.9 and 1.1 each time the bounce starts.
        m_bounceAnimator.speed = UnityEngine.Random.Range(1.1f, 0.9f);
        m_bounceAnimator.Play(k_bounceAnimation);
    }

    public void PauseBounce()
    {
        m_bounceAnimator.speed = 0f;
    }

    /// <summary>
    /// Only sets the flag that IsOpen reports. It plays no animation.
    /// </summary>
    public void Open()
    {
        m_isOpen = true;
    }

    public void PlayUnavailable()
    {
        // Ignores calls while a shake is still running, so shakes never stack.
        if (m_isPlayingUnavailable)
        {
            return;
        }

        m_isPlayingUnavailable = true;
        // A 0.25 s shake of 0.1 along local x with vibrato 5 and no randomness. When it ends, the
        // model snaps back to local zero so no offset builds up.
        m_mysteryBoxModel.transform.DOShakePosition(k_shakeDuration / 4, k_unavailableShake, 5, 0f).OnComplete(() =>
        {
            m_isPlayingUnavailable = false;
            m_mysteryBoxModel.transform.localPosition = Vector3.zero;
        });
    }

    /// <summary>
    /// The caller's action runs straight after the model is hidden. The explosion particles start
    /// 0.75 s later, so the caller's follow-up work overlaps that delay.
    /// </summary>
    public void PlayExplode(Action in_onComplete)
    {
        m_activeParticles.gameObject.SetActive(false);

        Explode();
        in_onComplete();

        StartCoroutine(CoroutineUtils.Schedule(k_explodeTime, () =>
        {
            for (int i = 0; i < m_explosionEffects.Length; i++)
            {
                m_explosionEffects[i].Play();
            }
        }));
    }

    private void Explode()
    {
        m_mysteryBoxModel.SetActive(false);
        AppSingleton<AudioSystem>.GetInstance().Play("MB_Explode", 0f, 0);
    }

    public bool IsOpen()
    {
        return m_isOpen;
    }

    public Material GetMaterial()
    {
        return m_renderer.sharedMaterial;
    }

    public InventoryItemType GetItemType()
    {
        return m_prize.m_itemType;
    }

    public int GetDesirability()
    {
        return m_prize.m_desirability;
    }

    /// <summary>
    /// Undoes the changes made by an award and an explosion: the fade colour, the hidden particles
    /// and model, the prize scale and the open flag. It also draws a new random rotation and stops
    /// the bounce.
    /// </summary>
    public void Reset()
    {
        m_prize.m_image.color = Color.white;
        m_activeParticles.gameObject.SetActive(true);
        m_prize.m_transform.localScale = Vector3.zero;
        m_isOpen = false;
        m_mysteryBoxModel.SetActive(true);
        RandomiseBoxRotation(m_mysteryBoxLocator, m_showRandomFace, m_randomAngle);
        PauseBounce();
        transform.localPosition = Vector3.zero;
    }

    private void OnDestroy()
    {
        // Kills only the tweens whose target is this object's own transform.
        transform.DOKill();
    }

    public delegate void OnInventoryItemAwardedDelegate(InventoryItemType in_itemType, Vector3 in_boxPosition, Action in_onComplete);

    private void RandomiseBoxRotation(Transform in_transform, bool in_randomiseFace, float in_randomAngle)
    {
        var x = UnityEngine.Random.Range(-in_randomAngle, in_randomAngle);
        // With a random face, y is a multiple of 90 plus jitter. For example, with an angle of 10,
        // face 2 and a jitter of 5, y = 2·90 + 5 = 185. Without a random face, y is the jitter
        // alone.
        var y = (in_randomiseFace ? UnityEngine.Random.Range(0, 4) * 90 : 0) + UnityEngine.Random.Range(-in_randomAngle, in_randomAngle);
        var z = UnityEngine.Random.Range(-in_randomAngle, in_randomAngle);
        in_transform.localEulerAngles = new Vector3(x, y, z);
    }
}
