using System;
using UnityEngine;

/// <summary>
/// Holds the clip metadata of one audio bank, built only through Load.
/// </summary>
[Serializable]
/// <summary>
/// A loadable asset which contains the paths and bank data for an audio bank.
/// </summary>
public class AudioBankResource
{
    private const int k_supportedVersion = 1;
    private AudioMetaData[] m_audioData;

    /// <summary>
    /// Constructor which initialises the instance with the given array of audio data.
    /// </summary>
    /// <param name="in_data">the audio metadata array for this instance.</param>
    private AudioBankResource(AudioMetaData[] in_data)
    {
        m_audioData = in_data;
    }

    /// <summary>
    /// Load the bank meta-data found at the given file path.
    /// </summary>
    /// <param name="in_filePath">the file path within the bundle of the audio bank.</param>
    public static Maybe<AudioBankResource> Load(string in_filePath)
    {
        //parse meta data
        var optionalBankData = JsonUtils.ParseJsonFileFromAssetBundle<BankMetaData>(in_filePath, JsonUtils.LoadType.DOWNLOAD);
        if (!optionalBankData.HasValue())
        {
            //file not found, no bundle
            return Maybe<AudioBankResource>.None();
        }

        //check version.
        var bankData = optionalBankData.GetValue();
        var version = bankData.Version;
        // Only files of exactly version 1 are accepted; older or newer files load nothing and log
        // an error.
        if (version != k_supportedVersion)
        {
            LogUtils.ErrorLog($"Audio bank resource only support file version {k_supportedVersion}");
            return Maybe<AudioBankResource>.None();
        }

        //populate audio _metadata.
        var audioData = bankData.Bank;

        //create new audio bank.
        var newAudioBank = new AudioBankResource(audioData);

        // A missing file and a wrong version both come back as None, so callers cannot tell them
        // apart.
        return Maybe<AudioBankResource>.Some(newAudioBank);
    }

    /// <summary>
    /// Get the meta-data of all audio defined in this instance's bank.
    /// </summary>
    public AudioMetaData[] GetAudioData()
    {
        // The internal array is handed out directly; changes by a caller affect this bank.
        return m_audioData;
    }

    //structs to store meta data information.
    [Serializable]
    /// <summary>
    /// Meta data deserialisation struct for a single clip's meta data.
    /// </summary>
    public struct AudioMetaData
    {
        private string m_id;
        private string[] m_paths;
        private string m_pitchMode;
        private bool m_looping;
        private AudioChannel m_channel;

        /// <summary>
        /// Unique identifier for this clip.
        /// </summary>
        public string Id
        {
            get => m_id;
            set => m_id = value;
        }

        /// <summary>
        /// Resource paths at which this clip may be found,
        /// including all fallbacks for quality settings, 
        /// ordered from highest quality to lowest.
        /// </summary>
        public string[] ResourcePaths
        {
            get => m_paths;
            set => m_paths = value;
        }

        /// <summary>
        /// Pitch mode which determines how this clip is played
        /// on mobile devices.
        /// </summary>
        public string PitchMode
        {
            get => m_pitchMode;
            set => m_pitchMode = value;
        }

        /// <summary>
        /// Whether this clip is played in looping mode by default.
        /// </summary>
        public bool Looping
        {
            get => m_looping;
            set => m_looping = value;
        }

        /// <summary>
        /// The channel this clip should be played on unless
        /// overriden at the play site.
        /// </summary>
        public AudioChannel Channel
        {
            get => m_channel;
            set => m_channel = value;
        }
    }

    /// <summary>
    /// Meta data deserialisation struct for the entire bank structure.
    /// </summary>
    private struct BankMetaData
    {
        private int m_version;
        private AudioMetaData[] m_bank;

        /// <summary>
        /// The version of the bank meta data json file.
        /// </summary>
        public int Version
        {
            get => m_version;
            set => m_version = value;
        }

        /// <summary>
        /// The audio meta data array describing all
        /// assets to create.
        /// </summary>
        public AudioMetaData[] Bank
        {
            get => m_bank;
            set => m_bank = value;
        }
    }
}
