/*
 * Drives a building's call-to-action overlay, choosing each frame between a collect button and a
 * countdown bar. Init must run first: it places the canvas, finds the children and hides both.
 * Update asks VillageBuildingSystem whether the building is ready. When it is, the button is shown
 * with the building's power-up icon and a click collects; otherwise the progress bar shows the
 * time left and the fraction done. Button setup happens only when its visibility flips, so the
 * icon and click action are not reset every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICallToActionController : MonoBehaviour
{
    private const string k_actionIcon = "ActionIcon";
    private const string k_actionButton = "CallToActionButton";
    private const string k_actionProgress = "ProgressBar";

    private Button m_callActionButton;
    private UISpriteSetter m_iconSpriteSetter;
    private VillageBuilding.Type m_buildingType;
    private UIProgressBar m_progressBar;
    
    /// <summary>
    /// Starts as a no-op, so a click before the building is ready does nothing.
    /// </summary>
    private System.Action m_onClickAction = () => { };

    public void Init(VillageBuilding.Type in_buildingType)
    {
        // Raises the overlay by half its own height; for example, a rect 200 high sits at y = 100.
        transform.localPosition = new Vector3(0.0f, GetComponent<RectTransform>().sizeDelta.y * 0.5f, 0.0f);

        GetComponent<Canvas>().worldCamera = Camera.main;

        Maybe<UISpriteSetter> spriteSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_actionIcon);
        m_iconSpriteSetter = spriteSetter.GetValue();

        Maybe<Button> actionButton = GameObjectUtils.FindComponentFromChildObject<Button>(gameObject, k_actionButton);
        m_callActionButton = actionButton.GetValue();

        Maybe<UIProgressBar> progressBarInstance = GameObjectUtils.FindComponentFromChildObject<UIProgressBar>(gameObject, k_actionProgress);
        m_progressBar = progressBarInstance.GetValue();

        m_buildingType = in_buildingType;

        m_callActionButton.gameObject.SetActive(false);

        m_onClickAction = () => { };

        m_progressBar.gameObject.SetActive(false);
    }

    void Update()
    {
        bool isReadyToCollect = SceneSingleton<VillageBuildingSystem>.GetInstance().IsBuildingReadyToCollect(m_buildingType);

        UpdateCallToAction(isReadyToCollect);
        UpdateProgressBar(!isReadyToCollect);
    }

    private void UpdateCallToAction(bool in_enable)
    {
        if (in_enable)
        {
            if (!m_callActionButton.gameObject.activeSelf)
            {
                m_callActionButton.gameObject.SetActive(true);

                InventoryItemType inventoryType = InventoryItemTypeUtils.GetPowerUpForBuilding(m_buildingType);
                SetIconSprite(InventoryItemTypeUtils.k_inventorySpriteKeys[(int)inventoryType]);

                m_onClickAction = CollectBuildingType;
            }

        }
        else
        {
            if (m_callActionButton.gameObject.activeSelf)
            {
                m_callActionButton.gameObject.SetActive(false);

                // Clearing the action along with the button keeps a stale click from collecting.
                m_onClickAction = () => { };
            }
        }
    }

    private void UpdateProgressBar(bool in_enable)
    {
        if (in_enable)
        {
            if (!m_progressBar.gameObject.activeSelf)
            {
                m_progressBar.gameObject.SetActive(true);
            }

            System.TimeSpan elapsedTime = SceneSingleton<VillageBuildingSystem>.GetInstance().GetBuildingAbsoluteElapsedTime(m_buildingType);
            int buildingGenerationTime = SceneSingleton<VillageBuildingSystem>.GetInstance().GetBuildingGenerationTime(m_buildingType);
            System.TimeSpan generationTimeSpan = new System.TimeSpan(0, buildingGenerationTime, 0);

            // Remaining time is the full generation time minus elapsed time: with 60 minutes and
            // 15 elapsed, 45 minutes are shown and progress is 15/60 = 0.25.
            System.TimeSpan millisecondsLeft = generationTimeSpan - elapsedTime;
            m_progressBar.SetText(StringUtils.GetFormattedTimeStringWithFidelity(millisecondsLeft.TotalSeconds, 2));

            // Elapsed time already counts minutes skipped with tokens, so the bar and text jump
            // forward once tokens are spent.
            m_progressBar.SetProgress((float)elapsedTime.TotalMinutes / buildingGenerationTime);
        }
        else
        {
            if (m_progressBar.gameObject.activeSelf)
            {
                m_progressBar.gameObject.SetActive(false);
            }
        }
    }

    private void CollectBuildingType()
    {
        bool hasAddedReward = SceneSingleton<VillageBuildingSystem>.GetInstance().Collect(m_buildingType);

        // Collect also returns false when the building is not ready or the inventory refuses the
        // item; both cases show the same localised one-button box.
        if (!hasAddedReward)
        {
            var msgBoxSystem = AppSingleton<MessageBoxSystem>.GetInstance();
            var localisationSystem = AppSingleton<LocalisationSystem>.GetInstance();
            msgBoxSystem.RequestOneButtonMessageBox(localisationSystem.GetLocalisedText("NO_INVENTORY_SPACE_POWER_UP"), localisationSystem.GetLocalisedText("BUTTON_OKAY"));
        }
    }

    public void SetIconSprite(string in_spriteKey)
    {
        m_iconSpriteSetter.SetSprite(in_spriteKey);
    }

    /// <summary>
    /// An action set here is replaced the next time the button's visibility flips.
    /// </summary>
    public void SetOnClickAction(System.Action in_action)
    {
        m_onClickAction = in_action;
    }

    public void OnClickActionButton()
    {
        m_onClickAction();
    }
}
