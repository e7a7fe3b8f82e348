/*
 * A debug screen that builds a scrollable grid the first time it is enabled while both the village
 * building and construction systems exist. The grid has one row per building type, and each row
 * holds a name label, a build button, a destroy button and a currency button, each tagged with
 * that row's type. Show and Hide go through the required HideableObject. Disabling the screen
 * resets the mystery box debug UI and unpauses the game when those systems are present, and OnHide
 * returns to the main map debug menu.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
[RequireComponent(typeof(HideableObject))]
public class UIDebugBuildingsScreen : MonoBehaviour
{
    private const string k_buttonPrefabName = "Debug/VillageBuildings/BuildingsButton";
    private const string k_buttonDestroyPrefabName = "Debug/VillageBuildings/BuildingsDestroyButton";
    private const string k_labelPrefabName = "Debug/VillageBuildings/BuildingsLabel";
    private const string k_horizontalGroupPrefabName = "Debug/VillageBuildings/BuildingsHorizontalGroup";
    private const string k_verticalGroupPrefabName = "Debug/VillageBuildings/BuildingsVerticalGroup";
    private const string k_buildButtonText = "Build";
    private const string k_destroyButtonText = "Destroy";
    private const string k_addCurrencyButtonText = "Powerup currency";

    /// <summary>
    /// Set once the grid is built. The grid is never rebuilt, so types added after that are not
    /// shown.
    /// </summary>
    private bool m_initialised = false;
    private HideableObject m_hideableObjectComponent = null;

    private void Awake()
    {
        m_hideableObjectComponent = GetComponent<HideableObject>();
    }

    private void OnEnable()
    {
        // If either system is missing, nothing is built and the check runs again on the next
        // enable.
        if (m_initialised == false && SceneSingleton<VillageBuildingSystem>.GetInstance() != null && SceneSingleton<VillageConstructionSystem>.GetInstance() != null)
        {
            GameObject horizontalGroupPrefab = Resources.Load<GameObject>(k_horizontalGroupPrefabName);
            GameObject verticalGroupPrefab = Resources.Load<GameObject>(k_verticalGroupPrefabName);
            GameObject buttonPrefab = Resources.Load<GameObject>(k_buttonPrefabName);
            GameObject buttonDestroyPrefab = Resources.Load<GameObject>(k_buttonDestroyPrefabName);
            GameObject labelPrefab = Resources.Load<GameObject>(k_labelPrefabName);

            VillageBuilding.Type[] buildingTypes = VillageBuilding.GetAllTypes();
            int numBuildingTypes = buildingTypes.Length;
            int numElementsPerLine = numBuildingTypes + 1;

            Vector2 horizontalItemRect = buttonPrefab.GetComponent<RectTransform>().sizeDelta;
            Vector2 labelItemRect = labelPrefab.GetComponent<RectTransform>().sizeDelta;
            // Width is the label width plus one button width for each type plus one more. Height
            // is the label height plus one button height per type. With 5 types, 100x40 buttons
            // and a 150x30 label, the result is 750x230.
            Vector2 contentRectVector = new Vector2(labelItemRect.x + (numElementsPerLine * horizontalItemRect.x), labelItemRect.y + (numBuildingTypes * horizontalItemRect.y));

            // vertical group
            GameObject verticalGroupGameObject = Instantiate(verticalGroupPrefab);
            verticalGroupGameObject.transform.SetParent(this.transform, false);
            verticalGroupGameObject.transform.SetSiblingIndex(1); // must be rendered after 'button horizontal scroll' button, or not visible
            RectTransform contentRect = verticalGroupGameObject.GetComponent<RectTransform>();
            contentRect.sizeDelta = contentRectVector;
            // Anchored at (width, -height), which is (750, -230) in the example above.
            contentRect.anchoredPosition = new Vector2(contentRectVector.x, -contentRectVector.y);
            // Makes the vertical group the content that the ScrollRect scrolls.
            GetComponent<ScrollRect>().content = contentRect;

            for (int educationToyIndex = 0; educationToyIndex < numBuildingTypes; educationToyIndex++)
            {
                //horizontal group
                GameObject activityGroupGameObject = Instantiate(horizontalGroupPrefab);
                // Passing false to SetParent keeps the prefab's local layout values instead of
                // preserving its world position.
                activityGroupGameObject.transform.SetParent(verticalGroupGameObject.transform, false);

                // label
                GameObject buildingNameLabelGameObject = Instantiate(labelPrefab);
                buildingNameLabelGameObject.transform.SetParent(activityGroupGameObject.transform, false);
                buildingNameLabelGameObject.GetComponentInChildren<Text>().text = buildingTypes[educationToyIndex].ToString();

                // buton building create
                GameObject spawnPowerUpButtonGameObject = Instantiate(buttonPrefab);
                spawnPowerUpButtonGameObject.transform.SetParent(activityGroupGameObject.transform, false);
                spawnPowerUpButtonGameObject.GetComponentInChildren<Text>().text = k_buildButtonText;
                spawnPowerUpButtonGameObject.GetComponent<UIDebugBuildingsButton>().BuildingType = buildingTypes[educationToyIndex];

                // buton building destroy
                spawnPowerUpButtonGameObject = Instantiate(buttonDestroyPrefab);
                spawnPowerUpButtonGameObject.transform.SetParent(activityGroupGameObject.transform, false);
                spawnPowerUpButtonGameObject.GetComponentInChildren<Text>().text = k_destroyButtonText;
                spawnPowerUpButtonGameObject.GetComponent<UIDebugBuildingsDestroyButton>().BuildingType = buildingTypes[educationToyIndex];

                // button add to powerup currency
                GameObject addCurrencyButtonGameObject = Instantiate(buttonPrefab);
                addCurrencyButtonGameObject.transform.SetParent(activityGroupGameObject.transform, false);
                addCurrencyButtonGameObject.GetComponentInChildren<Text>().text = k_addCurrencyButtonText;
                addCurrencyButtonGameObject.GetComponent<UIDebugBuildingsButton>().BuildingType = buildingTypes[educationToyIndex];
            }

            m_initialised = true;
        }
    }

    public void Show()
    {
        // Uses the component cached in Awake, which RequireComponent guarantees is present.
        m_hideableObjectComponent.Show();
    } 

    public void Hide()
    {
        m_hideableObjectComponent.Hide();
    }

    private void OnDisable()
    {
        // Either scene singleton may be absent, so each is null-checked before use.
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
    
    public void OnHide()
    {
        UIMapScreenDebugMenuController mapDebugFlyout = SceneSingleton<UIMapScreenDebugMenuController>.GetInstance();

        if (mapDebugFlyout != null)
        {
            // Hands control back to the main debug menu when this screen hides, if that menu
            // exists in the scene.
            mapDebugFlyout.ShowMainDebugMenu();
        }
    }
}
