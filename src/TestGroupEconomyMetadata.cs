/// <summary>
/// Reads one test group name, stored under testGroup.testGroup in versioned economy JSON, into a
/// static string. GetTestGroup returns an empty string until Load has run.
/// </summary>
public class TestGroupEconomyMetadata
{
    private class TestGroupMetaData
    {
        public TestGroupValue testGroup;
    }

    public struct TestGroupValue
    {
        public string testGroup;
    }

    const string k_testGroupsVersion = "1.0";
    const string k_testGroupsJsonMetaFilePath = "Economy/TestGroups"; //Metadata filename

    static string m_testGroupName = string.Empty;

    public static void Load()
    {
        // The doubled name follows the JSON nesting: an outer object field holding a struct with
        // its own field.
        m_testGroupName = EconomyDataUtils.LoadFile<TestGroupMetaData>(k_testGroupsJsonMetaFilePath, k_testGroupsVersion).GetValue().testGroup.testGroup;
    }

    public static string GetTestGroup()
    {
        return m_testGroupName;
    }
}
