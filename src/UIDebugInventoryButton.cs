/*
 * Drives one debug inventory button. Assigning InventoryItemName sets its sprite and spawns a
 * decorative ray beside it, and IncrementSize sets how many items a click adds.
 * SetupButtonClickListener hooks up OnClick, which adds that many items of that type to
 * PlayerInventory's storage.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class UIDebugInventoryButton : MonoBehaviour
{
    private int m_incrementSize;
    private InventoryItemType m_inventoryType;

    //----------------------------------------------------
    public InventoryItemType InventoryItemName
    {
        private get
        {
            return m_inventoryType;
        }
        set
        {
            UISpriteSetter setter = GetComponent<UISpriteSetter>();
            if ( setter != null )
            {
                // The enum's int value indexes the sprite-key table, so every InventoryItemType
                // must fall within that array.
                setter.SetSprite(InventoryItemTypeUtils.k_inventorySpriteKeys[ (int)value ]);
            }

            GameObject laserRayPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>("PowerUps/GodRay", ".prefab");
            Transform parentBtnGroup = this.transform.parent;
            // Each assignment creates a new ray. As the first sibling under the button's parent it
            // is drawn behind the buttons, at half scale, and it is active only for power-up buff
            // types.
            GameObject laserRayGO = Instantiate(laserRayPrefab, transform.position, transform.rotation);
            laserRayGO.transform.SetParent(parentBtnGroup);
            laserRayGO.transform.SetAsFirstSibling();
            laserRayGO.transform.localScale *= 0.5f;
            laserRayGO.SetActive(InventoryItemTypeUtils.IsPowerUpBuffType(value));

            m_inventoryType = value;
        }
    }
    
    //----------------------------------------------------
    public int IncrementSize
    {
        private get
        {
            return m_incrementSize;
        }
        set
        {
            m_incrementSize = value;
        }
    }

    //----------------------------------------------------
    public void SetupButtonClickListener()
    {
        // Each call adds another listener, so calling this twice makes one click add the increment
        // twice.
        GetComponent<Button>().onClick.AddListener( OnClick );
        
    }
    
    //----------------------------------------------------
    private void OnClick()
    {
        AppSingleton<PlayerInventory>.GetInstance().GetStorage().AddItem( InventoryItemName, IncrementSize );
    }
}
