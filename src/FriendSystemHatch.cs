/*
 * Builds the list of Facebook friends who also have a Hatch player id, and keeps it both in memory
 * and in a JSON file in persistent storage. CacheFriends first reloads that file. It then asks the
 * Facebook Graph API for friends, maps their Facebook ids to player ids through the session's
 * FindPlayers, and saves the matches. GetFriends and GetFriend only read the in-memory cache, so
 * they return whatever the last load or save left there. Each branch of CacheFriends ends by
 * calling the completion delegate once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rcs;

///<summary>
/// Concrete version of the FriendSystem that retrieves the player's Facebook friends who also play the game.
///</summary>
public class FriendSystemHatch : IFriendSystem
{
    /// <summary>
    /// Serialised whole to the cache file; a fresh instance holds no friends and an expiry of
    /// DateTime.MinValue.
    /// </summary>
    private class FriendCache
    {
        public DateTime m_cacheExpiryDate = DateTime.MinValue;
        public FriendsManager.Friend[] m_friends = new FriendsManager.Friend[0];
    }

    // Fields.
    private FriendCache m_cache = new FriendCache();
    private const string k_cacheFile = "FriendCache.json";
    private const int k_friendCacheExpiryDurationHours = 3;

    /// <summary>
    /// Caches the friends of a player.
    /// </summary>
    public void CacheFriends(ServiceSession in_session, Action in_completeDelegate)
    {
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            // Loading before the request means callers still see the stored list when the request
            // returns no friends or the lookup fails, since those paths never overwrite the cache.
            LoadFromCache();

            Facebook.Unity.FB.API("me/friends?fields=name,picture.width(128).height(128)", Facebook.Unity.HttpMethod.GET,
            in_friendsResult =>
            {
                List<FBUser> users = FBUtils.ParseFBUsers(in_friendsResult);

                // With no Facebook friends, no player lookup is made and the loaded cache stays as
                // it was.
                if(users.Count == 0)
                {
                    in_completeDelegate();
                    return;
                }

                StringList fbIds = new StringList(users.Count);
                foreach (FBUser user in users)
                {
                    fbIds.Add(user.FacebookId);
                }

                // Now we have the FB Ids of our fb friends - acquire the hatch id's that map to the facebook id's.
                in_session.FindPlayers(Session.IdType.FacebookId, fbIds, 
                in_hatchPlayers =>
                {
                    // Keep only the friends that are in the hatch player set, i.e. those who play our game.
                    List<FriendsManager.Friend> friends = new List<FriendsManager.Friend>(users.Count);

                    foreach (FBUser user in users)
                    {
                        OtherPlayer hatchPlayer;
                        // Facebook friends without a matching player id are dropped, so the saved
                        // list can be shorter than users.
                        if (in_hatchPlayers.TryGetValue(user.FacebookId, out hatchPlayer))
                        {
                            friends.Add(new FriendsManager.Friend(hatchPlayer.GetPlayerId(), user));
                        }
                    }

                    SaveToCache(friends);
                    in_completeDelegate();
                },
                in_errorCode =>
                {
                    LogUtils.WarningLog("FriendSystemHatch::CachePlayers::FindPlayers Error: " + in_errorCode.ToString());
                    in_completeDelegate();
                }); ///~FindPlayers
            },
            null); ///~FB.API
        }
        else
        {
            in_completeDelegate();
        }
    }

    public FriendsManager.Friend[] GetFriends()
    {
        return m_cache.m_friends;
    }

    public Maybe<FriendsManager.Friend> GetFriend(string in_hatchAccountID)
    {
        if (m_cache.m_friends.Length == 0)
        {
            return Maybe<FriendsManager.Friend>.None();
        }

        FriendsManager.Friend friend = m_cache.m_friends.FirstOrDefault(f => f.HatchAccountId == in_hatchAccountID);
        return friend.ToMaybe();
    }

    private void SaveToCache(List<FriendsManager.Friend> in_friends)
    {
        // Memory is updated before the file write, so the in-memory list is current even when
        // serialisation yields an empty string and nothing is written.
        m_cache.m_friends = in_friends.ToArray();
        // Expiry is local time three hours ahead, e.g. saving at 10:00 stores 13:00.
        m_cache.m_cacheExpiryDate = DateTime.Now.AddHours(k_friendCacheExpiryDurationHours);

        string buffer = JsonUtils.SerialiseDataToJson(m_cache, false);
        if (!string.IsNullOrEmpty(buffer))
        {
            TextFileUtils.SaveToFile(buffer, k_cacheFile, TextFileUtils.Location.PERSISTENT);
        }
    }

    private void LoadFromCache()
    {
        if (TextFileUtils.DoesFileExist(k_cacheFile, TextFileUtils.Location.PERSISTENT))
        {
            string loadedFile = TextFileUtils.ReadFromFile(k_cacheFile, TextFileUtils.Location.PERSISTENT);
            Maybe<FriendCache> maybeData = JsonUtils.ParseJsonFileFromBuffer<FriendCache>(loadedFile);

            if (maybeData.HasValue())
            {
                // A file that fails to parse leaves the current cache untouched.
                m_cache = maybeData.GetValue();
            }
        }
    }
}
