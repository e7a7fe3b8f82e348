/*
 * Owns a small render texture and a disabled camera. On request, that camera copies another
 * camera's settings and renders one frame into the texture. The texture and a blur material are
 * then placed on RawImages. The culling mask is captured from the main camera at startup and on
 * each level load. EnableBlurring only raises OnBlurEnable.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class BlurSystem : AppSingleton<BlurSystem>
{
	/// <summary>
	/// The empty default handler lets EnableBlurring raise the event without a null check.
	/// </summary>
	public event Action<bool> OnBlurEnable = delegate(bool a) { };

	private const int k_blurTexWidth = 15;
	private const int k_blurTexHeight = 27;
	private RenderTexture m_blurryTexture;
	private Camera m_camera;
	private Material m_material;
	private string k_blurMaterialName = "BlurMaterial";

	private int m_cullingMask;

	RenderTextureFormat m_rtFormat = RenderTextureFormat.RGB565; 
	
	public override void OnAwake()
	{
		// Falls back through the other formats; if none is supported, RGB565 stays.
		if( !SystemInfo.SupportsRenderTextureFormat( m_rtFormat ) )
		{
			if( SystemInfo.SupportsRenderTextureFormat( RenderTextureFormat.ARGB1555 ) )
			{
				m_rtFormat = RenderTextureFormat.ARGB1555;
			} 
			else if( SystemInfo.SupportsRenderTextureFormat( RenderTextureFormat.ARGB32 ) )
			{
				m_rtFormat = RenderTextureFormat.ARGB32;
			}
			else if(SystemInfo.SupportsRenderTextureFormat( RenderTextureFormat.Default ) )
			{
				m_rtFormat = RenderTextureFormat.Default;
			}
		}

		m_blurryTexture = new RenderTexture( k_blurTexWidth, k_blurTexHeight, 16, m_rtFormat );
		GameObject blurCamObj = new GameObject( "BlurSystemCamera" );
		m_camera = blurCamObj.AddComponent<Camera>();
		// Kept disabled, so it renders only when Render is called.
		m_camera.enabled = false;
		m_camera.targetTexture = m_blurryTexture;
		m_camera.transform.SetParent( transform );

		m_material = AssetBundleLoaderSystem.LoadResource<Material>( k_blurMaterialName, ".mat" );

		SetupCullingMask( );
	}

	private void OnLevelWasLoaded( int level )
	{
		SetupCullingMask( );
	}

	public void SetupCullingMask()
	{
		if( Camera.main != null )
		{
			m_cullingMask = Camera.main.cullingMask;
		}
	}

	public void RenderCameraToRenderTexture( Camera in_camera = null )
	{
		if( in_camera == null )
		{
			in_camera = Camera.main;
		}

		m_camera.CopyFrom( in_camera );
		// CopyFrom overwrites the culling mask and target with the source camera's, so both are
		// set again afterwards.
		m_camera.cullingMask = m_cullingMask;
		m_camera.targetTexture = m_blurryTexture;
		m_camera.Render();
	}

	public void PlaceBlurryTextureOnRawImage( RawImage in_image )
	{
		in_image.color = new Color( 1.0f, 1.0f, 1.0f, 0.0f );
		in_image.material = m_material;
		in_image.texture = m_blurryTexture;
	}

	public void EnableBlurring( bool in_enabled )
	{
		OnBlurEnable( in_enabled );
	}
}
