/// <summary>
/// Holds one player's standing in a social challenge: identity, owner and fake flags, a score per
/// level, the last played level and time, social rank and a display score, all exposed through
/// plain get/set properties.
/// </summary>
public class SocialChallengeParticipant
{
    private bool m_isOwner;
    private bool m_isFakeParticipant;
    private bool m_isInLevel;

    private string m_hatchID;
    private string m_displayName;

    private int[] m_levelScores;
    /// <summary>
    /// Stays -1 until a level index is set through CurrentLevelIndex.
    /// </summary>
    private int m_lastPlayedLevelIndex = -1;
    private long m_lastPlayedEpoch;
    /// <summary>
    /// Defaults to 1 under both constructors unless in_rank is given.
    /// </summary>
    private int m_socialRank = 1;
    private int m_displayScore;


    /// <summary>
    /// Leaves LevelScores null; only the other constructor allocates it.
    /// </summary>
    public SocialChallengeParticipant()
    {

    }

	public SocialChallengeParticipant(string in_hatchID, string in_displayName, int in_levelCount, int in_rank = 1, bool in_isOwner = false, bool in_isFakeParticipant = false)
	{
		m_hatchID = in_hatchID;
		m_displayName = in_displayName;
		m_isOwner = in_isOwner;
        m_isFakeParticipant = in_isFakeParticipant;
		m_socialRank = in_rank;
        m_displayScore = 0;

        // Stamped at creation with the server time as a Unix timestamp.
        m_lastPlayedEpoch = AppSingleton<ServerTime>.GetInstance().GetServerTimeUnixStamp();

        m_levelScores = new int[in_levelCount];
        for (int i = 0; i < m_levelScores.Length; i++)
        {
            m_levelScores[i] = 0;
        }
	}

    public string HatchID
    {
        get { return m_hatchID; }
        set { m_hatchID = value; }
    }

    public string DisplayName
    {
        get { return m_displayName; }
        set { m_displayName = value; }
    }

    public bool IsOwner
    {
        get { return m_isOwner; }
        set { m_isOwner = value; }
    }

    public bool IsFakeAccount
    {
        get { return m_isFakeParticipant; }
        set { m_isFakeParticipant = value; }
    }

    /// <summary>
    /// Returns the array itself, so writes through it change this participant's scores.
    /// </summary>
    public int[] LevelScores
    {
        get { return m_levelScores; }
        set { m_levelScores = value; }
    }

    public int CurrentLevelIndex
    {
        get { return m_lastPlayedLevelIndex; }
        set { m_lastPlayedLevelIndex = value; }
    }

    public bool IsInLevel
    {
        get { return m_isInLevel; }
        set { m_isInLevel = value; }
    }

    public long LastPlayedEpoch
    {
        get { return m_lastPlayedEpoch; }
        set { m_lastPlayedEpoch = value; }
    }

    public int SocialRank
    {
        get { return m_socialRank; }
        set { m_socialRank = value; }
    }

    public int DisplayScore
    {
        get { return m_displayScore; }
        set { m_displayScore = value; }
    }
}
