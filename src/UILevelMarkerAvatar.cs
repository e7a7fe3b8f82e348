/// <summary>
/// Displays one avatar on a level marker. Awake caches the avatar image, its sprite setter and a
/// three-by-two table of star images. SetInfo then fills the picture, either from a downloaded
/// account avatar or from a named sprite, and lights the stars up to the given rank.
/// </summary>
public class UILevelMarkerAvatar : UnityEngine.MonoBehaviour
{
	private const string k_backgroundImageObject	= "Canvas/Image";
	private const string k_imageObject				= "Canvas/Image/AvatarMask/Avatar";
	private const string k_nameObject				= "Canvas/Name/Name";
	private const string k_rankObject				= "Canvas/Rank";

	private enum RankStates { ON, OFF, COUNT }
	
	private UnityEngine.UI.Image	m_avatarImage;
	private UISpriteSetter			m_avatarSpriteSetter;

	private readonly UnityEngine.Vector2 k_imagePivot = new UnityEngine.Vector2(0.5f, 0.5f);

	/// <summary>
	/// Indexed first by star (0..2) and then by RankStates ON or OFF; COUNT is not used as a slot.
	/// </summary>
	private UnityEngine.UI.Image[][] m_rankImages = new UnityEngine.UI.Image[3][];

	public UILevelMarkerAvatar()
	{
	}

	private void Awake()
	{
		m_avatarImage		= base.transform.FindChild(k_imageObject).GetComponent<UnityEngine.UI.Image>();
		m_avatarSpriteSetter = m_avatarImage.GetComponent<UISpriteSetter>();

		UnityEngine.Transform rankList = base.transform.FindChild(k_rankObject);

		for(int i = 0; i < 3; i++)
		{
			m_rankImages[i] = new UnityEngine.UI.Image[2];

			int currentCount = i+1;

			m_rankImages[i][(int) RankStates.ON]	= rankList.FindChild("Star" + currentCount).GetComponent<UnityEngine.UI.Image>();
			// The unlit image is a same-named child of the lit star object.
			m_rankImages[i][(int) RankStates.OFF]	= rankList.FindChild("Star" + currentCount + "/Star" + currentCount).GetComponent<UnityEngine.UI.Image>();
		}
	}

	public void SetInfo(string in_avatarImageName, int in_rank, FakeFriendDataSystem.AvatarType in_avatarType)
	{
		//We want to assign an image and a trophy rank
		switch(in_avatarType)
		{
			case FakeFriendDataSystem.AvatarType.FACEBOOK:
			{
				// Account avatars bypass the sprite setter, and the name argument is passed on as
				// an account ID.
				m_avatarSpriteSetter.enabled = false;
				TryAssignAvatarImage(in_avatarImageName);
				break;
			}
			case FakeFriendDataSystem.AvatarType.FAKE_LOOPER:
			{
				//Normal UI Avatar
				m_avatarSpriteSetter.enabled = true;
				m_avatarSpriteSetter.SetSprite(in_avatarImageName);
				break;
			}
			case FakeFriendDataSystem.AvatarType.FAKE_FOLLOWER:
			{
				//Normal UI Avatar
				m_avatarSpriteSetter.enabled = true;
				m_avatarSpriteSetter.SetSprite(in_avatarImageName);
				break;
			}
		}

		SetRank(in_rank);
	}

	private void SetRank(int in_rank)
	{
		// Only stars below in_rank change: rank 2 lights stars 1 and 2 and leaves star 3 as it
		// was, while rank 0 changes nothing.
		for (int i = 0; i < in_rank; i++)
		{
			m_rankImages[i][(int) RankStates.OFF].enabled = false;
			m_rankImages[i][(int) RankStates.ON].enabled = true;
		}
	}

	private void TryAssignAvatarImage(string in_accountID)
	{
		AppSingleton<AvatarSystem>.GetInstance().GetAvatar(in_accountID,(in_texture) =>
		{
			// A null texture on success keeps the current sprite; on failure the callback's
			// default texture is shown and the error is logged.
			if(in_texture != null)
			{
				m_avatarImage.sprite = UnityEngine.Sprite.Create(in_texture, new UnityEngine.Rect(0, 0, in_texture.width, in_texture.height), k_imagePivot);
			}
		}, (in_error, in_defaultTex) =>
		{
			m_avatarImage.sprite = UnityEngine.Sprite.Create(in_defaultTex, new UnityEngine.Rect(0, 0, in_defaultTex.width, in_defaultTex.height), k_imagePivot);
			LogUtils.ErrorLog("AsyncDownloadAvatar Failed: " + in_error);
		});
	}
}
