/// <summary>
/// Runs one tutorial as an ordered list of frames. StartTutorial sets ACTIVE and executes frames
/// until one waits for an event. OnEvent advances when that event or "BypassTutorialFrame" arrives,
/// and finishes or cancels on the data's listed events. The outcome is reported through
/// OnTutorialFinished with a completed flag, while frames can ask, through
/// OnTutorialShouldBeMarkedComplete, to be recorded as complete earlier. Both delegates must be set
/// before StartTutorial, because the tutorial can end inside that call.
/// </summary>
public class TutorialInstance
{
    public delegate void MarkTutorialCompleteDelegate(string in_name);

    public delegate void TutorialFinishedDelegate(TutorialInstance in_instance, bool in_completed);

    /// <summary>
    /// Receives true when the tutorial finishes and false when it is cancelled.
    /// </summary>
    public TutorialInstance.TutorialFinishedDelegate OnTutorialFinished;

    /// <summary>
    /// Invoked with the tutorial name when an activated frame sets MarkTutorialComplete, which can
    /// happen before the tutorial ends.
    /// </summary>
    public TutorialInstance.MarkTutorialCompleteDelegate OnTutorialShouldBeMarkedComplete;

    private string m_name;

    private TutorialInstance.TutorialState m_state;

    private TutorialData m_data;

    /// <summary>
    /// Index of the current frame. It is −1 before the start, so the first advance lands on frame
    /// 0.
    /// </summary>
    private int m_frameIndex;

    public enum TutorialState
    {
        UNINITIALIZED,
        READY,
        ACTIVE,
        FINISHED,
        TOTAL
    }

    public TutorialInstance(string in_name, TutorialData in_data)
    {
        this.m_name = in_name;
        this.m_data = in_data;
        this.m_frameIndex = -1;
        this.m_state = TutorialInstance.TutorialState.READY;
    }

    public void StartTutorial()
    {
        this.m_state = TutorialInstance.TutorialState.ACTIVE;
        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.TUTORIAL_STARTED, new string[]
        {
            this.m_name
        });
        this.ActivateNextFrameOrFinish();
    }

    public void OnEvent(string in_event)
    {
        // Priority order: the awaited event or the bypass event advances; otherwise finish events
        // are checked, then cancel events. An event listed both as a finish and a cancel event
        // finishes the tutorial.
        if (in_event == this.m_data.GetFrame(this.m_frameIndex).GetWaitForEvent() || in_event == "BypassTutorialFrame")
        {
            this.ActivateNextFrameOrFinish();
        }
        else
        {
            if (this.m_data.FinishEvents != null)
            {
                for (int i = 0; i < this.m_data.FinishEvents.Length; i++)
                {
                    if (this.m_data.FinishEvents[i] == in_event)
                    {
                        this.FinishTutorial();
                        return;
                    }
                }
            }
            if (this.m_data.CancelEvents != null)
            {
                for (int j = 0; j < this.m_data.CancelEvents.Length; j++)
                {
                    if (this.m_data.CancelEvents[j] == in_event)
                    {
                        this.CancelTutorial();
                        break;
                    }
                }
            }
        }
    }

    private void ActivateNextFrameOrFinish()
    {
        bool stopped = false;
        // For example, if frames 0 and 1 wait for nothing and frame 2 waits for an event, one call
        // runs all three frames' commands and stops at frame 2. Running past the last frame
        // finishes the tutorial.
        while (!stopped)
        {
            this.m_frameIndex++;
            if (this.m_frameIndex < this.m_data.GetFrameCount())
            {
                stopped = this.ActivateCurrentFrame();
            }
            else
            {
                this.FinishTutorial();
                stopped = true;
            }
        }
    }

    private bool ActivateCurrentFrame()
    {
        // The frame's commands always run first. The frame waits only if it has a non-empty
        // WaitForEvent and either its commands succeeded or BypassFrameOnFail is off; a failed
        // frame with the bypass flag set is skipped.
        bool result = (this.m_data.GetFrame(this.m_frameIndex).ExecuteCommands() || !this.m_data.GetFrame(this.m_frameIndex).BypassFrameOnFail) && this.m_data.GetFrame(this.m_frameIndex).WaitForEvent != null && this.m_data.GetFrame(this.m_frameIndex).WaitForEvent.Length > 0;
        // The completion request is sent whether or not the frame waits.
        if (this.m_data.GetFrame(this.m_frameIndex).MarkTutorialComplete && this.OnTutorialShouldBeMarkedComplete != null)
        {
            this.OnTutorialShouldBeMarkedComplete(this.GetName());
        }
        return result;
    }

    private void FinishTutorial()
    {
        AppSingleton<GameEventSystem>.GetInstance().OnEvent -= new GameEventSystem.EventDelegate(this.OnEvent);
        TutorialFrame finishCommands = this.m_data.GetFinishCommands();
        if (finishCommands != null)
        {
            finishCommands.ExecuteCommands();
        }
        // State and analytics are set before notifying, so the listener sees a FINISHED instance.
        this.m_state = TutorialInstance.TutorialState.FINISHED;
        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.TUTORIAL_FINISHED, new string[]
        {
            this.m_name
        });
        if (this.OnTutorialFinished != null)
        {
            this.OnTutorialFinished(this, true);
        }
    }

    private void CancelTutorial()
    {
        AppSingleton<GameEventSystem>.GetInstance().OnEvent -= new GameEventSystem.EventDelegate(this.OnEvent);
        TutorialFrame cancelCommands = this.m_data.GetCancelCommands();
        if (cancelCommands != null)
        {
            cancelCommands.ExecuteCommands();
        }
        // Mirrors FinishTutorial with the cancel commands and a false completed flag.
        this.m_state = TutorialInstance.TutorialState.FINISHED;
        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.TUTORIAL_CANCELLED, new string[]
        {
            this.m_name
        });
        if (this.OnTutorialFinished != null)
        {
            this.OnTutorialFinished(this, false);
        }
    }

    public TutorialData GetData()
    {
        return this.m_data;
    }

    public string GetName()
    {
        return this.m_name;
    }

    public TutorialInstance.TutorialState GetState()
    {
        return this.m_state;
    }
}
