/*
 * Loads the listed banks as LOCAL, either synchronously or asynchronously, when the object wakes.
 * It clears them when the object is destroyed.
 */
using UnityEngine;

public class LocalAudioBankContainer : MonoBehaviour
{
	[Tooltip("Array of project based paths to the audio banks used in this scene")]
	public string[] m_audioBanks;
	[Tooltip("Async Load or Not")]
	public LoadType m_loadType;

	public enum LoadType
	{
		NORMAL,
		ASYNC,
	}

	void Awake()
	{
		switch (m_loadType)
		{
			case LoadType.NORMAL:
				AppSingleton<AudioSystem>.GetInstance().LoadBanks(m_audioBanks, AudioSystem.AudioBankType.LOCAL);
				break;
			case LoadType.ASYNC:
				AppSingleton<AudioSystem>.GetInstance().LoadBanksAsync(m_audioBanks, AudioSystem.AudioBankType.LOCAL);
				break;
		}
	}

	void OnDestroy()
	{
		AudioSystem audioSystem = AppSingleton<AudioSystem>.GetInstance();
		// Unlike Awake, teardown checks the instance for null before using it.
		if( audioSystem != null )
		{
			audioSystem.ClearLocalBanks( m_audioBanks );
		}
	}
}
