/*
 * Supplies five fixed sample friends without using the network or the session, behind the same
 * IFriendSystem calls as the Facebook-backed version.
 */
using System;
using System.Linq;
using Rcs;

///<summary>
/// Concrete version of the FriendSystem that provides a fixed set of test friends.
///</summary>
public class FriendSystemMock : IFriendSystem
{
    private FriendsManager.Friend[] m_friends;

    /// <summary>
    /// Caches the friends of a player.
    /// </summary>
    public void CacheFriends(ServiceSession in_session, Action in_completeDelegate)
    {
        string[] names =
        {
            "Alex Sample",
            "Blake Sample",
            "Casey Sample",
            "Drew Sample",
            "Emery Sample"
        };

        m_friends = new FriendsManager.Friend[5];
        for(int i = 0; i < names.Length; ++i)
        {
            // The index serves as both the player id and the Facebook id, e.g. the third entry
            // gets "2"; the third FBUser argument is empty.
            m_friends[i] = new FriendsManager.Friend(i.ToString(), new FBUser(i.ToString(), names[i], string.Empty));
        }         

        // Completion runs synchronously, before CacheFriends returns.
        in_completeDelegate();
    }

    public FriendsManager.Friend[] GetFriends()
    {
        // Returns null until CacheFriends has run.
        return m_friends;
    }

    public Maybe<FriendsManager.Friend> GetFriend(string in_hatchAccountID)
    {
        if (m_friends.Length == 0)
        {
            return Maybe<FriendsManager.Friend>.None();
        }

        FriendsManager.Friend friend = m_friends.FirstOrDefault(f => f.HatchAccountId == in_hatchAccountID);
        return friend.ToMaybe();
    }
}
