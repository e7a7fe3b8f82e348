using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Rescale text to fit in it's rect dynamically
/// </summary>
[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(Text))]
public class UITextFitter : MonoBehaviour
{
	public enum FontSizeBanding
	{
		TINY,
		SMALL,
        MEDIUM,
		LARGE,
		XLARGE,
		/// <summary>
		/// TOTAL is a count, not a band; k_fontSizes has no entry for it, so selecting it throws
		/// out of range.
		/// </summary>
		TOTAL
	}

	/// <summary>
	/// Determines the base font size banding which will be used before scaling
	/// </summary>
	[Tooltip("Determines the base font size banding which will be used before scaling")]
	public FontSizeBanding m_fontSizeBanding;

	/// <summary>
	/// Permitted variance of the calced scale from 1. Smaller is better (generally)
	/// </summary>
	private const float k_acceptableScaleVariance = 2.0f;
	
	private RectTransform m_rectTransform;
	private Text m_text;
	
	/// <summary>
	/// One base size per band in enum order, e.g. MEDIUM maps to 25.
	/// </summary>
	private readonly int[] k_fontSizes = new int[]{ 2, 10, 25, 60, 100 };
	
	private string m_cachedContents = string.Empty;

	private void Start()
	{
		m_rectTransform = GetComponent<RectTransform>();
		m_text = GetComponent<Text>();
	}
	
	private void Update()
	{
		// Refits only when the text changes, not every frame.
		if( m_cachedContents != m_text.text )
		{
			m_cachedContents = m_text.text;
			FitForFontSize( k_fontSizes[(int)m_fontSizeBanding] );
		}
	}
	
	private void FitForFontSize( int in_fontSize )
    {
        Vector2 textDimensions = Vector2.zero;

        Font font = m_text.font;

        m_text.fontSize = in_fontSize;
		// Glyphs must be in the font texture before GetCharacterInfo returns valid metrics.
		font.RequestCharactersInTexture( m_cachedContents, in_fontSize );

		// For each character add it's width to get the total width if rendered in a single line
        CharacterInfo characterInfo;

        // Sums advances as one line with no wrapping; height is the tallest glyph.
        for( int i = 0; i < m_cachedContents.Length; ++i )
        {
            char character = m_cachedContents[i];	
			font.GetCharacterInfo( character, out characterInfo, in_fontSize );
			textDimensions.x += characterInfo.advance;

            if( characterInfo.glyphHeight > textDimensions.y ) textDimensions.y = characterInfo.glyphHeight;
        }

        // Kick out if string is zero width
        if( textDimensions.x <= 0 || textDimensions.y <= 0 )
		{
			// Empty or whitespace-only text gets zero scale, hiding it.
			m_rectTransform.localScale = Vector3.zero;
			return;
		}

		// Work out which way we need to scale (to make sure it fits)
		float scaleFactorIfWidthConstrained = m_rectTransform.rect.width / textDimensions.x;
		// Worked example: rect 200x50, text 400x40 gives width factor 0.5; 40*0.5=20<50, so width
		// limits and scale is 0.5.
		bool isHeightConstrained = textDimensions.y * scaleFactorIfWidthConstrained < m_rectTransform.rect.height;
		float scaleFactor = isHeightConstrained ? scaleFactorIfWidthConstrained : m_rectTransform.rect.height / textDimensions.y;

		// With variance 2, warnings fire only above scale 3; the lower test needs scale below -1,
		// which cannot occur for positive sizes.
		if( scaleFactor > 1.0f + k_acceptableScaleVariance )
        {
			// Warn in the console because you are using a font banding too small and it may appear stretched
			LogUtils.WarningLog( string.Format( "{0}::FitForFontSize - Gameobject {1} is using a font banding too small and may appear stretched", GetType(), gameObject.name ) );
        }
        else if( scaleFactor < 1.0f - k_acceptableScaleVariance )
        {
			// Warn in the console because you are using a font banding too large and it may appear compressed
			LogUtils.WarningLog( string.Format( "{0}::FitForFontSize - Gameobject {1} is using a font banding too large and may appear compressed", GetType(), gameObject.name ) );
        }

		m_rectTransform.localScale = Vector3.one * scaleFactor;
	}
}
