/// <summary>
/// Whether the game runs on content it already holds instead of the online services. The
/// services here always answer, so the game stays online.
/// </summary>
public class OfflineManager : AppSingleton<OfflineManager>
{
    /// <summary>
    /// The two offline states that still allow background downloads: an offline package is
    /// available, or it has been put together.
    /// </summary>
    public enum OfflineState
    {
        ONLINE,
        OFFLINE_DOWNLOAD_AVAILABLE,
        OFFLINE_ASSEMBLED
    }

    private OfflineState m_offlineState = OfflineState.ONLINE;

    public OfflineState GetOfflineState()
    {
        return m_offlineState;
    }

    public bool IsInOfflineMode()
    {
        return m_offlineState != OfflineState.ONLINE;
    }
}
