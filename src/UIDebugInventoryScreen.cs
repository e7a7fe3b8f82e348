/*
 * Builds a scrollable grid of debug buttons that add inventory items, with one row per inventory
 * item type and one button per increment size of 1, 10 and 100. Start loads the three prefabs and
 * creates a vertical group as the ScrollRect's content. It fills that group with a horizontal
 * group per type and configures each button through UIDebugInventoryButton. OnHide returns to the
 * main debug menu, resets the mystery box debug UI and unpauses, skipping any of those scene
 * systems that isn't present.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class UIDebugInventoryScreen : MonoBehaviour
{
    //----------------------------------------------------
    private const string k_debugInventoryFolderName = "Debug/Inventory/";
    private const string k_buttonPrefabName = k_debugInventoryFolderName + "Button";
    private const string k_horizontalGroupPrefabName = k_debugInventoryFolderName + "HorizontalGroup";
    private const string k_verticalGroupPrefabName = k_debugInventoryFolderName + "VerticalGroup";

    //----------------------------------------------------
    private const int k_buttonSize = 200;

    /// <summary>
    /// This order is the left-to-right order of the buttons in each row. Each value is both the
    /// button's text and the amount it adds.
    /// </summary>
    private readonly int[] m_incrementSizes = { 1, 10, 100 };

    //----------------------------------------------------
    private void Start()
    {
        GameObject horizontalCloneSource = AssetBundleLoaderSystem.LoadResource<GameObject>(k_horizontalGroupPrefabName, ".prefab");
        GameObject verticalCloneSource = AssetBundleLoaderSystem.LoadResource<GameObject>(k_verticalGroupPrefabName, ".prefab");
        GameObject btnCloneSource = AssetBundleLoaderSystem.LoadResource<GameObject>(k_buttonPrefabName, ".prefab");

        int numInventoryTypes = InventoryItemTypeUtils.GetNumberOfTypes();
        int numIncrementSizeTypes = m_incrementSizes.Length;

        //Initialise the vertically stacked group of STUFF
        GameObject verticalGroup = Instantiate(verticalCloneSource);
        Transform verticalTransform = verticalGroup.transform;
        RectTransform verticalRectTransform = verticalGroup.GetComponent<RectTransform>();
        verticalTransform.SetParent(transform, false);
        // Sibling index 1 puts the group second among this object's children, which decides its
        // draw order relative to the others.
        verticalTransform.SetSiblingIndex(1);
        // Sized to fit the grid. With 5 item types, 3 increments and 200-unit buttons, this is 600
        // wide and 1000 high, and the anchored position below is (600, -1000).
        verticalRectTransform.sizeDelta = new Vector2(numIncrementSizeTypes * k_buttonSize, numInventoryTypes * k_buttonSize);
        verticalRectTransform.anchoredPosition = new Vector2((float)numIncrementSizeTypes * k_buttonSize, -numInventoryTypes * k_buttonSize);

        // Making the vertical group the content is what lets the ScrollRect scroll the whole grid.
        GetComponent<ScrollRect>().content = verticalRectTransform;

        //Loop through the inventory types, make a horizontallyStacked group for each one     
        for( int inventoryTypeIndex = 0; inventoryTypeIndex < numInventoryTypes; ++inventoryTypeIndex )
        {
            //create a horizontal group prefab for the given inventory item type
            GameObject horizontalGroup = Instantiate(horizontalCloneSource);
            Transform horizontalTransform = horizontalGroup.transform;
            // Passing false keeps the prefab's local position, rotation and scale instead of
            // preserving its world placement under the new parent.
            horizontalTransform.SetParent(verticalTransform, false);

            //Put buttons in the horizontal group for each increment size type
            for(int buttonIndex = 0; buttonIndex < numIncrementSizeTypes; ++buttonIndex)
            {
                //create a button clone
                GameObject incrementButton = Instantiate(btnCloneSource);
                incrementButton.transform.SetParent(horizontalTransform, false);
                //update its text
                incrementButton.GetComponentInChildren<Text>().text = m_incrementSizes[buttonIndex].ToString();

                //set up the stuff to update its dat according to the UIDebugInventoryButton class
                UIDebugInventoryButton buttonController = incrementButton.GetComponentInChildren<UIDebugInventoryButton>();
                //...Desctructive cast here, a bit dodge, but we know the range is value
                buttonController.InventoryItemName = (InventoryItemType)inventoryTypeIndex;
                // Both properties are set before the listener is hooked up, and OnClick reads them
                // only when the button is pressed.
                buttonController.IncrementSize = m_incrementSizes[buttonIndex];
                buttonController.SetupButtonClickListener();
            }
        }
    }

    //----------------------------------------------------
    public void OnHide()
    {
        UIMapScreenDebugMenuController debugMenuController = SceneSingleton<UIMapScreenDebugMenuController>.GetInstance();
        if (debugMenuController != null)
        {
            debugMenuController.ShowMainDebugMenu();
        }

        if (SceneSingleton<MysteryBoxDebugUISystem>.GetInstance() != null)
        {
            SceneSingleton<MysteryBoxDebugUISystem>.GetInstance().ResetDebugUI();
        }

        PauseSystem pauseSystem = SceneSingleton<PauseSystem>.GetInstance();
        if (pauseSystem != null)
        {
            pauseSystem.Unpause();
        }
    }
}
