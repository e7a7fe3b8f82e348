/*
 * Fills a scrollable reward list by clearing the child scroll populator, loading the icon prefab,
 * and then instantiating, adding and initialising one icon per dictionary entry. The populator is
 * found in Awake, so InitRewards and ClearExistingContent need Awake to have run.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIRewardPanelController : MonoBehaviour
{
    private const string k_contentPanelName = "RewardContentPanel";
    private const string k_prefabResourcePath = "SocialChallenge/RewardIcon";

    private UIScrollPopulator m_scrollPopulator;

    void Awake()
    {
        FindReferences();
    }

    private void FindReferences()
    {
        Maybe<UIScrollPopulator> childScrollPopulator = GameObjectUtils.FindComponentFromChildObject<UIScrollPopulator>(gameObject, k_contentPanelName);
        m_scrollPopulator = childScrollPopulator.GetValue();
    }

    public void ClearExistingContent()
    {
        m_scrollPopulator.Clear();
    }

    public void InitRewards(Dictionary<InventoryItemType, int> in_rewards)
    {
        ClearExistingContent();

        // The prefab is loaded once, before the loop, and each entry gets its own instance of it.
        GameObject iconPrefabAsset = AssetBundleLoaderSystem.LoadResource<GameObject>(k_prefabResourcePath, ".prefab");
        foreach (var reward in in_rewards)
        {
            GameObject iconPrefab = Instantiate<GameObject>(iconPrefabAsset);
            m_scrollPopulator.AddItem(iconPrefab);

            // Start has not yet run on the new instance, so Init finds its own child references.
            UIRewardIconController iconController = iconPrefab.GetComponent<UIRewardIconController>();
            iconController.Init(reward.Key, reward.Value);
        }
    }
}
