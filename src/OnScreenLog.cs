/*
 * Holds an in-memory list of log messages together with the state an on-screen log view needs:
 * whether it is active, a scroll offset and a clear-button rectangle. Log appends messages.
 * SetActive or a four-finger touch toggles the active flag, and dragging any touch moves the
 * vertical scroll offset. OnRelease empties the list and drops it.
 */
using UnityEngine;
using System.Collections.Generic;

public class OnScreenLog : AppSingleton<OnScreenLog>
{

    private const float k_logBoxWidthPercentage = 0.98f;
    private const float k_logBoxHeightPercentage = 0.95f;
    private const float k_clearbuttonWidthPercentage = 0.25f;
    private const float k_clearbuttonHeightPercentage = 0.05f;
    
    private const int k_concurrentTouchesRequired = 4;

    private const float k_textScreenPerc = 0.02f;
    private bool m_isActive = false;

    private Rect m_clearButtonRect;
    private Vector2 m_scrollPosition = Vector2.zero;

    private List<string> m_log = new List<string>();

    //----------------------------------------------------
    public override void OnAwake()
    {
        // Replaces the list created by the field initializer, so anything added before OnAwake is
        // discarded.
        m_log = new List<string>();
        m_log.Add("OnScreenLog::OnAwake: OK");
    }
    
    //----------------------------------------------------
    private void Start ()
    {
        float buttonPixelWidth = k_clearbuttonWidthPercentage * Screen.width;
        float buttonPixelHeight = k_clearbuttonHeightPercentage * Screen.height;
        // Centred horizontally along the bottom edge. On a 1920x1080 screen the button is 480x54
        // at x 720, y 1026. Screen.width / 2 is integer division, so an odd width rounds down.
        m_clearButtonRect = new Rect(Screen.width / 2 - buttonPixelWidth / 2f, Screen.height - buttonPixelHeight, buttonPixelWidth, buttonPixelHeight);
    }

    //----------------------------------------------------
    [System.Diagnostics.Conditional("DEBUG")]
    private void Update ()
    {
        CheckTouchInput();
    }

    //----------------------------------------------------
    [System.Diagnostics.Conditional("DEBUG")]
    private void CheckTouchInput()
    {
        // Reaching four touches one finger at a time passes through three, which can also trigger
        // DebugUIToggleSystem's three-finger toggle.
        if( Input.touchCount == k_concurrentTouchesRequired )
        {
            if ( Input.GetTouch(Input.touchCount - 1).phase == TouchPhase.Began )
            {
                m_isActive = !m_isActive;
            }
        }

        if( Input.touchCount > 0 )
        {
            m_scrollPosition.y += Input.GetTouch(0).deltaPosition.y;
        }
    }

    //----------------------------------------------------
    public void SetActive( bool in_active )
    {
        m_isActive = in_active;
    }

    //----------------------------------------------------
    public void Log( string in_msg )
    {
        m_log.Add( in_msg );
    }

    //----------------------------------------------------
    public override void OnRelease()
    {
        if( m_log != null )
        {
            m_log.Clear(); 
            m_log = null;    
        }
    }
}
