/*
 * Fills one store entry's UI from a Purchasable and passes its button press to a registered
 * callback. Child references are found once, either in Awake or on the first Initialise.
 * Initialise then sets the divider, and SetPurchasable writes the price, the first payout's
 * quantity, the icon, the promo priority and an optional banner.
 */
using UnityEngine;
using System.Collections.Generic;
public class StorefrontElementController : MonoBehaviour {

	private const string k_priceTextName = "ButtonText";
	private const string k_quantityTextName = "QuantityText";
	private const string k_iconImageName = "Icon";
	private const string k_dividerName = "Divider";
	private const string k_iconName = "Icon";
	private const string k_customTextBackgroundName = "RibbonBG";
	private const string k_standardCustomTextName = "CustomText";

	public bool m_ignoreCustomText;

	public delegate void PurchaseAttempt(Purchasable purchasable);

	private TMPro.TMP_Text m_priceText;
	private TMPro.TMP_Text m_quantityText;
	private GameObject m_customTextBacking;
	private TMPro.TMP_Text m_customText;
	private UISpriteSetter m_iconSetter;
	private GameObject m_divider;

	private Purchasable m_purchasable;
	private PurchaseAttempt m_purchaseAttemptDelegate;

	/// <summary>
	/// FindRefs sets this, so an Initialise call that arrives before Awake does the lookup itself
	/// and Awake then skips it.
	/// </summary>
	private bool m_initialised = false;

	private int m_promoPriority = int.MaxValue;

	private void Awake() {
		if(!m_initialised) {
			FindRefs();
		}
	}

	private void FindRefs() {
		var priceMaybe = GameObjectUtils.FindComponentFromChildObject<TMPro.TMP_Text>(gameObject, k_priceTextName);
		m_priceText = priceMaybe.GetValue();

		priceMaybe = GameObjectUtils.FindComponentFromChildObject<TMPro.TMP_Text>(gameObject, k_quantityTextName);
		m_quantityText = priceMaybe.GetValue();

		var iconMaybe = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_iconName);
		m_iconSetter = iconMaybe.GetValue();

		// The divider is optional: it stays null when the child is missing, and Initialise then
		// skips it.
		var dividierMaybe = GameObjectUtils.FindChildByName(gameObject, k_dividerName);
		if(dividierMaybe.HasValue()) {
			m_divider = dividierMaybe.GetValue();
		}

		// CustomText is searched under the RibbonBG child, which stays hidden until a purchasable
		// with banner text arrives.
		if(!m_ignoreCustomText)
		{
			Maybe<GameObject> maybeGameObject = GameObjectUtils.FindChildByName(gameObject, k_customTextBackgroundName);
			m_customTextBacking = maybeGameObject.GetValue();

			priceMaybe = GameObjectUtils.FindComponentFromChildObject<TMPro.TMP_Text>(m_customTextBacking, k_standardCustomTextName);
			m_customText = priceMaybe.GetValue();

			m_customTextBacking.SetActive(false);
		}

		m_initialised = true;
	}

	public void Initialise(Purchasable in_purchasable, bool in_shouldShowDivider) {
		if(!m_initialised) {
			FindRefs();
		}

		if(m_divider) {
			m_divider.SetActive(in_shouldShowDivider);
		}

		SetPurchasable(in_purchasable);
	}

	public void SetPurchasable(Purchasable in_purchasable) {
		m_purchasable = in_purchasable;

		m_priceText.text = m_purchasable.GetPrice();

		List<Payout> payouts = m_purchasable.GetIAP().m_payouts;

		// Only the first payout's quantity is shown, so the IAP is expected to list at least one
		// payout.
		m_quantityText.text = payouts[0].Quantity.ToString();
		m_iconSetter.SetSprite(m_purchasable.GetIAP().spriteKey);

		m_promoPriority = in_purchasable.GetIAP().promoPriority;

		// Banner text is a localisation key, and this step only ever switches the ribbon on.
		if(!m_ignoreCustomText && in_purchasable.GetIAP().bannerText != string.Empty)
		{
			m_customTextBacking.SetActive(true);
			m_customText.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText(in_purchasable.GetIAP().bannerText);
		}
	}

	public int GetPromotionPriority() {
		return m_promoPriority;
	}

	public void SetPurchaseAttemptCallback(PurchaseAttempt in_callback) {
		m_purchaseAttemptDelegate = in_callback;
	}

	/// <summary>
	/// Sends the most recently set purchasable to the callback registered last.
	/// </summary>
	public void OnButtonPressed()
	{
		m_purchaseAttemptDelegate.Invoke(m_purchasable);
	}
}
