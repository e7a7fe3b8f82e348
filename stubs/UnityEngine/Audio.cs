// Stand-in for UnityEngine's audio: AudioClip, AudioSource, AudioLowPassFilter. Nothing is
// heard: sources keep the clip, volume, pitch and play state the game sets; clips know their length.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public int samples { get; private set; }
		public int frequency { get; private set; } = 44100;
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0.0f; } }

		public static AudioClip Create(string in_name, int in_lengthSamples, int in_channels, int in_frequency, bool in_stream)
		{
			return new AudioClip { name = in_name, samples = in_lengthSamples, frequency = in_frequency };
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1.0f;
		public float pitch { get; set; } = 1.0f;
		public bool loop { get; set; }
		public bool bypassListenerEffects { get; set; }
		public int timeSamples { get; set; }
		/// <summary>From Play until Stop; nothing plays, so a clip never runs out by itself.</summary>
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}

	public class AudioLowPassFilter : Behaviour
	{
		public float cutoffFrequency { get; set; } = 5000.0f;
	}

}
