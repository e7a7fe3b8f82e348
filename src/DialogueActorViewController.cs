/*
 * Drives a dialogue character's Animator and voice lines from DialogueData.ActionEnum values.
 * Awake builds two lookups: one from action to animator trigger, and one from action to a sound
 * name made from m_actorName plus a mood suffix. SetAction does not fire triggers at once but
 * queues them, and Update runs at most one queued trigger per frame, so several requests play out
 * in order over successive frames. Speak does not use the queue and plays the mapped sound right
 * away.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Animator))]
public class DialogueActorViewController : MonoBehaviour
{
    private const string k_idlingStateTrigger = "ToIdling";
    private const string k_happyStateTrigger = "ToHappy";
    private const string k_shockedStateTrigger = "ToShocked";
    private const string k_angryStateTrigger = "ToAngry";
    private const string k_thinkingStateTrigger = "ToThinking";
    private const string k_quizzicalStateTrigger = "ToQuizzical";

    private const string k_idlingAudioSuffix = "Neutral";
    private const string k_happyAudioSuffix = "Happy";
    private const string k_shockedAudioSuffix = "Shocked";
    private const string k_angryAudioSuffix = "Angry";
    private const string k_thinkingAudioSuffix = "Thinking";
    private const string k_quizzicalAudioSuffix = "Quizzical";

    [Tooltip("Actor name e.g. Red, Chuck, etc")]
    public string m_actorName;

    private Animator m_animator;
    /// <summary>
    /// Updated only when a queued trigger actually runs, so it holds the last action played, not
    /// the last one requested.
    /// </summary>
    private DialogueData.ActionEnum m_currentAction;
    private Queue<System.Action> m_triggerQueue = new Queue<System.Action>();
    private Dictionary<DialogueData.ActionEnum, string> m_triggersForActions = new Dictionary<DialogueData.ActionEnum, string>();
    private Dictionary<DialogueData.ActionEnum, string> m_soundMappings = new Dictionary<DialogueData.ActionEnum, string>();

    public void Awake()
    {
        m_animator = GetComponent<Animator>();
        m_triggersForActions[DialogueData.ActionEnum.NEUTRAL] = k_idlingStateTrigger;
        m_triggersForActions[DialogueData.ActionEnum.ANGRY] = k_angryStateTrigger;
        m_triggersForActions[DialogueData.ActionEnum.HAPPY] = k_happyStateTrigger;
        m_triggersForActions[DialogueData.ActionEnum.SHOCKED] = k_shockedStateTrigger;
        m_triggersForActions[DialogueData.ActionEnum.THOUGHT] = k_thinkingStateTrigger;
        m_triggersForActions[DialogueData.ActionEnum.QUIZZICAL] = k_quizzicalStateTrigger;
        
        // The names are fixed here from m_actorName as it is at Awake, so "Red" gives "RedHappy"
        // for HAPPY. Changing the name later does not change them.
        m_soundMappings[DialogueData.ActionEnum.NEUTRAL] = m_actorName + k_idlingAudioSuffix;
        m_soundMappings[DialogueData.ActionEnum.ANGRY] = m_actorName + k_angryAudioSuffix;
        m_soundMappings[DialogueData.ActionEnum.HAPPY] = m_actorName + k_happyAudioSuffix;
        m_soundMappings[DialogueData.ActionEnum.SHOCKED] = m_actorName + k_shockedAudioSuffix;
        m_soundMappings[DialogueData.ActionEnum.THOUGHT] = m_actorName + k_thinkingAudioSuffix;
        m_soundMappings[DialogueData.ActionEnum.QUIZZICAL] = m_actorName + k_quizzicalAudioSuffix;
    }

    public void SetAction(DialogueData.ActionEnum in_action)
    {
        // The check is against the last action played, so two identical requests made in the same
        // frame, before Update runs, are both queued.
        if(in_action == m_currentAction)
        {
            return;
        }

        string trigger;

        // An action with no trigger mapping is dropped without any effect.
        if(m_triggersForActions.TryGetValue(in_action, out trigger))
        {
            m_triggerQueue.Enqueue(
                () => 
                {
                    m_animator.SetTrigger(trigger);
                    // Animator speed is set back to 1 each time a trigger fires.
                    m_animator.speed = 1f;
                    m_currentAction = in_action;
                });
        }
    }

    public void Speak(DialogueData.ActionEnum in_action)
    {
        string sound;

        if (m_soundMappings.TryGetValue(in_action, out sound))
        {
            AppSingleton<AudioSystem>.GetInstance().Play(sound, 0f, 0);
        }
    }

    void Update()
    {
        if(m_triggerQueue.Count > 0)
        {
            // Only one trigger runs per frame, and any others wait for later frames in the order
            // they were queued.
            m_triggerQueue.Dequeue()();
        }
    }
}
