/// <summary>
/// Zappar scans images through the camera.
/// </summary>
public class AndroidPermissionsControllerZappar : AndroidPermissionsControllerBase
{
	private static readonly string[] k_permissions = { "android.permission.CAMERA" };

	protected override AndroidPermissionType GetPermissionType()
	{
		return AndroidPermissionType.ZAPPAR;
	}

	protected override string[] GetRequiredPermissions()
	{
		return k_permissions;
	}
}
