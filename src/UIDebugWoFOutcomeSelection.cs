using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Debug list with one button per Wheel of Fortune outcome. A press forces that outcome for the
/// next spin, then runs the additional click action.
/// </summary>
public class UIDebugWoFOutcomeSelection : MonoBehaviour
{
    private Action m_additionalClickAction = () => { };

    /// <summary>
    /// With in_allOutcomes false only the outcomes that the level's wheel can land on are listed.
    /// </summary>
    public void Initialise(string in_levelName, bool in_allOutcomes)
    {
        WoFOutcome.OutcomeType[] outcomes = (WoFOutcome.OutcomeType[])Enum.GetValues(typeof(WoFOutcome.OutcomeType));
        if (!in_allOutcomes)
        {
            LevelsListSystem.LevelInfo levelInfo = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(in_levelName);
            outcomes = AppSingleton<WoFDataSystem>.GetInstance().GetAvailableOutcomes(levelInfo).m_types.Distinct().ToArray();
        }

        // The scene selection's button prefab is reused: a label and a Button.
        GameObject buttonPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>(UIDebugSceneSelection.k_buttonPrefabName, ".prefab");
        for (int i = 0; i < outcomes.Length; i++)
        {
            WoFOutcome.OutcomeType outcome = outcomes[i];
            GameObject button = Instantiate(buttonPrefab);
            button.transform.SetParent(transform, false);
            button.GetComponentInChildren<Text>().text = outcome.ToString();
            button.GetComponent<Button>().onClick.AddListener(() => OnOutcomePressed(outcome));
        }
    }

    public void SetAdditionalClickAction(Action in_action)
    {
        m_additionalClickAction = in_action;
    }

    private void OnOutcomePressed(WoFOutcome.OutcomeType in_outcome)
    {
        WoFDataSystem.Command command = new WoFDataSystem.Command();
        command.ForceOutcome = in_outcome.ToString();
        AppSingleton<WoFDataSystem>.GetInstance().ExecuteCommand(command);
        m_additionalClickAction();
    }
}
