/*
 * Shows the stored amount of one inventory item type in a child Text, as a plain number, or as
 * "amount/limit" with a child Slider when one exists. Start subscribes to inventory updates and
 * shows the current amount; OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryDisplayController : MonoBehaviour
{
	[Tooltip("Iventory Item Type")]
	public InventoryItemType m_itemType;
	
	private Slider m_slider;
	private Text m_label;

	void Start ()
	{
		AppSingleton<PlayerInventory>.GetInstance().GetStorage().OnInventoryUpdated += InventoryUpdatedDelegate;
		m_label = GetComponentInChildren<Text>();
		m_slider = GetComponentInChildren<Slider>();
		if(m_slider != null)
			m_slider.maxValue = AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetLimit(m_itemType);
		SetText(AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(m_itemType));
	}
	
	public void InventoryUpdatedDelegate(InventoryItemType in_type, int in_oldAmount, int in_newAmount)
	{
		// Updates for other item types are ignored.
		if(m_itemType == in_type)
		{
			SetText(in_newAmount);
		}
	}

	private void SetText(int in_newAmount)
	{
		if(m_slider == null)
		{
			m_label.text = in_newAmount.ToString();
		}
		else
		{
			m_label.text = string.Format("{0}/{1}", in_newAmount, AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetLimit(m_itemType));
			m_slider.value = in_newAmount;
		}
	}

	void OnDestroy()
	{
		// Unsubscribing is skipped when no inventory instance is returned.
		if (AppSingleton<PlayerInventory>.GetInstance() != null)
		{
			AppSingleton<PlayerInventory>.GetInstance().GetStorage().OnInventoryUpdated -= InventoryUpdatedDelegate;
		}
	}
}
