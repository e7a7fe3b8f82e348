/*
 * A media panel that shows an ads-system news placement inside its DisplayPanel child and covers
 * the wait with a loading backing image. OnStart marks the news as initialised if it is already
 * ready, otherwise InitNews computes the frame's rect relative to the map HUD canvas, and then the
 * panel starts dismissed. Update polls each frame and shows the news once the panel is ON and the
 * placement is ready. Dismissal hides the news and grows the backing again. On destroy the news is
 * hidden only if it is displaying.
 */
using UnityEngine;
using DG.Tweening;

public class UINewsfeedController : UIMediaPanelController {
	private const string k_loadingBackingName = "LoadingBackingImage";
	private const string k_displayPanelName = "DisplayPanel";

	private RectTransform m_loadingBackingTransform;
	
	[Tooltip("Which news feed to display")]
	public AdsSystem.NewsfeedPlacements m_newsType = AdsSystem.NewsfeedPlacements.XPROMO;

	private bool m_newsInitialised = false;
	/// <summary>
	/// Set by ShowNews and cleared by HideNews. Update and OnRelease read it.
	/// </summary>
	private bool m_newsDisplaying = false;

	protected override void OnAwake() {
		m_loadingBackingTransform = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_loadingBackingName).GetValueOrDefault(null);
	}

	// Prepare the iframe content. This has to happen in Onstart so that is can access the rect transform of the map hud
	private void InitNews() {
		if(m_newsInitialised) { return; }
		var mapHudController = SceneSingleton<UIMapHudController>.GetInstance();
		var canvas = mapHudController.GetComponent<RectTransform>();

		var imageFrame = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_displayPanelName).GetValueOrDefault(null);

		// Get relative height and width
		var relHeight = imageFrame.rect.height / canvas.rect.height;
		var relWidth = imageFrame.rect.width / canvas.rect.width;

		// Get relative anchor positions
		var posRelativeToMapHud = canvas.worldToLocalMatrix * (canvas.position - imageFrame.position);
		// Vertical offset of the frame below the canvas centre, as a fraction of the canvas
		// height.
		var y = posRelativeToMapHud.y / canvas.rect.height;
		// Example with both positions at rect centres: canvas height 1000, frame height 600, frame
		// 100 below centre, gives y = 0.1, relHeight = 0.6 and relY = 0.5 + 0.1 - 0.3 = 0.3, which
		// is the gap from the canvas top to the frame top over the canvas height.
		var relY = 0.5f + y - relHeight*0.5f;
		// The frame is treated as horizontally centred, and its x position is not used. For
		// example, relWidth 0.8 gives relX 0.1.
		var relX = (1f - relWidth) * 0.5f;
		
		// Setup the Iframe with relative values
		AppSingleton<AdsSystem>.GetInstance().InitNews(m_newsType, relX, relY, relWidth, relHeight);
		m_newsInitialised = true;	}
	
	protected override void OnOn() {
		InitNews();
	}

	protected override void OnStart() {
		// If the placement is already ready, this skips the layout work in InitNews.
		m_newsInitialised = AppSingleton<AdsSystem>.GetInstance().IsNewsReady(m_newsType);

		InitNews();
		Dismiss();
	}

	protected override void OnDismiss() {
		base.OnDismiss();

		HideNews();
	}

	protected override void OnRelease() {
		if(m_newsDisplaying && AppSingleton<AdsSystem>.GetInstance() != null) {
			AppSingleton<AdsSystem>.GetInstance().HideNews(m_newsType);
		}
	}

	void Update()
	{
		// Polled each frame, because the readiness of the news is only checked, not signalled.
		if (CurrentDisplayState == DisplayState.ON && !m_newsDisplaying && AppSingleton<AdsSystem>.GetInstance().IsNewsReady(m_newsType))
		{
			ShowNews();
		}
	}

	void ShowNews()
	{
		m_loadingBackingTransform.DOKill();
		// Shrinks the loading backing away as the news appears.
		m_loadingBackingTransform.DOScale(0f, k_tweenTime).SetEase(Ease.OutCubic);

		// TryShowNews is skipped when the news was never initialised, but m_newsDisplaying is
		// still set, so Update does not retry.
		if (m_newsInitialised) { AppSingleton<AdsSystem>.GetInstance().TryShowNews(m_newsType); }

		m_newsDisplaying = true;
	}

	void HideNews()
	{
		if (m_newsInitialised) { AppSingleton<AdsSystem>.GetInstance().HideNews(m_newsType); }

		m_loadingBackingTransform.DOKill();
		m_loadingBackingTransform.DOScale(1f, k_tweenTime).SetEase(Ease.OutBack);

		m_newsDisplaying = false;
	}
}
