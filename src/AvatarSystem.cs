/*
 * Singleton entry point for account avatars: GetAvatar forwards to an AvatarSystemHatch created in
 * Start, which answers with a texture or with an error plus a default texture.
 */
using System;
using UnityEngine;

public class AvatarSystem : AppSingleton<AvatarSystem>
{
    public delegate void DownloadedDelegate(Texture2D in_texture);
    /// <summary>
    /// Failure still hands over a texture, the default avatar loaded by the implementation.
    /// </summary>
    public delegate void FailedDelegate(string in_error, Texture2D in_defaultTexture);

    public const int k_avatarDimensions = 30;

    private IAvatarSystem m_avatarSystemImpl;

    /// <summary>
    /// Cache record per account holding the local file path, its timestamp and whether its download
    /// is WAITING, DOWNLOADED or FAILED; only the state changes after construction.
    /// </summary>
    public class Avatar
    {
        public enum AvatarDownloadState
        {
            WAITING,
            DOWNLOADED,
            FAILED
        };

        public Avatar(DateTime in_storedTime, string in_localPath, AvatarDownloadState in_downloadState)
        {
            m_storedTime = in_storedTime;
            m_localPath = in_localPath;
            m_downloadState = in_downloadState;
        }

        public DateTime GetStoredTime()
        {
            return m_storedTime;
        }

        public string GetLocalPath()
        {
            return m_localPath;
        }

        public AvatarDownloadState GetDownloadState()
        {
            return m_downloadState;
        }

        public void SetDownloadedState(AvatarDownloadState in_downloadState)
        {
            m_downloadState = in_downloadState;
        }

        private DateTime            m_storedTime;
        private string              m_localPath;
        private AvatarDownloadState m_downloadState;
    }

    private void Start()
    {
        m_avatarSystemImpl = new AvatarSystemHatch();
        m_avatarSystemImpl.Init(this);
    }

    public void GetAvatar(string in_accountID, DownloadedDelegate in_event, FailedDelegate in_failEvent)
    {
        m_avatarSystemImpl.GetAvatar(in_accountID, in_event, in_failEvent);
    }
}
