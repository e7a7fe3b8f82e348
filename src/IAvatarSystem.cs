/*
 * Avatar lookup: Init takes an AvatarSystem, and GetAvatar fetches by account ID through a
 * downloaded callback or a failed callback.
 */
using UnityEngine;

using Rcs;

public interface IAvatarSystem
{
	void Init( AvatarSystem in_avatarSystem );
	void GetAvatar( string in_accountID, AvatarSystem.DownloadedDelegate in_event, AvatarSystem.FailedDelegate in_failEvent );
}
