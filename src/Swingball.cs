/// <summary>
/// Adds nothing of its own to Launchable.
/// </summary>
public class Swingball : Launchable
{
}
