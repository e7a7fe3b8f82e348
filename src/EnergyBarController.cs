/*
 * Shows a HUD drop-down while energy is below its limit and the player's highest unlocked level is
 * still before energy starts to cost, and opens the restock popup when the bar is pressed. Update
 * checks this condition every frame but calls the HUD controller only when the result changes.
 * Pressing the bar hides the listed buttons and subscribes to the panel's OnClosed; closing the
 * panel restores the buttons and drops the subscription.
 */
using System;
using UnityEngine;

public class EnergyBarController : MonoBehaviour
{
    public EnergyRestockPanelController m_restockPanel;

    public GameObject[] m_buttonsToDisable;

    private InventoryItemHUDController m_HUDController;

    /// <summary>
    /// Starts false, so the drop-down is requested on the first frame the condition holds.
    /// </summary>
    private bool m_lastShowRefillStatus;

    private void Awake()
    {
        this.m_HUDController = base.GetComponent<InventoryItemHUDController>();
    }

    private void Update()
    {
        this.RefreshFreeRefillStatus();
    }

    private void RefreshFreeRefillStatus()
    {
        bool showRefill = EnergyBarController.ShouldShowRefillAvailable();
        if (showRefill != this.m_lastShowRefillStatus)
        {
            if (showRefill)
            {
                this.m_HUDController.SetDropDownMessageKey("ENERGY_REFILL_FREE");
                this.m_HUDController.RequestDropDown();
            }
            else
            {
                this.m_HUDController.DismissDropDown();
            }
            this.m_lastShowRefillStatus = showRefill;
        }
    }

    public void OnBarPressed()
    {
        if (this.m_restockPanel != null)
        {
            SceneSingleton<PopupManager>.GetInstance().PushImmediate<int>(this.m_restockPanel, 0);
            // Subscribes only when there are buttons to restore. The handler removes itself, so
            // each press and close pair leaves no subscription behind.
            if (this.m_buttonsToDisable != null)
            {
                this.m_restockPanel.OnClosed += new Action<int>(this.OnRestockPanelClosed);
                for (int i = 0; i < this.m_buttonsToDisable.Length; i++)
                {
                    this.m_buttonsToDisable[i].gameObject.SetActive(false);
                }
            }
        }
    }

    public void OnRestockPanelClosed(int in_energy)
    {
        this.m_restockPanel.OnClosed -= new Action<int>(this.OnRestockPanelClosed);
        if (this.m_buttonsToDisable != null)
        {
            for (int i = 0; i < this.m_buttonsToDisable.Length; i++)
            {
                this.m_buttonsToDisable[i].gameObject.SetActive(true);
            }
        }
    }

    public static bool IsFreeRefillAvailable()
    {
        Maybe<LevelsListSystem.LevelInfo> highestUnlockedLevelOfAnyIsland = AppSingleton<LevelProgressSystem>.GetInstance().GetHighestUnlockedLevelOfAnyIsland();
        // For example, a highest absolute index of 4 and an intro level of 10 give 4 < 10, so the
        // refill is free.
        return highestUnlockedLevelOfAnyIsland.GetValue().AbsoluteLevelIndex < GeneralEconomyMetadata.GetEnergyCostIntroLevel();
    }

    public static bool IsEnergyRefillable()
    {
        // Energy is refillable only when strictly below the limit, so 10 of 10 returns false.
        return AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.ENERGY) < AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetLimit(InventoryItemType.ENERGY);
    }

    public static bool ShouldShowRefillAvailable()
    {
        return EnergyBarController.IsEnergyRefillable() && EnergyBarController.IsFreeRefillAvailable();
    }
}
