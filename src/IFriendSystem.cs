/*
 * Friend cache filled from an Rcs session, with lookup of the whole list or of one friend by
 * account ID as a Maybe.
 */
using Rcs;

public interface IFriendSystem
{
	void CacheFriends( Rcs.ServiceSession in_session, System.Action in_completeDelegate );

	FriendsManager.Friend[] GetFriends();
	Maybe<FriendsManager.Friend> GetFriend( string in_hatchAccountID );
}
