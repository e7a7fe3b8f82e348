/*
 * Delays game events by seconds or by frames. ExecuteCommand queues a countdown entry built from a
 * Command. Update decrements every entry each frame, asks GameEventSystem to trigger the entry's
 * event ID once its count reaches zero or below, and then drops the entry. Timer and frame entries
 * live in separate lists, and the timer list is processed first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TimedEventSystem : AppSingleton<TimedEventSystem>
{
    #region Commands

    public class Command
    {
        //Command properties

        // The event to trigger
        public String EventID;

        //Parameters of the timer
        public float TimeUntilEvent = -1f; //not valid if negative
        public int FramesUntilEvent = -1; //not valid if negative
    }

    private class TimerCountdownEvent
    {
        public TimerCountdownEvent(float in_time, String in_eventID)
        {
            m_time = in_time;
            m_eventID = in_eventID;
        }

        public float m_time;
        public string m_eventID;
    }


    private class FrameCountdownEvent
    {
        public FrameCountdownEvent(int in_frames, String in_eventID)
        {
            m_frames = in_frames;
            m_eventID = in_eventID;
        }

        public int m_frames;
        public string m_eventID;
    }
    #endregion Commands

    private List<TimerCountdownEvent> m_timerCountdownEvents = new List<TimerCountdownEvent>();
    private List<FrameCountdownEvent> m_frameCountdownEvents = new List<FrameCountdownEvent>();



    #region Scene Handling

    private void Update()
    {
        // Iterates backwards so RemoveAt does not skip the next entry; an entry appended to this
        // list while an event is being triggered is first counted on the next frame.
        for (int iCurrent = m_timerCountdownEvents.Count - 1; iCurrent >= 0; iCurrent--)
        {
            m_timerCountdownEvents[iCurrent].m_time -= Time.getDeltaTime(Time.Channel.GAME_UNSCALED);

            if (m_timerCountdownEvents[iCurrent].m_time <= 0)
            {
                //Trigger the event
                AppSingleton<GameEventSystem>.GetInstance().TriggerEvent(m_timerCountdownEvents[iCurrent].m_eventID);
                //Remove the timer countdown event
                m_timerCountdownEvents.RemoveAt(iCurrent);
            }
        }
        for (int iCurrent = m_frameCountdownEvents.Count - 1; iCurrent >= 0 ; iCurrent--)
        {
            // A FramesUntilEvent of 0 or 1 fires on the first Update after it is queued, and a
            // value of 3 fires on the third.
            m_frameCountdownEvents[iCurrent].m_frames -= 1;

            if (m_frameCountdownEvents[iCurrent].m_frames <= 0)
            {
                //Trigger the event
                AppSingleton<GameEventSystem>.GetInstance().TriggerEvent(m_frameCountdownEvents[iCurrent].m_eventID);
                //Remove the frame countdown event
                m_frameCountdownEvents.RemoveAt(iCurrent);
            }
        }
    }

    #endregion Scene Handling

    #region API


    /// <summary>
    /// Add a countdown event, using the given command's timer/event triggering capabilities.
    /// </summary>
    /// <param name="in_command"></param>
    public void ExecuteCommand(Command in_command)
    {
        // TimeUntilEvent takes precedence when both values are set; if both are negative, as they
        // are by default, the command is dropped without notice.
        if (in_command.TimeUntilEvent >= 0)
        {
            m_timerCountdownEvents.Add(new TimerCountdownEvent(in_command.TimeUntilEvent, in_command.EventID));
        }
        else if (in_command.FramesUntilEvent >= 0)
        {
            m_frameCountdownEvents.Add(new FrameCountdownEvent(in_command.FramesUntilEvent, in_command.EventID));
        }
    }

    #endregion API
}
