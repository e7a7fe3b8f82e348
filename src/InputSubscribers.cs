/// <summary>
/// The named input subscribers. InputSystem hands pointer events to subscribers from the highest
/// priority down, stopping after a blocking one, and the back button to the highest only.
/// </summary>
public static class InputSubscribers
{
	public class Desc
	{
		private readonly string m_name;
		private readonly int m_priority;
		private readonly bool m_blocksLower;

		public Desc(string in_name, int in_priority, bool in_blocksLower)
		{
			m_name = in_name;
			m_priority = in_priority;
			m_blocksLower = in_blocksLower;
		}

		public string Name { get { return m_name; } }
		public int Priority { get { return m_priority; } }
		public bool BlocksLower { get { return m_blocksLower; } }
	}

	// Pointer subscribers. Darkening blocks everything beneath it while a tutorial darkens the screen.
	public static readonly Desc k_darkening = new Desc("Darkening", 100, true);
	public static readonly Desc k_selecting = new Desc("Selecting", 40, false);
	public static readonly Desc k_launchable = new Desc("Launchable", 30, false);
	public static readonly Desc k_panning = new Desc("Panning", 20, false);

	// Back button subscribers, topmost layer first.
	public static readonly Desc k_UIMessageBox = new Desc("UIMessageBox", 40, true);
	public static readonly Desc k_popup = new Desc("Popup", 30, true);
	public static readonly Desc k_UIPanel = new Desc("UIPanel", 20, true);
	public static readonly Desc k_UIScene = new Desc("UIScene", 10, true);
}
