/*
 * Adds a message row with a single button, whose icon sprite is chosen by key and whose click runs
 * a caller-supplied action.
 */
using UnityEngine;
using UnityEngine.UI;

public class OneButtonMessageController : MessageUIElement {
	//-- Children Go
	private const string k_buttonName = "Button";
	private const string k_buttonIconName = "ButtonIcon";

	public static OneButtonMessageController AddAsComponent(GameObject in_addTo) {
		var newComponent = in_addTo.AddComponent<OneButtonMessageController>();
		// Expects a child named "Button" on in_addTo, with a "ButtonIcon" child under that button
		// that holds a UISpriteSetter.
		newComponent.m_button = GameObjectUtils.FindComponentFromChildObject<Button>(in_addTo, k_buttonName).GetValue();
		newComponent.m_buttonSpriteSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(newComponent.m_button.gameObject, k_buttonIconName).GetValue();
		return newComponent;
	}

	//-----------------------------------
	// Poperation
	//-----------------------------------
	
	public void SetUpButton(string in_buttonSpriteKey, System.Action in_buttonDelegate) {
		m_buttonSpriteSetter.SetSprite(in_buttonSpriteKey);
		// Clearing the listeners first means repeated SetUpButton calls replace the previous
		// action instead of stacking them. Null is not checked here, so a null delegate fails at
		// click time, not now.
		m_button.onClick.RemoveAllListeners();
		m_button.onClick.AddListener(() => {
			in_buttonDelegate();
		});
	}

	private Button m_button;
	private UISpriteSetter m_buttonSpriteSetter;
}
