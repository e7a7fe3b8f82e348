/*
 * Exposes friend data to the app by forwarding every call to one IFriendSystem, which the
 * constructor creates as the Hatch-backed implementation. Friend pairs a player id with the
 * Facebook user data it was matched from.
 */
using Rcs;

/// <summary>
/// Coordinates access to friend information for the app.
/// </summary>
public class FriendsManager
{
    /// <summary>
    /// Represents a player's friend.
    /// </summary>
    public class Friend
    {
        public Friend() { }

        public Friend(string in_hatchAccountId, FBUser in_user)
        {
            m_hatchAccountId = in_hatchAccountId;
            m_fbUser = in_user;
        }

        public string HatchAccountId
        {
            get { return m_hatchAccountId; }
        }

        public FBUser FacebookData
        {
            get { return m_fbUser; }
        }

        public FBUser m_fbUser;
        public string m_hatchAccountId;
    }

    // Fields.
    IFriendSystem m_friendSystemImpl;

    /// <summary>
    /// Constructor.
    /// </summary>
    public FriendsManager()
    {
        // Replacing this with FriendSystemMock switches every caller to the fixed sample friends,
        // since both implement IFriendSystem.
        m_friendSystemImpl = new FriendSystemHatch();
    }

    /// <summary>
    /// Caches the friends of a player.
    /// </summary>
    public void CacheFriends(ServiceSession in_session, System.Action in_completeDelegate)
    {
        m_friendSystemImpl.CacheFriends(in_session, in_completeDelegate);
    }

    public Friend[] GetFriends()
    {
        return m_friendSystemImpl.GetFriends();
    }

    public Maybe<Friend> GetFriend(string in_hatchAccountID)
    {
        return m_friendSystemImpl.GetFriend(in_hatchAccountID);
    }

    public string[] GetFriendIDs()
    {
        Friend[] friends = m_friendSystemImpl.GetFriends();
        // Ids come back in the same order as GetFriends, e.g. friends with ids "a" and "b" give
        // {"a", "b"}.
        return System.Array.ConvertAll<Friend, string>
        (
            friends,
            element => element.HatchAccountId
        );
    }
}
