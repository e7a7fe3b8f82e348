[System.Serializable]
public class TutorialCondition
{
    /// <summary>
    /// The test and target are free-form strings matched by whatever evaluates the condition.
    /// </summary>
    public string Test;        // test to perform
    public string Target;      // target to run test against
    public bool Equal;        // equal condition
    public bool GreaterThan;  // greater than condition
    public bool LessThan;     // less than condition
    public bool Negate;       // negate test
    public bool BoolValue;    // expected bool value
    public int IntValue;      // expected int value
    public float FloatValue;   // expected float value
}

public class TutorialConditionEvaluator
{
    private static bool EvaluateCondition(TutorialCondition in_condition)
    {
        // Every condition passes whatever its fields say.
        return true;
    }
}
