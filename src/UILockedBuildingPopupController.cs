/*
 * Animates a popup that names a building and the level that unlocks it. ShowMessage scales the
 * container up or down with DOTween. Once the scale finishes, it starts or stops a countdown that
 * Update runs on the app time channel, and reaching zero hides the popup again.
 * TogglePopupDisplayState flips between the two states, and InitBuiling sets the building and
 * fills both texts.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class UILockedBuildingPopupController : MonoBehaviour
{
    public enum DisplayState
    {
        HIDDEN = 0,
        SHOW
    }

    private const string k_nameTextGoName = "NameText";
    private const string k_levelTextGoName = "LevelText";
    private const string k_containerGOName = "ContainerImage";

    private const float k_displayTime = 2.0f;
    private const float k_scaleTime = 0.2f;

    private DisplayState m_currDisplayState;
    /// <summary>
    /// Seconds left before the popup hides itself; zero or below means no countdown is running.
    /// </summary>
    private float m_currDisplayTime = 0;

    private Transform m_messageContainer;
    private TMP_Text m_buildingNameText;
    private TMP_Text m_levelUnlockedText;

    private VillageBuilding.Type m_buildingType;

    private void Awake()
    {
        FindRefs();
        // Starting hidden also sets the display state that the first toggle reads.
        ShowMessage(DisplayState.HIDDEN);
    }

    private void FindRefs()
    {
        Maybe<TMP_Text> nameText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_nameTextGoName);
        m_buildingNameText = nameText.GetValue();

        nameText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_levelTextGoName);
        m_levelUnlockedText = nameText.GetValue();

        Maybe<GameObject> container = GameObjectUtils.FindChildByName(gameObject, k_containerGOName);
        m_messageContainer = container.GetValue().transform;
    }

    private void Update()
    {
        if (m_currDisplayTime > 0.0f)
        {
            m_currDisplayTime -= Time.getDeltaTime(Time.Channel.APP);

            if (m_currDisplayTime <= 0)
            {
                ShowMessage(DisplayState.HIDDEN);
            }
        }
    }

    public void ShowMessage(DisplayState in_displayState)
    {
        float scaleValue;
        float displayTime;
        // Killing without completing drops the earlier tween's OnComplete, so its timer value is
        // never applied.
        m_messageContainer.DOKill(false);

        switch (in_displayState)
        {
            case DisplayState.HIDDEN:
            default:
                scaleValue = 0.0f;
                // A value of -1 stops Update from counting down while the popup is hidden.
                displayTime = -1;
                break;
            case DisplayState.SHOW:
                scaleValue = 1.0f;
                displayTime = k_displayTime;
                break;
        }

        m_messageContainer.DOScale(scaleValue, k_scaleTime).OnComplete(() =>
        {
            m_buildingNameText.SetAllDirty();
            m_levelUnlockedText.SetAllDirty();
            // The countdown starts only after the scale ends, so a shown popup stays fully open
            // for 2 seconds after a 0.2 second scale-in.
            m_currDisplayTime = displayTime;
        });

        // The state is set at once rather than on completion, so toggling mid-animation heads to
        // the other target state.
        m_currDisplayState = in_displayState;
    }

    /// <summary>
    /// Only switches the GameObject on or off; the scale state is left as it was.
    /// </summary>
    public void ShowPopup(bool in_show)
    {
        gameObject.SetActive(in_show);
    }

    public void TogglePopupDisplayState()
    {
        DisplayState newState;
        switch (m_currDisplayState)
        {
            case DisplayState.HIDDEN:
                {
                    newState = DisplayState.SHOW;
                    break;
                }
            case DisplayState.SHOW:
                {
                    newState = DisplayState.HIDDEN;
                    break;
                }
            default:
                {
                    newState = DisplayState.HIDDEN;
                    break;
                }
        }

        ShowMessage(newState);
    }

    public void InitBuiling(VillageBuilding.Type in_buildingType)
    {
        m_buildingType = in_buildingType;
        RefreshText();
    }

    public void RefreshText()
    {
        string buildingName = VillageUtils.GetBuildingNameFromType(m_buildingType);
        int levelUnlock = BuildingsEconomyMetadata.GetUnlockLevel(m_buildingType);

        string levelText = AppSingleton<LocalisationSystem>.GetInstance().GetLevelNumText(levelUnlock);

        m_buildingNameText.text = buildingName;
        m_levelUnlockedText.text = levelText;
    }
}
