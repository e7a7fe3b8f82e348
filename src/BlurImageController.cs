/*
 * Fades a child RawImage that shows the blurred snapshot. ShowBlur tells BlurSystem about the
 * change, and when showing it renders a fresh snapshot and starts a fade-in. Update then moves
 * alpha toward the target each frame, using unscaled time, and deactivates the image once a
 * fade-out ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class BlurImageController : MonoBehaviour
{
	public const float k_fadeTime = 0.6f;

	private RawImage m_backingImage;

	/// <summary>
	/// The order matters: FADE_OUT is 0 and FADE_IN is 1, and Update casts them to float to use as
	/// alpha targets.
	/// </summary>
	private enum FadeStatus
	{
		FADE_OUT,
		FADE_IN,
		NONE,
		TOTAL
	}
	private FadeStatus m_currentFadeStatus = FadeStatus.NONE;

	private void Awake()
	{
		m_backingImage = GetComponentInChildren<RawImage>();

		m_backingImage.color = new Color( 1.0f, 1.0f, 1.0f, 0.0f );
		m_backingImage.gameObject.SetActive( false );
	}

    private void Start()
    {
        // Set up static blur texture
        BlurSystem blurSystem = AppSingleton<BlurSystem>.GetInstance();
        blurSystem.PlaceBlurryTextureOnRawImage( m_backingImage );
    }

	public void SetActiveButInvisible()
	{ 
		m_backingImage.gameObject.SetActive( true );
		m_backingImage.color = new Color( 1.0f, 1.0f, 1.0f, 0.0f );
	}

	public void ShowBlur( bool in_show )
	{
		BlurSystem blurSystem = AppSingleton<BlurSystem>.GetInstance();
		blurSystem.EnableBlurring( in_show );

		if( in_show )
		{
			m_backingImage.gameObject.SetActive( true );
			blurSystem.RenderCameraToRenderTexture( );

			m_currentFadeStatus = FadeStatus.FADE_IN;
		}
		else
		{
			m_currentFadeStatus = FadeStatus.FADE_OUT;
		}
	}

	private void FadeUpdate( float in_target, float in_fadeTime, Action in_completionDelegate = null )
	{
		Color color = m_backingImage.color;

		float delta = in_target - color.a;
		// The step is capped at the remaining distance, so alpha lands exactly on the target and
		// the equality check below succeeds. A 0.03 s frame moves alpha 0.05, so a full fade takes
		// about 12 frames.
		float maxDelta = Mathf.Min( Time.getDeltaTime( Time.Channel.GAME_UNSCALED ) / in_fadeTime, Mathf.Abs( delta ) );
		maxDelta *= ( delta > 0 ) ? 1 : -1;

		color.a += maxDelta;
		m_backingImage.color = color;

		if( color.a == in_target )
		{
			m_currentFadeStatus = FadeStatus.NONE;

			if( in_completionDelegate != null )
			{
				in_completionDelegate();
			}
		}
	}

	private void Update()
	{
		if( m_currentFadeStatus != FadeStatus.NONE )
		{
			Action fadeComplete = null;
			if( m_currentFadeStatus == FadeStatus.FADE_OUT )
			{
                // Only a fade-out hides the object, once alpha reaches 0.
                fadeComplete = () =>
                {
                    m_backingImage.gameObject.SetActive( false );
                };
			}

			FadeUpdate( ( float )m_currentFadeStatus, k_fadeTime, fadeComplete );
		}
	}

}
