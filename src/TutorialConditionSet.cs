/// <summary>
/// Serializable holder for an array of tutorial conditions.
/// </summary>
[System.Serializable]
public class TutorialConditionSet
{
    public TutorialCondition[] Conditions;
}
