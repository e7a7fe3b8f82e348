/*
 * Polls each frame for an active IAP indicator text key and shows or dismisses the HUD drop-down
 * when that key appears or disappears.
 */
using UnityEngine;

public class IAPIndicatorController : MonoBehaviour
{
	private bool m_isIndicatorShown = false;
	private InventoryItemHUDController m_hudController;
	
	private void Awake()
	{
		m_hudController = GetComponent<InventoryItemHUDController>();
	}
	
	private void Update()
	{
		Maybe<string> indicatorText = IAPEconomyMetadata.GetActiveIndicatorTextKey();
		// Acts only on a change between having and not having a key, so a different key while
		// shown is not applied.
		if( !m_isIndicatorShown && indicatorText.HasValue() )
		{
			m_isIndicatorShown = true;
			m_hudController.SetDropDownMessageKey(indicatorText.GetValue());
			m_hudController.RequestDropDown();
		}
		else if( m_isIndicatorShown && !indicatorText.HasValue() )
		{
			m_isIndicatorShown = false;
			m_hudController.DismissDropDown();
		}
	}
}
