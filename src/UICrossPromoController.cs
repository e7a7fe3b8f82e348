/*
 * Shows one cross-promotion image inside a media panel, swapping between a loading backing and the
 * promo with scale tweens. While the panel is on, Update polls the ads system; once a sprite is
 * ready, ShowPromo installs it and switches to PLACEMENT. Dismissing the panel goes back to
 * LOADING and clears m_promoDisplaying, so the next show requests the sprite again.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

/***
 * This class is for the CrossPromo placement in the game for other applications 
 */
public class UICrossPromoController : UIMediaPanelController
{
	public enum ContentState
	{
		NONE,
		LOADING,
		PLACEMENT
	}

	private const string k_loadingBackingName = "LoadingBackingImage";
	private const string k_displayPanelName = "DisplayPanel";

	[Tooltip("Which cross promo to display")]
	public AdsSystem.CrossPromoPlacements m_promoType;

	private RectTransform m_loadingBackingTransform;
	private Image m_contentImage;
	private RectTransform m_contentRect;
	private bool m_promoDisplaying; //In case multiple updates are sent before dismissed

	private ContentState m_currContentState = ContentState.NONE;

	protected override void OnAwake()
	{
		m_loadingBackingTransform = GameObjectUtils.FindComponentFromChildObject<RectTransform>(this.gameObject,
			k_loadingBackingName).GetValueOrDefault(null);

		m_contentImage = GameObjectUtils.FindComponentFromChildObject<Image>(this.gameObject,
			k_displayPanelName).GetValueOrDefault(null);
		m_contentRect = m_contentImage.rectTransform;
	}

	protected override void OnStart()
	{
		Dismiss();
	}

	protected override void OnDismiss()
	{
		base.OnDismiss();
		HidePromo();
	}

	private void Update()
	{
		// Requires the panel's display state to be ON, so a hidden panel never requests a sprite.
		if (CurrentDisplayState == DisplayState.ON &&
			!m_promoDisplaying &&
			AppSingleton<AdsSystem>.GetInstance().IsCrossPromoReady(m_promoType))
		{
			ShowPromo();
		}
	}

	private void ChangeContentState(ContentState in_state)
	{
		// Same-state requests return early, so TrackPromoEvent fires once per entry into
		// PLACEMENT.
		if (in_state == m_currContentState)
		{
			return;
		}
		m_currContentState = in_state;

		float loadingScale = 0.0f;
		float contentScale = 0.0f;
		switch (m_currContentState)
		{
			case ContentState.NONE:
				loadingScale = 0.0f;
				contentScale = 0.0f;
				break;
			case ContentState.LOADING:
				loadingScale = 1.0f;
				contentScale = 0.0f;
				break;
			case ContentState.PLACEMENT:
				loadingScale = 0.0f;
				contentScale = 1.0f;
				AppSingleton<AdsSystem>.GetInstance().TrackPromoEvent(m_promoType);
				break;
		}

		// Running tweens are killed first so an earlier scale tween cannot fight the new one.
		m_contentRect.DOKill();
		m_contentRect.DOScale(contentScale, k_tweenTime).SetEase(Ease.OutCubic);

		m_loadingBackingTransform.DOKill();
		m_loadingBackingTransform.DOScale(loadingScale, k_tweenTime).SetEase(Ease.OutCubic);
	}

	/**
	 * Show promo by requesting its sprite from the AdsSystem
	 */
	private void ShowPromo()
	{
		Maybe<Sprite> promoSprite = AppSingleton<AdsSystem>.GetInstance().RequestCrossPromoPlacement(m_promoType);

		if (promoSprite.HasValue())
		{
			m_contentImage.sprite = promoSprite.GetValue();
			ChangeContentState(ContentState.PLACEMENT);
			m_promoDisplaying = true;

		}
		else
		{
			// m_promoDisplaying stays false on failure, so Update retries on every frame while the
			// promo reports ready.
			LogUtils.ErrorLog(this.GetType().ToString() + "::ShowPromo - Could not" +
				" pull sprite for promo: " + m_promoType);
		}
	}

	/**
	 * Have to hide the promo's because they're stored in memory not GO's
	 */
	private void HidePromo()
	{
		// The loading backing scales to 1, so the next show starts on it until a sprite arrives.
		ChangeContentState(ContentState.LOADING);
		m_promoDisplaying = false;
	}

	public void OnClickContent()
	{
		AppSingleton<AdsSystem>.GetInstance().HandlePromoClick(m_promoType);
		AudioSystem.GetInstance().Play("Select", 0f, 0);
	}
}
