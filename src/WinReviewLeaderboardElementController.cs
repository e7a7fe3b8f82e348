/*
 * Drives one leaderboard row on the win review screen, adding a gift button and a loading/tick
 * status icon to the base row. Awake caches the child objects by name, and OnAccountIDSet hides
 * the button on the local user's own row and shows it on every other row. Pressing gift sends the
 * gift, shows a spinning loading icon and notifies the win sequence. The send callback then swaps
 * the icon for a tick or restores the button.
 */
using System;
using UnityEngine;

public class WinReviewLeaderboardElementController : LeaderboardElementController
{
	/// <summary>
	/// OFF hides both the button and the status icon; GIFT shows only the button; LOADING and TICK
	/// show the status icon with a spinning or a static sprite.
	/// </summary>
	public enum ButtonState
	{
		OFF = 0x0,
		GIFT = 0x1,
		LOADING = 0x2,
		TICK = 0x3
	}

	private const string k_giftButtonLabel = "GiftButton";

	private const string k_loadingIconBacking = "LoadingBackingImage";

	private const string k_loadingStatusImage = "LoadingStatusImage";

	private const string k_dividerImage = "DividerImage";

	private const string k_loadingSpriteName = "Loading2";

	private const string k_tickSpriteName = "RankingTick";

	private UnityEngine.UI.Button m_giftingButton;

	private GameObject m_loadingBackingImage;

	private UISpriteSetter m_loadingImageSetter;

	private GameObject m_dividerGO;

	private GenericRotator m_loadingRotator;

	private bool m_initialised;

	private void Awake()
	{
		CacheLabels();
		CacheGiftButton();
		m_nameCharacterLimit = 15;
	}

	private void CacheGiftButton()
	{
		// Children are looked up by name, and a missing child yields null here. The loading
		// backing starts hidden until a state shows it.
		m_giftingButton = GameObjectUtils.FindComponentFromChildObject<UnityEngine.UI.Button>(base.gameObject, "GiftButton").GetValueOrDefault(null);
		m_loadingBackingImage = GameObjectUtils.FindChildByName(base.gameObject, "LoadingBackingImage").GetValueOrDefault(null);
		m_loadingBackingImage.SetActive(value: false);
		m_loadingImageSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(base.gameObject, "LoadingStatusImage").GetValueOrDefault(null);
		// The rotator sits on the same object as the status image's sprite setter.
		m_loadingRotator = m_loadingImageSetter.GetComponent<GenericRotator>();
		m_dividerGO = GameObjectUtils.FindChildByName(base.gameObject, "DividerImage").GetValueOrDefault(null);
		m_initialised = true;
	}

	protected override void OnAccountIDSet(string in_accountID)
	{
		Maybe<string> accountId = AppSingleton<LocalUserSystem>.GetInstance().GetAccountId();
		ButtonState in_buttonState = ButtonState.GIFT;
		// Only the local user's own row turns the button off; any other account, or no known local
		// account, gets GIFT.
		if (accountId.HasValue() && in_accountID.Equals(accountId.GetValue()))
		{
			if (!m_initialised)
			{
				CacheGiftButton();
			}
			in_buttonState = ButtonState.OFF;
		}
		SetButtonState(in_buttonState);
	}

	public override void SetUI(string in_name, int in_score, int in_rank, string in_accountID)
	{
		base.SetUI(in_name, in_score, in_rank, in_accountID);
		// Rank 1 hides its divider, and every lower rank shows one.
		m_dividerGO.SetActive(in_rank > 1);
	}

	private void SetButtonState(ButtonState in_buttonState)
	{
		bool showGiftButton = false;
		bool showBacking = false;
		bool spinLoading = false;
		string backingSpriteName = string.Empty;
		// The spinner's rotation is reset on every state change, so a stopped spinner or a tick is
		// not left at an angle.
		m_loadingRotator.transform.localRotation = UnityEngine.Quaternion.identity;
		switch (in_buttonState)
		{
		case ButtonState.GIFT:
			showGiftButton = true;
			showBacking = false;
			break;
		case ButtonState.LOADING:
			showGiftButton = false;
			showBacking = true;
			backingSpriteName = "Loading2";
			spinLoading = true;
			break;
		case ButtonState.TICK:
			showGiftButton = false;
			showBacking = true;
			backingSpriteName = "RankingTick";
			break;
		case ButtonState.OFF:
			showGiftButton = false;
			showBacking = false;
			spinLoading = false;
			break;
		}
		m_giftingButton.enabled = showGiftButton;
		m_giftingButton.gameObject.SetActive(showGiftButton);
		m_loadingRotator.enabled = spinLoading;
		m_loadingBackingImage.SetActive(showBacking);
		// The sprite changes only when the status icon is visible, so OFF and GIFT leave the last
		// sprite in place.
		if (!showGiftButton && showBacking)
		{
			m_loadingImageSetter.SetSprite(backingSpriteName);
		}
	}

	public void OnGiftingPressed()
	{
		AppSingleton<GiftingSystem>.GetInstance().SendGift(m_accountID, MessageCenter.GetLocalUserNameOrFallback(), GiftingSystem.GiftingMessage.Specification.GENERIC, null, delegate(MessageCenter.SendStatus status, JSONMessage msg)
		{
			GiftingCallback(status, m_accountID);
		});
		// The row switches to LOADING right after the send is issued; the callback, which reads
		// m_accountID when it runs, later moves it to TICK or back to GIFT.
		SetButtonState(ButtonState.LOADING);
		SceneSingleton<WinSequenceController>.GetInstance().OnGiftingPressed();
	}

	/// <summary>
	/// FAILED puts the button back to GIFT and shows one error box; SUCCESS shows the tick; any
	/// other status keeps the spinner.
	/// </summary>
	private void GiftingCallback(MessageCenter.SendStatus in_status, string in_hatchID)
	{
		if (in_status == MessageCenter.SendStatus.FAILED)
		{
			LogUtils.ErrorLog($"{GetType()}::GiftinCallback - Failed to send gift to ID: {in_hatchID}");
			SetButtonState(ButtonState.GIFT);
			MessageBoxSystem instance = AppSingleton<MessageBoxSystem>.GetInstance();
			string localisedText = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("HATCH_ACCESS_ERROR_TEXT");
			// Checking by the localised text keeps several failed sends from stacking identical
			// boxes.
			if (!instance.IsBoxActive(localisedText))
			{
				instance.RequestOneButtonMessageBox(localisedText, AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_OKAY"), delegate
				{
				}, true);
			}
		}
		else if (in_status == MessageCenter.SendStatus.SUCCESS)
		{
			SetButtonState(ButtonState.TICK);
		}
	}
}
