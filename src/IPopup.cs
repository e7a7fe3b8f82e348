/*
 * Popup contracts that share IPopupInternal for focus, show and dismiss permission, dismissal and
 * the back button; IPopup adds a parameterless OnShow.
 */
using UnityEngine;

public interface IPopup : IPopupInternal
{
	void OnShow();
}

public interface IPopupInternal
{
	void OnGainFocus();
	void OnLoseFocus();
	
	bool AllowDismissal();
	bool AllowShow();
	
	void OnDismiss();

	// Return true if the popup should be dismissed.
	bool HandleBackButtonPress();
}

/// <summary>
/// The generic forms differ only in how many typed arguments OnShow takes: one, two, three or four.
/// </summary>
public interface IPopup<T> : IPopupInternal
{
	void OnShow( T in_param );
}

public interface IPopup<T1, T2> : IPopupInternal
{
	void OnShow( T1 in_param1, T2 in_param2 );
}

public interface IPopup<T1, T2, T3> : IPopupInternal
{
	void OnShow( T1 in_param1, T2 in_param2, T3 in_param3);
}

public interface IPopup<T1, T2, T3, T4> : IPopupInternal
{
	void OnShow( T1 in_param1, T2 in_param2, T3 in_param3, T4 in_param4 );
}
