/*
 * Composes the darkened frame from the camera it sits on. When active, each other eligible camera
 * gets culling mask 0 and renders into a shared scene texture. In OnPreRender each camera briefly
 * gets back its mask and is rendered by hand. The scene texture is then blitted through a material
 * that reads the stencil bit written by DarkeningController and takes DarkeningSystem's current
 * colour. The blit goes into an output texture shown on a child quad, and the dialogue camera
 * draws on top. CameraState entries keep each camera's original settings so deactivation can put
 * them back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(Camera))]
public class PostProcessController : MonoBehaviour
{
    /// <summary>
    /// Shared with DarkeningController: both sides use mask 128, so only the top stencil bit is
    /// written and read; 255 sets it and 0 clears it.
    /// </summary>
    public static readonly float k_darkenStencilID          = 0.0f;
    public static readonly float k_highlightStencilID       = 255.0f;
    public static readonly float k_stencilMask              = 128.0f;

    private static readonly string k_materialPath = "PostProcess/PostProcessColorStencil";
    private static readonly string k_quadName =     "Quad";

    private Camera m_postProcessCamera;
    private Camera m_dialogueCamera;
    private RenderTexture m_renderTexture;
    private RenderTexture m_postProcessTexture;
    private Material m_postProcessMaterial;

    /// <summary>
    /// Holds one camera's original culling mask and target texture. Each Set saves the original
    /// only when nothing is saved yet, so a second call cannot replace it with the temporary value.
    /// Each Restore does nothing unless a value was saved.
    /// </summary>
    private class CameraState
    {
        private Camera m_camera;
        private bool m_cullingMaskSet;
        private int m_oldCullingMask;
        private bool m_targetTextureChanged;
        private RenderTexture m_oldRenderTarget;

        public CameraState(Camera in_camera)
        {
            m_camera = in_camera;
        }

        public void SetCullingMask(in int in_newCullingMask)
        {
            if (m_camera != null && !m_cullingMaskSet)
            {
                m_oldCullingMask = m_camera.cullingMask;
                m_camera.cullingMask = in_newCullingMask;
                m_cullingMaskSet = true;
            }
        }

        public void RestoreOriginalCullingMask()
        {
            if (m_camera != null && m_cullingMaskSet)
            {
                m_camera.cullingMask = m_oldCullingMask;
                m_oldCullingMask = 0;
                m_cullingMaskSet = false;
            }
        }

        public void SetRenderTarget(in RenderTexture in_newRenderTexture)
        {
            if (m_camera != null && !m_targetTextureChanged)
            {
                m_oldRenderTarget = m_camera.targetTexture;
                m_camera.targetTexture = in_newRenderTexture;
                m_targetTextureChanged = true;
            }
        }

        public void RestoreOriginalRenderTarget()
        {
            if (m_camera != null && m_targetTextureChanged)
            {
                m_camera.targetTexture = m_oldRenderTarget;
                m_oldRenderTarget = null;
                m_targetTextureChanged = false;
            }
        }

        public void Render()
        {
            // Disabled cameras are skipped.
            if (m_camera != null && m_camera.enabled)
            {
                m_camera.Render();
            }
        }
    }

    private List<CameraState> m_cameraStates = new List<CameraState>();

    private void Awake()
    {
        m_postProcessCamera = GetComponent<Camera>();
        // An orthographic size of 1 makes the view two units tall.
        m_postProcessCamera.orthographic = true;
        m_postProcessCamera.orthographicSize = 1f;
        m_postProcessCamera.enabled = false;

        Material material = AssetBundleLoaderSystem.LoadResource<Material>(k_materialPath, ".mat");
        m_postProcessMaterial = Instantiate(material);
        m_postProcessMaterial.SetFloat("_Stencil", k_highlightStencilID);
        m_postProcessMaterial.SetFloat("_StencilReadMask", k_stencilMask);

        // Both textures are sized to the screen at Awake and have a 24-bit depth buffer, which in
        // Unity includes the stencil bits the blit reads.
        m_renderTexture = RenderTexture.GetTemporary(Screen.width, Screen.height, 24, RenderTextureFormat.Default, RenderTextureReadWrite.Default);
        m_postProcessTexture = RenderTexture.GetTemporary(Screen.width, Screen.height, 24, RenderTextureFormat.Default, RenderTextureReadWrite.Default);

        Maybe<GameObject> result = GameObjectUtils.FindChildByName(gameObject, k_quadName);
        GameObject quad = result.GetValue();
        // Fills the view exactly: height 2 × 1 = 2 units and width aspect × 2, for example 3.56 ×
        // 2 on a 16:9 screen.
        quad.transform.localScale = new Vector3(m_postProcessCamera.aspect * m_postProcessCamera.orthographicSize * 2.0f, m_postProcessCamera.orthographicSize * 2.0f, 1.0f);

        Material quadMaterial = quad.GetComponent<Renderer>().sharedMaterial;
        quadMaterial.SetTexture("_MainTex", m_postProcessTexture);
    }

    private void OnDestroy()
    {
        RenderTexture.ReleaseTemporary(m_renderTexture);
        RenderTexture.ReleaseTemporary(m_postProcessTexture);
        m_postProcessMaterial = null;
    }

    /// <summary>
    /// Activation restores any earlier camera states first, so calling it again while active
    /// re-scans the cameras without saving redirected values as originals or duplicating entries.
    /// Camera.allCameras lists only enabled cameras. The dialogue camera is sent to the output
    /// texture and disabled, so it is drawn only by the manual render in OnPreRender; deactivation
    /// reverses this.
    /// </summary>
    public void Activate(bool in_enable)
    {
        if(in_enable)
        {
            if(!m_postProcessCamera.enabled)
            {
                m_postProcessCamera.enabled = true;
            }

            RestoreCameraStates();

            Camera[] cameras = Camera.allCameras;
            for (int i = 0; i < cameras.Length; i++)
            {
                if(!LayerUtils.IsSameLayer(LayerConstant.POST_PROCESS_CAMERA, cameras[i].gameObject.layer) &&
                    !LayerUtils.IsSameLayer(LayerConstant.DIALOGUE, cameras[i].gameObject.layer) &&
                    !LayerUtils.IsSameLayer(LayerConstant.REFLECTION_CAMERA, cameras[i].gameObject.layer))
                {
                    CameraState cameraState = new CameraState(cameras[i]);
                    // Mask 0 makes the camera's own scheduled render draw nothing; its real output
                    // comes from the manual render in OnPreRender.
                    cameraState.SetCullingMask(0);
                    cameraState.SetRenderTarget(m_renderTexture);
                    m_cameraStates.Add(cameraState);
                }
                else if(LayerUtils.IsSameLayer(LayerConstant.DIALOGUE, cameras[i].gameObject.layer))
                {
                    SetDialogueCamera(cameras[i]);
                }
            }
        }
        else
        {
            if(m_postProcessCamera.enabled)
            {
                RestoreCameraStates();
                m_postProcessCamera.enabled = false;
                if(m_dialogueCamera != null)
                {
                    SetDialogueCamera();
                }
            }
        }
    }

    private void RestoreCameraStates()
    {
        for (int i = 0; i < m_cameraStates.Count; i++)
        {
            m_cameraStates[i].RestoreOriginalCullingMask();
            m_cameraStates[i].RestoreOriginalRenderTarget();
        }

        m_cameraStates.Clear();
    }

    /// <summary>
    /// With a camera, takes it over; with no argument, hands the stored one back to the screen and
    /// forgets it, so that path needs m_dialogueCamera set.
    /// </summary>
    private void SetDialogueCamera(Camera in_camera = null)
    {
        if(in_camera != null)
        {
            m_dialogueCamera = in_camera;
            m_dialogueCamera.targetTexture = m_postProcessTexture;
            m_dialogueCamera.enabled = false;
        }
        else
        {
            m_dialogueCamera.targetTexture = null;
            m_dialogueCamera.enabled = true;
            m_dialogueCamera = null;
        }
    }

    private void OnPreRender()
    {
        for (int i = 0; i < m_cameraStates.Count; i++)
        {
            if(m_cameraStates[i] != null)
            {
                // The mask is restored only for the manual render and zeroed again before the
                // camera's automatic render.
                m_cameraStates[i].RestoreOriginalCullingMask();
                m_cameraStates[i].Render();
                m_cameraStates[i].SetCullingMask(0);
            }
            else
            {
                LogUtils.WarningLog("PostProcessController : OnPreRender - for loop - Index is null: " + i);
            }
        }

        m_postProcessMaterial.SetColor("_Color", SceneSingleton<DarkeningSystem>.GetInstance().CurrentDarkeningColour);
        // Colour goes to the output texture while depth and stencil come from the scene texture,
        // so the blit's stencil test sees the values the controllers' materials wrote during the
        // scene renders.
        Graphics.SetRenderTarget(m_postProcessTexture.colorBuffer, m_renderTexture.depthBuffer);
        // Blit without a destination draws into the render target set on the previous line.
        Graphics.Blit(m_renderTexture, m_postProcessMaterial);

        if(m_dialogueCamera != null)
        {
            // Rendered after the blit, so dialogue lands on top of the tinted image and is not
            // tinted itself.
            m_dialogueCamera.Render();
        }
    }

    private void OnPostRender()
    {
        // Marks both textures' contents as not needed after this frame.
        m_postProcessTexture.DiscardContents();
        m_renderTexture.DiscardContents();
    }

    public bool IsActive()
    {
        return m_postProcessCamera.enabled;
    }
}
