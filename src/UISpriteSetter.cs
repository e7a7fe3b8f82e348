using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Script to help manage sprite setting on images
/// </summary>
[RequireComponent(typeof(Image))]
public class UISpriteSetter : MonoBehaviour
{
	/// <summary>
	/// Key from the texture packer that maps to sprite to display. This is just the filename without extension
	/// </summary>
	[Tooltip("Key from the texture packer that maps to sprite to display. This is just the filename without extension")]
	public string m_spriteKey;

	/// <summary>
	/// Path relative to Resources and without extension of a UI atlas
	/// </summary>
	[Tooltip("Path relative to Resources and without extension of a UI atlas")]
	public string m_atlasFilePath;

	/// <summary>
	/// Whether to also set the image to native size when the sprite is set
	/// </summary>
	[Tooltip("Whether to also set the image to native size when the sprite is set")]
    public bool m_setNativeSize = false;
	
	private Image m_image;
	private bool m_initilaised;

	#region MonoBehaviour

	private void Awake()
	{
		// Guard lets Refresh call Awake safely before Unity has run it, or more than once.
		if ( !m_initilaised )
		{
			m_image = GetComponent<Image>();
            m_initilaised = true;
		}
	}

	/// <summary>
    /// Setup image
    /// </summary>
    private void Start()
    {
        Refresh();
    }
	
	#endregion

	#region API
	/// <summary>
    /// Update the image from the current atlas and sprite key
    /// </summary>
    public void Refresh()
    {
		// Load the atlas for the current scene
		UIAtlasResource atlasResource
			= AppSingleton<TaggedResourceLoadSystem>.GetInstance().LoadUIAtlas( m_atlasFilePath, SceneLoadSystem.GetCurrentSceneName() );

        // Ensures m_image is set when Refresh runs from SetSprite before this object's Awake.
        Awake();

		// Sprite key is the packed file name without extension, looked up in the atlas just
		// loaded.
		m_image.sprite = atlasResource.GetSprite( m_spriteKey );
		
		// Native size must follow the sprite assignment, since it sizes to the current sprite.
		if( m_setNativeSize )
			m_image.SetNativeSize();

        // A pivot setter on the same object is refreshed after the sprite and size change so its
        // pivot matches the new sprite.
        UIPivotSetter pivot = m_image.transform.GetComponent<UIPivotSetter>();

        if( pivot != null )
            pivot.Refresh();
	}

    /// <summary>
    /// Set the sprite on the image component
    /// </summary>
    /// <param name="in_spriteKey"></param>
    public void SetSprite( string in_spriteKey )
	{
		m_spriteKey = in_spriteKey;
		
		Refresh();
	}

	/// <summary>
    /// Set the atlas and sprite on the image component
    /// </summary>
    public void SetAtlasAndSprite( string in_atlasFilePath, string in_spriteKey )
	{
		// Both fields are set before Refresh so the load uses the new atlas with the new key.
		m_atlasFilePath = in_atlasFilePath;
        m_spriteKey = in_spriteKey;
		
		Refresh();
	}
	
	/// <summary>
    /// Toggle showing the sprite
    /// </summary>
    public void ShowSprite( bool in_show )
    {
        // Uses m_image, so calling before Awake or Refresh throws.
        m_image.enabled = in_show;
    }
	
	public void SetAlpha( float in_alpha )
	{
        // Keeps the current RGB and replaces only alpha.
        m_image.color = new Color( m_image.color.r, m_image.color.g, m_image.color.b, in_alpha );
    }
	
	#endregion
}
