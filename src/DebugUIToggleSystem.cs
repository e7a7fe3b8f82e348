/*
 * Keeps a persisted on/off flag for debug UI and lets listeners react when it flips. In DEBUG
 * builds, OnAwake loads the flag from PlayerPrefs, and Update watches for a three-finger touch
 * that toggles, saves and announces the flag. Without DEBUG both calls are compiled out, so the
 * flag stays 0 and the debug UI stays hidden. Listeners subscribe to OnDebugStatusChanged and then
 * re-read ShouldShowDebugUI.
 */
using UnityEngine;

public class DebugUIToggleSystem : AppSingleton<DebugUIToggleSystem>
{
    public delegate void DebugStatusChanged();

    private const string k_uiStatusKey = "UIStatus";
    private const int k_concurrentTouchesRequired = 3;

    public event DebugStatusChanged OnDebugStatusChanged;

    /// <summary>
    /// Stored as an int so it can go straight into PlayerPrefs. 0 means hidden, and any other
    /// value, such as a stored 2, counts as shown.
    /// </summary>
    private int m_showDebugUI = 0;

    //----------------------------------------------------
    public override void OnAwake()
    {    
        Init();
    }
    
    //----------------------------------------------------
    [System.Diagnostics.Conditional("DEBUG")]
    private void Init()
    {
        if(PlayerPrefs.HasKey(k_uiStatusKey))
        {
            m_showDebugUI = PlayerPrefs.GetInt(k_uiStatusKey, 0);
        }
        else
        {
            PlayerPrefs.SetInt(k_uiStatusKey, m_showDebugUI);
        }
    }

    //----------------------------------------------------
    private void Update()
    {
        CheckTouchInput();
    }
    
    //----------------------------------------------------
    [System.Diagnostics.Conditional("DEBUG")]
    private void CheckTouchInput()
    {
        if( Input.touchCount == k_concurrentTouchesRequired )
        {
            // Fires only in the frame when the last of exactly three touches begins, so holding
            // three fingers down toggles once, not every frame.
            if ( Input.GetTouch(Input.touchCount - 1).phase == TouchPhase.Began )
            {
                if( m_showDebugUI == 0 )
                {
                    m_showDebugUI = 1;
                }
                else
                {
                    m_showDebugUI = 0;
                }
                
                PlayerPrefs.SetInt(k_uiStatusKey, m_showDebugUI);

                if(OnDebugStatusChanged != null)
                {
                    OnDebugStatusChanged();
                }
            }
        }
    }
    
    //----------------------------------------------------
    public void HideDebugUI()
    {
        // Only the in-memory flag changes here. PlayerPrefs keeps its earlier value, which Init
        // reads back on the next launch.
        m_showDebugUI = 0;

        if( OnDebugStatusChanged != null)
        {
            OnDebugStatusChanged();
        }
    }
        
    //----------------------------------------------------
    public bool ShouldShowDebugUI()
    {
        if( m_showDebugUI == 0 )
        {
            return false;
        }

        return true;
    }
}
