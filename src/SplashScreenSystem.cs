/*
 * Plays a fixed sequence of full-screen splash images, fading each set of UI images in, holding
 * it, and fading it out before moving to the next. OnAwake gathers and hides every Image under
 * each splash's canvas path. Update then drives UpdateSplashFade, a timer-based state machine over
 * m_currentSplash and m_currentSplashState. Other code can poll it through IsFinished or jump
 * ahead with ForceShow. While the scene lives, the back key raises a quit confirmation box, and
 * OnRelease drops that subscription.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class SplashScreenSystem : SceneSingleton<SplashScreenSystem>
{
    //---------------------------------------------------------------------------

    public enum SplashScreen
    {
        TAG,
        GAME,

        /// <summary>
        /// TOTAL is both the count that sizes the arrays and the end marker; m_currentSplash equal
        /// to TOTAL means the sequence is done.
        /// </summary>
        TOTAL
    }


    private enum SplashState
    {
        ASSEMBLE, // Fading in
        STAY,     // Holding the screen
        DISASSEMBLE // Fading out
    }



    //---------------------------------------------------------------------------

    private const string k_rootName = "LoadingCanvas";

    //---------------------------------------------------------------------------
    // Properties

    private readonly string[] k_backgroundPaths = new string[]
    {
        "ScreenFit/TagSplash",
        "ScreenFit/GameSplash"
    };

    /// <summary>
    /// Seconds per splash, indexed by SplashScreen, used for both fade-in and fade-out; a zero
    /// entry passes that phase on its first update.
    /// </summary>
    private readonly float[] k_fadeTimes = new float[]
    {
        0.1f,
        0.0f
    };

    /// <summary>
    /// Hold times in seconds; for TAG the full run is 0.1 in, 1.5 held, 0.1 out.
    /// </summary>
    private readonly float[] k_stayTimes = new float[]
    {
        1.5f,
        0.0f
    };

    /// <summary>
    /// One list per splash, filled in OnAwake; every later method indexes it, so OnAwake must run
    /// first.
    /// </summary>
    private List<Image>[] m_splashImages = new List<Image>[(int)SplashScreen.TOTAL];

    readonly Color k_offColour = new Color(1, 1, 1, 0);
    readonly Color k_onColour = new Color(1, 1, 1, 1);

    private SplashScreen m_currentSplash = SplashScreen.TAG;
    private SplashState m_currentSplashState = SplashState.ASSEMBLE;
    private float m_timer = 0.0f;


    //---------------------------------------------------------------------------
    // Methods

    public SplashScreenSystem()
    {
    }

    public override void OnAwake()
    {
        GameObject canvasObject = GameObject.Find(k_rootName);

        for (int index = 0; index < (int)SplashScreen.TOTAL; ++index)
        {
            // Each path must name a child of the canvas, paired by index with the splash of the
            // same value.
            Transform parentTransform = canvasObject.transform.FindChild(k_backgroundPaths[index]);

            //---
            m_splashImages[index] = new List<Image>(parentTransform.GetComponentsInChildren<Image>(true));

            //---
            for (int i = 0; i < m_splashImages[index].Count; ++i)
            {
                // Images start fully transparent but white, so sprite colours show unchanged once
                // alpha reaches 1.
                m_splashImages[index][i].color = k_offColour;
            }
        }        
    }
	
    //---------------------------------------------------------------------------

    void Start()
    {
        // Let us add a back button for quitting the application
        SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Subscribe(InputSubscribers.k_UIScene, OnBackButton);
    }

    private void OnBackButton()
    {
        // Raise quit dialog and return...
        string localisedMessage = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("QUIT_MESSAGE");
        // The open box is matched by its text, so repeated back presses while the quit box is up
        // do nothing.
        if (!AppSingleton<MessageBoxSystem>.GetInstance().IsBoxActive(localisedMessage))
        {
            // The news block stays set until the second callback clears it; the first callback
            // quits the application.
            AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(true);
            AppSingleton<MessageBoxSystem>.GetInstance().RequestImmediateTwoButtonsMessageBox(
                AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("QUIT_MESSAGE"),
                AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText("BUTTON_YES"),
                () =>
                {
                    Application.Quit();
                },
                () =>
                {
                    AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(false);
                },
                true);
        }
    }

    //---------------------------------------------------------------------------

    public void ForceShow(SplashScreen in_screenToShow)
    {
        m_currentSplash = in_screenToShow;
        // Skips the fade-in: the chosen splash is shown at full alpha and the next update
        // continues with its hold.
        m_currentSplashState = SplashState.STAY;

        for (int i = 0; i < m_splashImages[(int)in_screenToShow].Count; ++i)
        {
            m_splashImages[(int)in_screenToShow][i].color = k_onColour;
        }
    }

    //---------------------------------------------------------------------------

    public bool IsFinished()
    {
        return m_currentSplash == SplashScreen.TOTAL;
    }

    //---------------------------------------------------------------------------

    void Update()
    {
        UpdateSplashFade();
    }

    //---------------------------------------------------------------------------

    private void UpdateSplashFade()
    {
        // Once at TOTAL nothing changes, so the last images keep the colour they were last given.
        if(m_currentSplash != SplashScreen.TOTAL)
        {
            m_timer += Time.getDeltaTime(Time.Channel.APP);

            Color initColour;
            Color endColour;
            SplashState nextState;
            float durationTime = 0.0f;

            //---
            SplashScreen nextSplash = m_currentSplash + 1;

            // Sharing default with STAY lets the compiler treat initColour, endColour and
            // nextState as assigned on every path. A hold on the last splash keeps STAY, because
            // the sequence ends instead of fading out.
            switch (m_currentSplashState)
            {
                case SplashState.ASSEMBLE:
                    initColour = k_offColour;
                    endColour = k_onColour;
                    nextState = SplashState.STAY;                                        
                    durationTime = k_fadeTimes[(int)m_currentSplash];
                    break;

                case SplashState.STAY:
                default:
                    initColour = k_onColour;
                    endColour = k_onColour;
                    nextState = nextSplash == SplashScreen.TOTAL ? SplashState.STAY : SplashState.DISASSEMBLE;
                    durationTime = k_stayTimes[(int)m_currentSplash];    
                    break;

                case SplashState.DISASSEMBLE:
                    initColour = k_onColour;
                    endColour = k_offColour;
                    nextState = SplashState.ASSEMBLE;
                    durationTime = k_fadeTimes[(int)m_currentSplash];
                    break;
            }

            //---
            float fade = Mathf.Min(m_timer / durationTime, 1.0f);
            // fade is the elapsed share of the phase, capped at 1: 0.05 s into TAG's 0.1 s fade-in
            // gives alpha 0.5.
            List<Image> set = m_splashImages[(int)m_currentSplash];

            for(int i = 0; i < set.Count; ++i)
            {
                set[i].color = Color.Lerp(initColour, endColour, fade);
            }

            //---
            if (m_timer >= durationTime)
            {
                // Time beyond the phase end is dropped, not carried into the next phase.
                m_timer = 0f;

                // The splash advances only after a fade-out or after the last hold. With these
                // times TAG fades in, holds, fades out, then GAME switches on at once, its zero
                // hold moves to TOTAL, and GAME stays visible.
                if (m_currentSplashState == SplashState.DISASSEMBLE || 
                    (m_currentSplashState == SplashState.STAY && nextSplash == SplashScreen.TOTAL))
                {
                    m_currentSplash = nextSplash;
                }

                m_currentSplashState = nextState;
            }        
        }
    }
    
    public override void OnRelease()
    {
        // GetInstance can return null here, so the unsubscribe is skipped then.
        if(SceneSingleton<InputSystem>.GetInstance() != null)
        {
            SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Unsubscribe(InputSubscribers.k_UIScene);
        }
    }
}
