/*
 * Requires a Renderer and sets its shared material's _Reflectivity to 0 on Start, which affects
 * every renderer using that material. Helpers build a 256x256 render texture with a 16-bit depth
 * buffer and a ReflectionCamera on layer 28. The camera is initialised at the water's position
 * with its up or forward axis as the reflection normal. OnDestroy asks any camera to destroy
 * itself and releases any texture.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class Water : MonoBehaviour
{
    public enum Direction
    {
        UP,
        FORWARD
    }

    [Tooltip("Usually set to up but sometimes artists have forward as up")]
    public Water.Direction m_reflectionNormal;

    const int k_waterTexWidth = 256;
    const int k_waterTexHeight = 256;

    const int k_reflectionCameraLayer = 28;

    private ReflectionCamera m_reflectionCamera;
    private RenderTexture m_reflectionTexture;

    private void Start()
    {
        Renderer renderer = this.GetComponent<Renderer>();
        renderer.sharedMaterial.SetFloat("_Reflectivity", 0f);
    }

    private RenderTexture CreateReflectionTexture()
    {
        // The instance ID keeps names unique per water object; DontSave keeps the texture out of
        // saved scenes, and OnDestroy releases it explicitly.
        return new RenderTexture(k_waterTexWidth, k_waterTexHeight, 16)
        {
            name = "__WaterReflection" + GetInstanceID(),
            isPowerOfTwo = true,
            hideFlags = HideFlags.DontSave
        };
    }

    private ReflectionCamera CreateReflectionCamera(RenderTexture in_reflectionTexture)
    {
        GameObject obj_reflectionCamera = new GameObject("ReflCamera" + this.GetInstanceID(), new System.Type[] { typeof(ReflectionCamera) });
        obj_reflectionCamera.layer = k_reflectionCameraLayer;
        ReflectionCamera reflectionCamera = obj_reflectionCamera.GetComponent<ReflectionCamera>();
        reflectionCamera.Init(in_reflectionTexture, transform.position, (m_reflectionNormal == Direction.UP) ? transform.up : transform.forward);
        return reflectionCamera;
    }

    private void OnDestroy()
    {
        if(m_reflectionCamera != null)
        {
            m_reflectionCamera.RequestDestroy();
        }

        if(m_reflectionTexture != null)
        {
            m_reflectionTexture.Release();
            m_reflectionTexture = null;
        }
    }
}
