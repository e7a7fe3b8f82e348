/*
 * Shows a building's sign: the power-up icon while the building is locked, and the amount element
 * otherwise. Each frame UpdateUI reads the state from VillageBuildingSystem and switches
 * visibility only when that state changes. While the building is BUILT it writes the stock of its
 * power-up as amount or amount/limit. SetBuildingType has to be called before Start, which maps
 * the type to its power-up, icon and inventory limit.
 */
using System.Text;
using UnityEngine;
using TMPro;

public class UIBuildingSignController : MonoBehaviour
{
    private const string k_iconName = "Icon";
    private const string k_textName = "Text";

    private VillageBuilding.Type m_buildingType;
    private InventoryItemType m_itemType = InventoryItemType.POWERUP_AIMLINE;
    /// <summary>
    /// Starting at NONE makes the first UpdateUI always apply a visibility state.
    /// </summary>
    private VillageBuilding.State m_currentBuildingState = VillageBuilding.State.NONE;

    private UISpriteSetter m_iconSetter;
    private TMP_Text m_text;
    private GameObject m_amountElement;
    private StringBuilder m_counterStringBuilder = new StringBuilder();
    private int m_limit = 1;

    void Awake()
    {
        FindReferences();
    }

    private void FindReferences()
    {
        Maybe<UISpriteSetter> icon = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_iconName);
        m_iconSetter = icon.GetValue();

        Maybe<TMP_Text> text = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_textName);
        m_text = text.GetValue();

        // The amount element is the text's parent object, hidden and shown as a whole.
        m_amountElement = m_text.transform.parent.gameObject;
    }

    void Start()
    {
        m_itemType = InventoryItemTypeUtils.GetPowerUpForBuilding(m_buildingType);
        m_iconSetter.SetSprite(InventoryItemTypeUtils.k_inventorySpriteKeys[(int)m_itemType]);
        m_limit = AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetLimit(m_itemType);

        UpdateUI();
    }

    void Update()
    {
        UpdateUI();
    }

    private void ChangeState(VillageBuilding.State in_state)
    {
        // Repeat calls return early, so SetActive runs only on transitions; NONE or TOTAL leave
        // visibility unchanged.
        if (m_currentBuildingState == in_state)
        {
            return;
        }

        m_currentBuildingState = in_state;

        // BUILT shares the UNLOCKED handling, so the stock counter is shown and the icon hidden.
        switch (m_currentBuildingState)
        {
            case VillageBuilding.State.LOCKED:
                {
                    OnLocked();
                    break;
                }
            case VillageBuilding.State.UNLOCKED:
            case VillageBuilding.State.BUILT:
                {
                    OnUnlocked();
                    break;
                }
        }
    }

    private void OnLocked()
    {
        m_iconSetter.gameObject.SetActive(true);
        m_amountElement.gameObject.SetActive(false);
    }

    private void OnUnlocked()
    {
        m_iconSetter.gameObject.SetActive(false);
        m_amountElement.gameObject.SetActive(true);
    }

    private void UpdateUI()
    {
        // Polled every frame, so state changes made elsewhere show up without a callback.
        VillageBuilding.State buildingState = SceneSingleton<VillageBuildingSystem>.GetInstance().GetBuildingState(m_buildingType);
        ChangeState(buildingState);

        if (m_currentBuildingState == VillageBuilding.State.BUILT)
        {
            int amount = AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(m_itemType);
            StringUtils.Clear(m_counterStringBuilder);
            m_counterStringBuilder.Append(amount.ToString());

            // A limit of int.MaxValue counts as unlimited and shows only the amount; an amount of
            // 2 with a limit of 3 reads 2/3.
            if (m_limit < int.MaxValue)
            {
                m_counterStringBuilder.AppendFormat("/{0}", m_limit);
            }

            m_text.text = m_counterStringBuilder.ToString();
        }
    }

    public void SetBuildingType(VillageBuilding.Type in_buildingType)
    {
        m_buildingType = in_buildingType;
    }
}
