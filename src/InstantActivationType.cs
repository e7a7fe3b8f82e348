/// <summary>
/// Enum with a single member, NONE, whose value is 0.
/// </summary>
public enum InstantActivationType
{
	NONE
}
