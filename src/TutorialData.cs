/*
 * Holds one tutorial's frames, the event names and command frames used when it finishes or is
 * cancelled, and a flag that skips marking it complete.
 */
using UnityEngine;

/// <summary>
/// This class holds the data for a tutorial.
/// </summary>
[System.Serializable()]
public class TutorialData
{
    public TutorialFrame[] Frames;
    public string[] CancelEvents;
    public TutorialFrame CancelCommands;
    public string[] FinishEvents;
    public TutorialFrame FinishCommands;
    public bool DoNotMarkTutorialComplete;

    public TutorialData()
    {
        Frames = null;
    }

    /// <summary>
    /// Throws NullReferenceException if Frames was never assigned, for example by deserialization,
    /// since the constructor leaves it null.
    /// </summary>
    public int GetFrameCount()
    {
        return Frames.Length;
    }

    /// <summary>
    /// in_index must be in 0..GetFrameCount() - 1.
    /// </summary>
    public TutorialFrame GetFrame(int in_index)
    {
        return Frames[in_index];
    }

    public string[] GetFinishEvents()
    {
        return FinishEvents;
    }

    public string[] GetCancelEvents()
    {
        return CancelEvents;
    }

    public TutorialFrame GetFinishCommands()
    {
        return FinishCommands;
    }

    public TutorialFrame GetCancelCommands()
    {
        return CancelCommands;
    }
}
