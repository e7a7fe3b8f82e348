/*
 * Plays debug sound cues for the stages of a download, using the AudioSource on the same
 * GameObject. Each handler stops whatever is playing before starting its own clip, so only one cue
 * sounds at a time. Start and progress cues loop until another handler runs. Completion replays
 * the start clip once, and errors play their clip once.
 */
using UnityEngine;

public class MPDSDebugAudio : MonoBehaviour
{
    public AudioClip m_debugAudioStart;
    public AudioClip m_debugAudioProgress;
    public AudioClip m_debugAudioError;

    private AudioSource m_debugAudioSource;

    void Awake()
    {
        // Cached once in Awake, so an AudioSource must be on this GameObject before any handler is
        // called.
        m_debugAudioSource = GetComponent<AudioSource>();
    }

    public void OnDownloadingStart()
    {
        m_debugAudioSource.Stop();

        // If no clip is assigned, the source stays stopped after the Stop above, so the handler
        // ends in silence.
        if (m_debugAudioStart != null)
        {
            m_debugAudioSource.clip = m_debugAudioStart;
            m_debugAudioSource.loop = true;
            m_debugAudioSource.Play();
        }
    }

    public void OnDownloadingProgress()
    {
        m_debugAudioSource.Stop();

        if (m_debugAudioProgress != null)
        {
            m_debugAudioSource.clip = m_debugAudioProgress;
            m_debugAudioSource.loop = true;
            m_debugAudioSource.Play();
        }
    }

    public void OnDownloadingComplete()
    {
        m_debugAudioSource.Stop();

        // Reuses the start clip rather than a separate completion clip, but it plays once instead
        // of looping.
        if (m_debugAudioStart != null)
        {
            m_debugAudioSource.clip = m_debugAudioStart;
            m_debugAudioSource.loop = false;
            m_debugAudioSource.Play();
        }
    }

    public void OnError()
    {
        m_debugAudioSource.Stop();

        if (m_debugAudioError != null)
        {
            m_debugAudioSource.clip = m_debugAudioError;
            m_debugAudioSource.loop = false;
            m_debugAudioSource.Play();
        }
    }
}
