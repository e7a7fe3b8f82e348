/*
 * Plays a reveal for a photo. A cover image fades to opaque, the photo and a god ray are switched
 * on behind it, then the cover fades out and the completion callback runs. Awake finds the
 * children and starts with the ray hidden and the photo image off; BeginCeremony stores the name
 * and callback and starts the first fade.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class UIPhotoController : MonoBehaviour
{
    private const string k_coverName = "Cover";
    private const string k_godRayName = "GodRay";
    private const string k_photoName = "Photo";

    private const float k_alphaFadetime = 0.3f;
    private const float k_godRayRelativeSize = 1.8f;

    private Image m_coverImage;
    private RectTransform m_godRay;
    private RectTransform m_photo;
    private Image m_photoImage;
    private UISpriteSetter m_photoSetter;

    private string m_photoName = string.Empty;
    private Action m_onCeremonyComplete;

    void Awake()
    {
        Maybe<Image> coverImage = GameObjectUtils.FindComponentFromChildObject<Image>(gameObject, k_coverName);
        m_coverImage = coverImage.GetValue();

        Maybe<RectTransform> godRay = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_godRayName);
        m_godRay = godRay.GetValue();
        m_godRay.gameObject.SetActive(false);

        Maybe<RectTransform> photo = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_photoName);
        m_photo = photo.GetValue();

        // The same Photo child supplies the RectTransform, the Image and the sprite setter.
        coverImage = GameObjectUtils.FindComponentFromChildObject<Image>(gameObject, k_photoName);
        m_photoImage = coverImage.GetValue();

        Maybe<UISpriteSetter> spriteSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_photoName);
        m_photoSetter = spriteSetter.GetValue();
        m_photoImage.enabled = false;
    }

    public void BeginCeremony(string in_photoName, Action in_onComplete)
    {
        m_photoName = in_photoName;
        m_onCeremonyComplete = in_onComplete;

        Rect photoRect = m_photo.rect;
        // The ray is a square 1.8 times the photo's width: a photo 200 wide gets a 360 by 360 ray.
        float godRaySize = photoRect.width * k_godRayRelativeSize;
        m_godRay.sizeDelta = Vector2.one * godRaySize;
        m_coverImage.DOFade(1.0f, k_alphaFadetime).OnComplete(OnPeakAlpha);
    }

    private void OnPeakAlpha()
    {
        m_godRay.gameObject.SetActive(true);
        m_photoImage.enabled = true;
        // For a photo name N, the atlas path becomes Photos/N/N and the sprite name is N.
        m_photoSetter.SetAtlasAndSprite(string.Format("{0}{1}/{1}", "Photos/", m_photoName), m_photoName);
        m_coverImage.DOFade(0.0f, k_alphaFadetime).OnComplete(() => { if (m_onCeremonyComplete != null) { m_onCeremonyComplete(); } } );
    }
}
