/*
 * Shows the ship only if the content is still locked at Start. As an island-selection hook, it
 * shows the intro panel when scrolled to while locked and hides it when scrolled from.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DigimarcPiggyShip : MonoBehaviour, IIslandSelectionCustomFunctionality
{
	public GameObject m_shipObject;

	// Use this for initialization
	private void Start()
	{
		m_shipObject.SetActive( !AppSingleton<DigimarcStateSystem>.GetInstance().IsDigimarcContentUnlocked() );
	}

	// IIslandSelectionCustomFunctionality
	public void OnScrolledTo()
	{
		if (!AppSingleton<DigimarcStateSystem>.GetInstance().IsDigimarcContentUnlocked())
		{
			// put up our button panel
			SceneSingleton<UIDigimarcIntroPanelController>.GetInstance().ShowPanel( UIDigimarcIntroPanelController.PanelState.PANEL );
		}
	}

	/// <summary>
	/// Clears the panel even if the content was unlocked while this island was in view.
	/// </summary>
	public void OnScrolledFrom()
	{
		// clear our panel/button
		SceneSingleton<UIDigimarcIntroPanelController>.GetInstance().ShowPanel( UIDigimarcIntroPanelController.PanelState.NONE );
	}

	public void OnSelected()
	{
	}
}
