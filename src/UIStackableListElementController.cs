/*
 * Controls one tile in a stackable item list. A tile has an icon, a count or buy-more badge, a
 * background with a god-ray highlight, and a button that calls back with the tile itself. Child
 * objects are looked up by name both in Start and at the start of Init, so Init doesn't depend on
 * Start having run. Init sets the icon, count and callback, then resets highlight, transparency
 * and clickability. The other public setters each change one aspect. PlayCountUpdateAnim pulses
 * the count text and the optional sparkle with DOTween.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UIStackableListElementController : MonoBehaviour
{
    private const string k_countText = "CountText";
    private const string k_icon = "Icon";
    private const string k_backing = "Backing";
    private const string k_count = "CountBackground";
    private const string k_buy = "BuyBackground";
    private const string k_buyPlus = "Plus";
    private const string k_glow = "Glow";
    private const string k_highlight = "Highlight";
    private const string k_countSparkleName = "SparkleImage";

    private const float k_unselectableAlpha = 0.2f;
    private const float k_highlightScale = 1.2f;
    private const float k_emphasisScale = 1.2f;
    private const float k_emphasisDuration = 0.15f;
    private const int k_emphasisLoopCount = 4;


    /// <summary>
    /// The default is an empty delegate, so OnButtonClick before any callback is set calls a no-op
    /// rather than null.
    /// </summary>
    Action<UIStackableListElementController> m_buttonAction = delegate (UIStackableListElementController a) { };

    UISpriteSetter m_backgroundSetter;
    UISpriteSetter m_iconSetter;
    UISpriteSetter m_countSetter;
    UISpriteSetter m_buySetter;
    UISpriteSetter m_buyPlusSetter;
    UISpriteSetter m_glowSetter;
    GodRay m_highlightEffect;
    RectTransform m_countSparkleRect;
    Tweener m_sparkleTweener;
    Tweener m_textTweener;

    TMP_Text m_countText;
    Button m_button;

    void Start()
    {
        FindReferences();
    }

    /// <summary>
    /// Required children use GetValue. The Plus image is searched for under the Buy object, not
    /// under the tile root.
    /// </summary>
    private void FindReferences()
    {
        // Image references
        m_iconSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_icon).GetValue();
        m_backgroundSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_backing).GetValue();
        m_countSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_count).GetValue();
        m_buySetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_buy).GetValue();
        m_buyPlusSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(m_buySetter.gameObject, k_buyPlus).GetValue();
        m_glowSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_glow).GetValue();
        m_highlightEffect = GameObjectUtils.FindComponentFromChildObject<GodRay>(gameObject, k_highlight).GetValue();
        // The sparkle is optional; Init and PlayCountUpdateAnim skip it when it is missing.
        m_countSparkleRect = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_countSparkleName).GetValueOrDefault(null);

        m_button = GetComponent<Button>();

        // Text
        m_countText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_countText).GetValue();
    }

    public void Init(string in_iconAtlasPath, string in_iconKey, int in_count, bool in_buy, Action<UIStackableListElementController> in_buttonAction = null)
    {
        // References are looked up again so a freshly instantiated tile can be initialised before
        // its Start runs.
        FindReferences();

        SetIconSprite(in_iconAtlasPath, in_iconKey);

        SetCount(in_count);

        // Hide the sparkle on load
        if (m_countSparkleRect != null)
        {
            m_countSparkleRect.localScale = Vector3.zero;
        }

        // A null callback leaves the current one in place.
        if(in_buttonAction != null)
        {
            SetButtonAction(in_buttonAction);
        }

        SetHighlight(false);
        SetSemiTransparent(false);
        SetClickable(true);
    }

    public void PlayCountUpdateAnim()
    {
        // Earlier tweens are killed so repeated calls restart the pulse instead of stacking.
        if(m_sparkleTweener != null)
        {
            m_sparkleTweener.Kill();
        }

        if(m_textTweener != null)
        {
            m_textTweener.Kill();
        }

        if (m_countSparkleRect != null)
        {
            // This tweens from 0 to 1.2 in 0.15 s with 4 yoyo loops: 0 to 1.2, back to 0, to 1.2
            // and back to 0, over 0.6 s in total. OnComplete forces the sparkle to zero scale,
            // hidden again.
            m_sparkleTweener = DOTween.To(
                (x) =>
                {
                    m_countSparkleRect.localScale = Vector3.one * x;
                },
                0f,
                k_emphasisScale,
                k_emphasisDuration
            )
                .SetLoops(k_emphasisLoopCount,LoopType.Yoyo)
                .SetEase(Ease.InOutCubic)
                .OnComplete(() =>
                {
                     m_countSparkleRect.localScale = Vector3.zero;
                });
        }

        // The text follows the same curve, so it would end at zero scale. OnComplete restores it
        // to normal size.
        m_textTweener = DOTween.To(
            (x) =>
            {
                m_countText.rectTransform.localScale = Vector3.one * x;
            },
            0f,
            k_emphasisScale,
            k_emphasisDuration
        )
            .SetLoops(k_emphasisLoopCount, LoopType.Yoyo)
            .SetEase(Ease.InOutCubic)
            .OnComplete(() =>
            {
                m_countText.rectTransform.localScale = Vector3.one;
            });
    }

    public void SetCount(int in_count)
    {
        // Negative counts are clamped, so -3 is shown as "0".
        string countString = Mathf.Max(0, in_count).ToString();
        m_countText.text = countString;
    }

    public void SetHighlight(bool in_isHighlited)
    {
        m_highlightEffect.SetActive(in_isHighlited);
        // A highlighted tile's background is enlarged to 1.2 times normal size.
        m_backgroundSetter.transform.localScale = Vector3.one * (in_isHighlited ? k_highlightScale : 1f);
    }

    public void SetHighlightColor(Color in_color)
    {
        m_highlightEffect.SetColor(in_color);
    }

    public void SetSemiTransparent(bool in_isSemiTransparent)
    {
        // Unselectable tiles drop to 0.2 alpha. Otherwise everything is fully opaque.
        float alpha = in_isSemiTransparent ? k_unselectableAlpha : 1f;

        m_backgroundSetter.SetAlpha(alpha);
        m_iconSetter.SetAlpha(alpha);
        m_countSetter.SetAlpha(alpha);
        m_buySetter.SetAlpha(alpha);
        m_buyPlusSetter.SetAlpha(alpha);
        m_glowSetter.SetAlpha(alpha);
        // The text keeps its RGB and only its alpha changes.
        m_countText.color = new Color(m_countText.color.r,m_countText.color.g,m_countText.color.b, alpha);
    }

    public void SetClickable(bool in_isClickable)
    {
        m_button.interactable = in_isClickable;
    }

    public void SetIconActive(bool in_active)
    {
        m_iconSetter.gameObject.SetActive(in_active);
    }

    public void SetBuyMore(bool in_buyMore)
    {
        // The count will always be the default element
        // Swap it with the buy more element if it's being set to buy more
        m_countSetter.gameObject.SetActive(!in_buyMore);
        m_buySetter.gameObject.SetActive(in_buyMore);
    }

    public void SetBackgroundAsync(string in_key, bool in_buffActive = false)
    {
        m_backgroundSetter.SetSprite(in_key);

        // Each call loads the god ray prefab and adds a new instance under the background.
        GameObject godrayPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>("PowerUps/GodRay", ".prefab");
        Transform m_backgroundTransform = m_backgroundSetter.transform;
        GameObject instantiatedGodray = Instantiate(godrayPrefab, m_backgroundTransform.position, m_backgroundTransform.rotation);
        instantiatedGodray.transform.SetParent(m_backgroundTransform);
        // As first sibling, it is drawn behind the background's other children.
        instantiatedGodray.transform.SetAsFirstSibling();
        // The instance is sized to 1.3 times normal.
        instantiatedGodray.transform.localScale = Vector3.one * 1.3f;
        GodRay godRayBehaviour = instantiatedGodray.GetComponent<GodRay>();
        // The god ray is shown only when the buff flag is true.
        godRayBehaviour.SetActive(in_buffActive);
    }

    public void SetIconSprite(string in_iconAtlasPath, string in_spriteKey)
    {
        // The atlas path is assigned before SetSprite is called with the key.
        m_iconSetter.m_atlasFilePath = in_iconAtlasPath;
        m_iconSetter.SetSprite(in_spriteKey);
    }

    public void SetButtonAction(Action<UIStackableListElementController> in_action)
    {
        m_buttonAction = in_action;
    }

    public void OnButtonClick()
    {
        // The callback receives this tile, so one handler can serve many tiles.
        m_buttonAction(this);
    }
}
