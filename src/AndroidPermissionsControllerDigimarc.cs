/// <summary>
/// Digimarc listens for audio watermarks, so it needs the microphone.
/// </summary>
public class AndroidPermissionsControllerDigimarc : AndroidPermissionsControllerBase
{
	private static readonly string[] k_permissions = { "android.permission.RECORD_AUDIO" };

	protected override AndroidPermissionType GetPermissionType()
	{
		return AndroidPermissionType.DIGIMARC;
	}

	protected override string[] GetRequiredPermissions()
	{
		return k_permissions;
	}
}
