/*
 * Measures frame rate over half-second windows and shows it as a number plus a green, yellow or
 * red sprite. LateUpdate counts frames. Once more than k_fpsUpdateInterval of real time has
 * passed, it divides the count by the elapsed time, resets the window, and updates the sprite and
 * text. The image's GameObject follows DebugUIToggleSystem by subscribing, re-checking on each
 * change and unsubscribing on destroy. Counting goes on while it is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSMonitor : MonoBehaviour
{
    [Tooltip("Text UI label that shows the current FPS")]
    public Text m_fpsLabel;

    [Tooltip("UI image that is shows visual of FPS")]
    public Image m_fpsImage;

    [Tooltip("UI sprite that is shown when FPS is good")]
    public Sprite m_greenSprite;

    [Tooltip("UI sprite that is shown when FPS is OK")]
    public Sprite m_yellowSprite;

    [Tooltip("UI sprite that is shown when FPS is bad")]
    public Sprite m_redSprite;

    private const float k_greenTimeThreshold = 29f;
    private const float k_yellowTimeThreshold = 25f;
    private const float k_fpsUpdateInterval = 0.5f;

    private int m_frameCounter;
    private float m_lastFPSUpdateTime;

    //----------------------------------------------------
    private void Start()
    {
        // Real time since startup is used so the rate isn't affected by Time.timeScale. This value
        // starts the first measurement window.
        m_lastFPSUpdateTime = Time.realtimeSinceStartup;
        m_fpsImage.gameObject.SetActive( AppSingleton<DebugUIToggleSystem>.GetInstance().ShouldShowDebugUI() );
        AppSingleton<DebugUIToggleSystem>.GetInstance().OnDebugStatusChanged += ToggleFPS;
    }

    //----------------------------------------------------
    private void ToggleFPS()
    {
        m_fpsImage.gameObject.SetActive( AppSingleton<DebugUIToggleSystem>.GetInstance().ShouldShowDebugUI() );
    }

    //-----------------------------------------------------
    private void OnDestroy()
    {
        if ( AppSingleton<DebugUIToggleSystem>.GetInstance() != null )
        {
            AppSingleton<DebugUIToggleSystem>.GetInstance().OnDebugStatusChanged -= ToggleFPS;
        }
    }

    //----------------------------------------------------
    private void LateUpdate()
    {
        ++m_frameCounter;
        
        float currentTime = Time.realtimeSinceStartup;
        if (currentTime > m_lastFPSUpdateTime + k_fpsUpdateInterval)
        {
            // Example: 15 frames over 0.52 s gives about 28.85 fps. That is below 29 but at least
            // 25, so the yellow sprite is chosen and the label reads FPS: 28.85.
            float fps = m_frameCounter / (currentTime - m_lastFPSUpdateTime);
            m_frameCounter = 0;
            m_lastFPSUpdateTime = currentTime;

            if (fps >= k_greenTimeThreshold)
            {
                m_fpsImage.sprite = m_greenSprite;
            }
            else if (fps >= k_yellowTimeThreshold)
            {
                m_fpsImage.sprite = m_yellowSprite;
            }
            else
            {
                m_fpsImage.sprite = m_redSprite;
            }
        
            m_fpsLabel.text = string.Format("FPS: {0:F2}", fps);
        }
    }   
}
