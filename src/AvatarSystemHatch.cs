/*
 * Caches avatar images as .bmp files under persistentDataPath and serves them as textures, tracked
 * by account id in m_avatars. GetAvatar first lets DownloadAvatar find a URL (the local user's own
 * or a friend's Facebook one), record a WAITING entry and, when the file is missing or too old,
 * start AsyncDownloadAvatar; otherwise the entry is marked DOWNLOADED at once. AsyncGetAvatar then
 * polls each frame until the state leaves WAITING and loads the file from disk. All coroutines run
 * on the AvatarSystem passed to Init.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Avatar = AvatarSystem.Avatar;

public class AvatarSystemHatch : IAvatarSystem
{
    /// <summary>
    /// Entries are never removed; only a FAILED entry is rebuilt on a later request.
    /// </summary>
    private Dictionary<string, Avatar> m_avatars = new Dictionary<string, Avatar>();
    private Texture2D m_defaultTexture;
    private AvatarSystem m_avatarSystem;
    private const int k_avatarCachePeriodMinutes = 43829;  //how many minutes should pass before we redownload an avatar
    private const string k_imageExtension = ".bmp";
    public const string k_defaultAvatarResourcePath = "Art/DefaultAvatar/IconFBGeneric";

    public AvatarSystemHatch()
    { }

    public void Init(AvatarSystem in_avatarSystem)
    {
        m_avatarSystem = in_avatarSystem;
        m_defaultTexture = AssetBundleLoaderSystem.LoadResource<Texture2D>(k_defaultAvatarResourcePath, ".png");
    }

    private void DownloadAvatar(string in_accountID)
    {
        // WAITING and DOWNLOADED entries are reused, so repeated requests share one download.
        if (!m_avatars.ContainsKey(in_accountID) || m_avatars[in_accountID].GetDownloadState() == Avatar.AvatarDownloadState.FAILED)
        {
            string avatarURL = string.Empty;

            if (AppSingleton<LocalUserSystem>.GetInstance().GetAccountId().GetValue() == in_accountID)
            {
                avatarURL = AppSingleton<LocalUserSystem>.GetInstance().GetAvatarURL().GetValueOrDefault(string.Empty);
            }
            else
            {
                Maybe<FriendsManager.Friend> friend = AppSingleton<LocalUserSystem>.GetInstance().GetFriendsManager().GetFriend(in_accountID);

                if (friend.HasValue())
                {
                    avatarURL = friend.GetValue().FacebookData.AvatarUrl;
                }
            }

            // Without a URL m_avatars is left untouched, so GetAvatar then starts nothing and
            // neither delegate is called.
            if (string.IsNullOrEmpty(avatarURL))
            {
                return;
            }

            string localPath = Application.persistentDataPath + "/" + in_accountID + k_imageExtension;

            bool localFileExists = File.Exists(localPath);
            // A missing file gets today's date, making its age zero; the !localFileExists check
            // then forces the download.
            DateTime localFileDate = localFileExists ? File.GetLastWriteTime(localPath) : DateTime.Today;

            //add a download in flight
            Avatar avatar = new Avatar(localFileDate, localPath, Avatar.AvatarDownloadState.WAITING);
            m_avatars[in_accountID] = avatar;

            // Age is measured from midnight today, not the current time: a file written at 09:00
            // yesterday is 900 minutes old, and one written earlier today has a negative age and
            // is kept.
            long ticks = DateTime.Today.Ticks - localFileDate.Ticks;
            TimeSpan daysOld = new TimeSpan(ticks);

            //check if we need to download a fresh file
            if (!localFileExists || daysOld.TotalMinutes > k_avatarCachePeriodMinutes)
            {
                m_avatarSystem.StartCoroutine(AsyncDownloadAvatar(in_accountID, localPath, avatarURL));
            }
            else
            {
                m_avatars[in_accountID].SetDownloadedState(Avatar.AvatarDownloadState.DOWNLOADED);
            }
        }
    }

    public void GetAvatar(string in_accountID, AvatarSystem.DownloadedDelegate in_event, AvatarSystem.FailedDelegate in_failEvent)
    {
        if (string.IsNullOrEmpty(in_accountID))
        {
            in_failEvent("Invalid Account ID", m_defaultTexture);
            return;
        }

        DownloadAvatar(in_accountID);

        // An entry still FAILED after DownloadAvatar had no URL to retry with, and no delegate is
        // called.
        if (m_avatars.ContainsKey(in_accountID) && m_avatars[in_accountID].GetDownloadState() != Avatar.AvatarDownloadState.FAILED)
        {
            m_avatarSystem.StartCoroutine(AsyncGetAvatar(in_accountID, in_event, in_failEvent));
        }
    }

    private IEnumerator AsyncGetAvatar(string in_accountID, AvatarSystem.DownloadedDelegate in_event, AvatarSystem.FailedDelegate in_failEvent)
    {
        if (string.IsNullOrEmpty(in_accountID) || !m_avatars.ContainsKey(in_accountID))
        {
            in_failEvent("Invalid Account ID", m_defaultTexture);
            yield break;
        }

        //wait till the avatar is downloaded
        while (m_avatars[in_accountID].GetDownloadState() == Avatar.AvatarDownloadState.WAITING)
        {
            yield return null;
        }

        WWW www = new WWW("file://" + m_avatars[in_accountID].GetLocalPath());

        yield return www;

        if (www.error != null)
        {
            in_failEvent(www.error + " Path: file://" + m_avatars[in_accountID].GetLocalPath(), m_defaultTexture);
            yield break;
        }

        // trigger the callback if success
        in_event(www.texture);
        www.Dispose();
    }

    private IEnumerator AsyncDownloadAvatar(string in_accountID, string in_localPath, string in_URL)
    {
        if (string.IsNullOrEmpty(in_URL))
        {
            LogUtils.ErrorLog("Invalid URL, Failed:  AccountID: " + in_accountID);
            m_avatars[in_accountID].SetDownloadedState(Avatar.AvatarDownloadState.FAILED);
            yield break;
        }

        WWW www = new WWW(in_URL);

        yield return www;

        if (www.error != null)
        {
            m_avatars[in_accountID].SetDownloadedState(Avatar.AvatarDownloadState.FAILED);
            LogUtils.ErrorLog("AsyncDownloadAvatar Failed: " + www.error + " URL: " + in_URL);
            yield break;
        }

        // The whole response is written in one call, replacing any older file; a write exception
        // is logged and marks the entry FAILED instead of DOWNLOADED.
        byte[] writeArray = www.bytes;

        int bufferSize = 4096;
        FileMode fileMode = FileMode.Create;
        FileAccess fileAccess = FileAccess.ReadWrite;
        FileShare fileShare = FileShare.None;

        bool written = false;
        try
        {
            using (FileStream fStream = new FileStream(in_localPath, fileMode, fileAccess, fileShare, bufferSize, true))
            {
                fStream.Write(writeArray, 0, writeArray.Length);
            }
            written = true;
        }
        catch (Exception e)
        {
            LogUtils.ErrorLog("AsyncDownloadAvatar write Failed: " + e.Message + " Path: " + in_localPath);
        }

        m_avatars[in_accountID].SetDownloadedState(written ? Avatar.AvatarDownloadState.DOWNLOADED : Avatar.AvatarDownloadState.FAILED);

        www.Dispose();
    }
}
