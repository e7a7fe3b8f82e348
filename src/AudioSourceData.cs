using UnityEngine;

//A class which stores data persistently on audio sources for groups and channels.
public class AudioSourceData : MonoBehaviour
{
    private AudioSource m_audioSource;
    private Coroutine m_fadeCoroutine;

    private float m_volume = 1.0f;
    public float Volume
    {
        get => m_volume;
        set => m_volume = value;
    }

    public AudioSource AudioSource
    {
        get => m_audioSource;
    }
    public Coroutine FadeCoroutine
    {
        get => m_fadeCoroutine;
        set => m_fadeCoroutine = value;
    }

    private void Awake()
    {
        // Picks up the AudioSource on the same GameObject in Awake; AudioSource stays null if none
        // is attached.
        m_audioSource = GetComponent<AudioSource>();
    }
}
