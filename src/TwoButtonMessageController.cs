/*
 * Adds a message row with a positive and a negative button. Each button has its own icon sprite
 * key and click action. AddAsComponent wires both buttons after adding the component, and
 * SetUpButtons can be called again to rebind them.
 */
using UnityEngine;
using UnityEngine.UI;

public class TwoButtonMessageController : MessageUIElement {
	//-- Children Go
	private const string k_positiveButtonName = "PositiveButton";
	private const string k_negativeButtonName = "NegativeButton";
	/// <summary>
	/// Both icons share this name, which works because each lookup searches only under its own
	/// button.
	/// </summary>
	private const string k_buttonIconName = "ButtonIcon";

	private Button m_positiveButton;
	private Button m_negativeButton;
	private UISpriteSetter m_positiveSpriteSetter;
	private UISpriteSetter m_negativeSpriteSetter;

	public static TwoButtonMessageController AddAsComponent(GameObject in_addTo) {
		var newComponent = in_addTo.AddComponent<TwoButtonMessageController>();
		newComponent.m_positiveButton = GameObjectUtils.FindComponentFromChildObject<Button>(in_addTo, k_positiveButtonName).GetValue();
		// The icon is found under the positive button itself, not under in_addTo, so the same
		// child name cannot resolve to the other button's icon.
		newComponent.m_positiveSpriteSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(newComponent.m_positiveButton.gameObject, k_buttonIconName).GetValue();
		newComponent.m_negativeButton = GameObjectUtils.FindComponentFromChildObject<Button>(in_addTo, k_negativeButtonName).GetValue();
		newComponent.m_negativeSpriteSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(newComponent.m_negativeButton.gameObject, k_buttonIconName).GetValue();
		return newComponent;
	}

	//-----------------------------------
	// Poperation
	//-----------------------------------
	
	public void SetUpButtons(
		string in_positiveButtonSpriteKey
		, System.Action in_positiveDelegate
		, string in_negativeButtonSpriteKey
		, System.Action in_negativeDelegate
	) {
		m_positiveSpriteSetter.SetSprite(in_positiveButtonSpriteKey);
		// Removing the old listeners keeps each button bound to exactly one action after repeated
		// setups. The delegates are not null-checked.
		m_positiveButton.onClick.RemoveAllListeners();
		m_positiveButton.onClick.AddListener(() => {
			in_positiveDelegate();
		});

		m_negativeSpriteSetter.SetSprite(in_negativeButtonSpriteKey);
		m_negativeButton.onClick.RemoveAllListeners();
		m_negativeButton.onClick.AddListener(() => {
			in_negativeDelegate();
		});
	}
}
