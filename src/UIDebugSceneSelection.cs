using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Creates a scroll view of buttons, for selecting different scenes.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class UIDebugSceneSelection : MonoBehaviour
{
    /// <summary>
    /// The name of the folder that holds the two prefabs required for this UI to work.
    /// </summary>
    private const string k_debugSceneSelectionFolderName = "Debug/SceneSelection/";
    /// <summary>
    /// The name of the button prefab, which is instances for every level that can be loaded.
    /// </summary>
    public const string k_buttonPrefabName = k_debugSceneSelectionFolderName + "SceneButton";
    /// <summary>
    /// The name of the vertical group, which is an image that auto formats it's children vertically.
    /// </summary>
    public const string k_verticalGroupPrefabName = k_debugSceneSelectionFolderName + "VerticalSceneButtonGroup";

    /// <summary>
    /// The size of every button in the list.
    /// </summary>
    private const int k_buttonSize = 100;
    
    
    private void Start()
    {
        LevelsListSystem levelsListSystem = AppSingleton<LevelsListSystem>.GetInstance();
        List<LevelsListSystem.LevelInfo> levelsList = new List<LevelsListSystem.LevelInfo>();
        
        List<string> islandsList = levelsListSystem.GetIslandsList(LevelsListSystem.IslandType.SAGA_MAP_ISLAND);
        // Saga map islands come first, then test islands, though the sort below reorders them.
        islandsList.AddRange(levelsListSystem.GetIslandsList(LevelsListSystem.IslandType.TEST_ISLAND));

        for (int i = 0; i < islandsList.Count; i++)
        {
            List<LevelsListSystem.LevelInfo> islandLevels = new List<LevelsListSystem.LevelInfo>(levelsListSystem.GetReadOnlyLevelsList(islandsList[i]));

            // Levels typed MISSING get no button.
            islandLevels.RemoveAll(item => item.LevelType == LevelsListSystem.LevelType.MISSING);
            levelsList.AddRange(islandLevels);
        }
        
        // Levels sort by island name joined to level name, ordinal and ignoring case. Island "A"
        // with level "B2" sorts as "AB2".
        levelsList.Sort((x, y) => string.Compare(x.IslandName+x.LevelName, y.IslandName+y.LevelName, System.StringComparison.OrdinalIgnoreCase));
        
        GameObject verticalGroupPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>(UIDebugSceneSelection.k_verticalGroupPrefabName);
        GameObject buttonPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>(UIDebugSceneSelection.k_buttonPrefabName);

        GameObject verticalGroup = Object.Instantiate(verticalGroupPrefab);
        Transform verticalGroupTransform = verticalGroup.transform;
        RectTransform verticalGroupRect = verticalGroup.GetComponent<RectTransform>();

        // Passing false keeps the prefab's local layout instead of its world position.
        verticalGroupTransform.SetParent(transform, false);
        // Sibling index 1 places the group just after the first child of this object.
        verticalGroupTransform.SetSiblingIndex(1);

        // Content height is the level count times 100, so 40 levels give a height of 4000.
        verticalGroupRect.sizeDelta = new Vector2(1, levelsList.Count * k_buttonSize);
        // The content is offset down by the same height, so 40 levels start at -4000.
        verticalGroupRect.anchoredPosition = new Vector2(0, -levelsList.Count * k_buttonSize);
        GetComponent<ScrollRect>().content = verticalGroupRect;
        
        AddLevelButtons(levelsList, buttonPrefab, verticalGroupTransform);
    }

    /// <summary>
    /// Adds a list of level buttons to a vertical group, taking a prefab to make the buttons from.
    /// </summary>
    /// <param name="in_levelsList">The list of levels to make the buttons from.</param>
    /// <param name="in_buttonPrefab">The button prefab to use for the buttons.</param>
    /// <param name="in_verticalGroupTransform">The transform of the vertical group gameObject.</param>
    private void AddLevelButtons(List<LevelsListSystem.LevelInfo> in_levelsList, GameObject in_buttonPrefab, Transform in_verticalGroupTransform)
    {
        for (int i = 0; i < in_levelsList.Count; i++)
        {
            GameObject newButton = Instantiate(in_buttonPrefab);
            
            newButton.transform.SetParent(in_verticalGroupTransform, false);

            // The label shows island and level, but only the level name is passed on to load.
            newButton.GetComponentInChildren<Text>().text = in_levelsList[i].IslandName + "_" + in_levelsList[i].LevelName;
            
            UIDebugStartLevelButton button = newButton.GetComponent<UIDebugStartLevelButton>();
            button.SceneName = in_levelsList[i].LevelName;
            // The listener is set up after SceneName is assigned, so the click uses this level.
            button.SetupButtonClickListener();
        }
    }
    
    public void OnHide()
    {
        // Closing returns to the main map debug menu and unpauses. Each step is skipped when its
        // system is absent.
        var mapDebugMenuController = SceneSingleton<UIMapScreenDebugMenuController>.GetInstance();
        if(mapDebugMenuController != null)
        {
            mapDebugMenuController.ShowMainDebugMenu();
        }

        var pauseSystem = SceneSingleton<PauseSystem>.GetInstance();
		if(pauseSystem != null)
        {
		    pauseSystem.Unpause();
        }
    }
}
