/*
 * Answers every avatar request synchronously with the default texture, whatever the account id;
 * the failure delegate is never called.
 */
using UnityEngine;

public class AvatarSystemMock : IAvatarSystem
{
    private Texture2D m_defaultTexture;

    public AvatarSystemMock()
    { }

    public void Init(AvatarSystem in_avatarSystem)
    {
        m_defaultTexture = AssetBundleLoaderSystem.LoadResource<Texture2D>("Art/DefaultAvatar/IconFBGeneric", ".png");
    }

    public void GetAvatar(string in_accountID, AvatarSystem.DownloadedDelegate in_successEvent, AvatarSystem.FailedDelegate in_failEvent)
    {
        in_successEvent(m_defaultTexture);
    }
}
