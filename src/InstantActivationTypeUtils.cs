/// <summary>
/// Maps the InstantActivationType enum to a string
/// </summary>
public static class InstantActivationTypeUtils
{
    private const string k_none = "None";

    /// <summary>
    /// Converts a string to its InstantActivationType eunm type
    /// </summary>
    public static InstantActivationType Convert(string in_type)
    {
        // Every input, including null or an unknown string, maps to NONE.
        switch (in_type)
        {
            case k_none:
                return InstantActivationType.NONE;
            default:
                //Default value
                return InstantActivationType.NONE;
        }
    }

    /// <summary>
    /// Converts this objects InstantActivationType into its string representation
    /// </summary>
    public static string Convert(this InstantActivationType in_type)
    {
        switch (in_type)
        {
            case InstantActivationType.NONE:
                return k_none;
        }

        // Every enum value, known or not, maps to "None".
        return k_none;
    }
}
