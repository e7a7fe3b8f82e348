/*
 * Runs the Zappar tutorial popup and the PlayerPrefs flags that decide whether the tutorial and
 * the rewards explanation appear. OnShow stores a completion callback and an exit callback. OK
 * records that the tutorial was seen, dismisses the popup and runs the completion. The exit button
 * and the back button run the exit callback and then dismiss.
 */
using UnityEngine.UI;

public class ZapparTutorialController : SceneSingleton<ZapparTutorialController>, IPopup<System.Action, System.Action>, IPopupInternal
{
	#region Constants
	public const string k_zapparTutorialViewedKey = "ZapparTutorialViewed";
	/// <summary>
	/// ZapparController sets this key to 1 when it shows the rewards explanation.
	/// </summary>
	public const string k_zapparRewardsExplanationViewedKey = "ZapparRewardsPaneViewed";
	const string k_okButtonName = "ButtonOK";
	const string k_exitButtonName = "ExitBackground";
	public const string k_zapparShowInitialButtonKey = "ZapparShowInitialButton";
	const string k_zapparTutorialSceneName = "UIZapparTutorial"; 
	const string k_zapparTutorialRootObject = "ZapparTutorialCanvas";
	#endregion
	#region Members
	Button m_okButton;
	Button m_exitButton;
	System.Action m_completionDelegate = delegate{};
	System.Action m_exitDelegate = delegate{};
	#endregion

	#region Dismiss/Move along flows
	void Start()
	{
		m_okButton = GameObjectUtils.FindComponentFromChildObject<Button>(gameObject, k_okButtonName).GetValueOrDefault(null);
		m_exitButton = GameObjectUtils.FindComponentFromChildObject<Button>(gameObject, k_exitButtonName).GetValueOrDefault(null);

		m_okButton.interactable = false;
		m_exitButton.interactable = false;

		gameObject.SetActive(false);
	}

	//Move along to scanning process if the user selects Explain To Me
	public void OnOKPressed()
	{
		// The flag is saved first, so ShouldStartTutorial returns false even if the completion
		// callback fails.
		UnityEngine.PlayerPrefs.SetInt(k_zapparTutorialViewedKey, 1);
		UnityEngine.PlayerPrefs.Save();
		// Passing false stops the exit callback from running as well as the completion.
		OnDismissPressed(false);
		m_completionDelegate();
	}

	//Dismiss Popup 
	public void OnDismissPressed(bool in_earlyExit = true)
	{
		if(in_earlyExit) m_exitDelegate();
		//Play select SFX
		AppSingleton<AudioSystem>.GetInstance().Play("Select");

		if(SceneSingleton<PopupManager>.GetInstance() != null) SceneSingleton<PopupManager>.GetInstance().DismissPopup(this);

	}

	#endregion

	#region Logic
	public static bool ShouldStartTutorial()
	{
		// A missing key or a stored 0 returns true; any other value, such as 1, returns false.
		if (UnityEngine.PlayerPrefs.HasKey(k_zapparTutorialViewedKey))
		{
			bool shouldShowTutorial = UnityEngine.PlayerPrefs.GetInt(k_zapparTutorialViewedKey) == 0;
            if (!shouldShowTutorial)
			{
				return false;
			}
		}
		return true;
	}

	public static bool ShouldShowRewardsExplanation()
	{

		// Follows the same rule as ShouldStartTutorial: a missing key or a stored 0 returns true.
		if (UnityEngine.PlayerPrefs.HasKey(k_zapparRewardsExplanationViewedKey))
		{
			bool shouldShowRewardsExplanation = UnityEngine.PlayerPrefs.GetInt(k_zapparRewardsExplanationViewedKey) == 0;
			if (!shouldShowRewardsExplanation)
			{
				return false;
			}
		}
		return true;
	}

	#endregion

	#region IPopup
	public void OnShow(System.Action in_completionDelegate, System.Action in_exitDelegate)
	{
		m_completionDelegate = in_completionDelegate;
		m_exitDelegate = in_exitDelegate;
		
		gameObject.SetActive(true);
	}

	public void OnGainFocus()
	{
		m_okButton.interactable = true;
		m_exitButton.interactable = true;
	}

	public void OnLoseFocus()
	{
		m_okButton.interactable = false;
		m_exitButton.interactable = false;
	}

	public bool AllowDismissal()
	{
		return true;
	}

	//Is the popup allowed to be shown
	public bool AllowShow()
	{
		return true;
	}

	//Popup dismissed 
	public void OnDismiss()
	{
		gameObject.SetActive(false);
	}

	//Handle back button press on new pop-up
	public bool HandleBackButtonPress()
	{
		// Behaves like the exit button and returns true to mark the press as handled.
		OnDismissPressed();
		return true;
	}

	#endregion
}
