using UnityEngine;

/// <summary>
/// The credits popup opened from the map HUD's info button; it shows its scene object while it is
/// the open popup and closes with the back button.
/// </summary>
public class CreditsScreenManager : SceneSingleton<CreditsScreenManager>, IPopup, IPopupInternal
{
	public override void OnAwake()
	{
		gameObject.SetActive(false);
	}

	public void OnShow()
	{
		gameObject.SetActive(true);
	}

	public void OnGainFocus()
	{
	}

	public void OnLoseFocus()
	{
	}

	public bool AllowDismissal()
	{
		return true;
	}

	public bool AllowShow()
	{
		return true;
	}

	public void OnDismiss()
	{
		gameObject.SetActive(false);
	}

	public bool HandleBackButtonPress()
	{
		return false;
	}
}
