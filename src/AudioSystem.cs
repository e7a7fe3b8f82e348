/*
 * Loads sound banks into a table of sound ids, plays and stops those sounds through one pool of
 * audio sources per channel, and mixes their volumes. Bank loading resolves each id to one or more
 * clip variants and shares each clip file between ids by counting its users per path, so unloading
 * a bank releases a file only when its last user goes. Play picks a variant, takes a pooled source
 * and records the start time and variant, which later drive retrigger suppression, variant
 * rotation and the playing check. A source's volume is always the channel volume times the channel
 * fade volume times the source's own fade level. Start must run before any volume or state change,
 * because those walk the pool objects it creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class AudioSystem : AppSingleton<AudioSystem> 
{
    /// <summary>
    /// One playable variant of a sound id; m_audioClip is the shared clip taken from
    /// m_audioClipFiles, and m_path is the key used to release it again.
    /// </summary>
    private class AudioClipData
    {
        public AudioClip m_audioClip;
        public AudioChannel m_channel;
        public PlayMode m_playMode;
        public PitchMode m_pitchMode;
        public string m_path;
    }

    /// <summary>
    /// Last play of a sound id: the unscaled start time and the variant index chosen, read by
    /// HasJustPlayed, ChooseRandomClipIndex and IsAudioPlaying.
    /// </summary>
    private class PreviousPlayInformation
    {
        public float m_time;
        public int m_randomSelection;
    }

    public enum PlayMode
    {
        ONCE,
        LOOPING
    }

    public enum PitchMode
    {
        UNCHANGED,
        SMALL_VARIANCE,
        LARGE_VARIANCE
    }

    /// <summary>
    /// GLOBAL banks are loaded every time they are requested and are not tracked; LOCAL banks are
    /// reference counted by name so repeated loads share data and ClearLocalBanks can release them.
    /// </summary>
    public enum AudioBankType
    {
        GLOBAL,
        LOCAL,
        TOTAL
    }

    public enum AudioState
    {
        PLAY_ALL,
        SFX_ONLY,
        NONE,
        TOTAL
    }

    private const string k_audioSourcePrefabPath = "Audio/AudioSource";
    private const string k_missingAudioSoundKey = "MissingAudioSound";

    private const string k_preDownloadGlobalBank = "Audio/Banks/HatchAudioBank";
    private const string k_postDownloadGlobalBank = "Audio/Banks/SharedAudioBank";

    /// <summary>
    /// Window of about 0.033 seconds after a play in which a second Play of the same id is ignored.
    /// </summary>
    const float k_soundRetriggerBufferTime = 1/30.0f; // 30fps
    const float k_smallPitchVariance = 0.0293f; // about half a semitone
    const float k_largePitchVariance = 0.12245549f; // about two semitones

    private string m_musicPlayingName = string.Empty;
    /// <summary>
    /// Loaded LOCAL banks by name, paired with m_localAudioBankRefCounts; entries are added
    /// together in AddToBank and removed together in ClearLocalBanks.
    /// </summary>
    private Dictionary<string, AudioBankResource> m_localAudioBankResources = new Dictionary<string, AudioBankResource>();
    private Dictionary<string, int> m_localAudioBankRefCounts = new Dictionary<string, int>();

    /// <summary>
    /// User or settings level per channel, set to 0 when a channel is muted; multiplied with
    /// m_fadeVolumes so fades never overwrite the mute setting.
    /// </summary>
    private float[] m_channelVolumes = new float[(int)AudioChannel.TOTAL];
    /// <summary>
    /// Transient per-channel fade multiplier, tweened by FadeChannelVolume and starting at 1 in
    /// Start.
    /// </summary>
    private float[] m_fadeVolumes = new float[(int)AudioChannel.TOTAL];

    /// <summary>
    /// Sound id to its clip variants; an id is present only if at least one of its paths loaded.
    /// </summary>
    private Dictionary<string, AudioClipData[]> m_audioClips = new Dictionary<string, AudioClipData[]>();
    /// <summary>
    /// Clip path to the number of AudioClipData entries using it; at zero the path is removed from
    /// here and from m_audioClipFiles and the asset is unloaded.
    /// </summary>
    private Dictionary<string, int> m_resourceReferenceCounts = new Dictionary<string, int>();
    /// <summary>
    /// Clip path to the one AudioClip instance that every AudioClipData with that path points at.
    /// </summary>
    private Dictionary<string, AudioClip> m_audioClipFiles = new Dictionary<string, AudioClip>();
    /// <summary>
    /// Indexed by channel number; filled by CreatePools in Start and read by every play, stop and
    /// volume method.
    /// </summary>
    private AudioSystemPool[] m_audioSourcesPools = new AudioSystemPool[(int) AudioChannel.TOTAL];

    private Dictionary<string, PreviousPlayInformation> m_previousPlayInfo = new Dictionary<string, PreviousPlayInformation>();
    /// <summary>
    /// Ids of looping sounds currently playing, used by Play to refuse a second copy of the same
    /// loop.
    /// </summary>
    private List<string> m_playingLoops = new List<string>();

    /// <summary>
    /// Sample position of the last source handled by Stop, reused by PlayMusicTrack so the next
    /// track starts at the same offset.
    /// </summary>
    int m_timesamples;

    private const string k_savedAudioStateKey = "SavedAudioStateKey";

    public const float k_sagaMapMusicFadeTime = 1.0f;
    /// <summary>
    /// Negative lead time: PlayMusicTrack turns it into a delay before the new track starts instead
    /// of a wait before the old one fades.
    /// </summary>
    public const float k_sagaMapMusicLeadTime = -0.1f;
    public const float k_musicLeadInTime = 0.5f;

    public const float k_lowpassFadeTime = 0.25f;

    public const float k_fadedMusicVolume = 0.2f;

    public const float k_channelFadeTime = 0.25f;

    public const float k_toMapFadeTime = 2.0f;
    public const float k_toLevelLeadTime = 1.75f;
    public const float k_toLevelFadeTime = 4.0f;

    public const float k_fullVolume = 1.0f;

    /// <summary>
    /// Low-pass cutoff targets in hertz: the filter tweens down to the low value when activated and
    /// up to the high value before it is disabled.
    /// </summary>
    const int k_lowPassLowFreq = 5000;
    const int k_lowPassHighFreq = 11000;

    private AudioState m_currentAudioState;

    //-------------------------------------------------------------------------

    void Start()
    {
        // Each channel starts at its configured volume with no fade applied.
        for (int i = 0; i < (int)AudioChannel.TOTAL; ++i)
        {
            AudioChannel channel = (AudioChannel)i;

            m_channelVolumes[i] = AudioChannelUtils.GetVolume(channel);
            m_fadeVolumes[i] = 1.0f;
        }

        // Pools must exist before the saved state is restored, since muting and unmuting update
        // the sources under each pool object.
        CreatePools();

        RestoreSavedAudioState();
    }

    public void LoadGlobalBanksPreDownload()
    {
        LoadBanks(new string[] { k_preDownloadGlobalBank }, AudioBankType.GLOBAL );
    }

    public void LoadGlobalBanksPostDownload()
    {
        LoadBanks(new string[] { k_postDownloadGlobalBank }, AudioBankType.GLOBAL );
    }

    /// <summary>
    /// Reads the persisted AudioState, defaulting to PLAY_ALL when nothing is saved, and applies it
    /// through SetCurrentAudioState, which also writes it back.
    /// </summary>
    private void RestoreSavedAudioState()
    {
        AudioState savedAudioState = AudioState.PLAY_ALL;

        // restore saved state
        if (PlayerPrefs.HasKey(k_savedAudioStateKey))
        {
            savedAudioState = (AudioState)PlayerPrefs.GetInt(k_savedAudioStateKey);
        }

        // if nothing is muted but external music is playing, play sound effects only
        if (savedAudioState == AudioState.PLAY_ALL && IsExternalMusicPlaying())
        {
            SetCurrentAudioState(AudioState.SFX_ONLY);
        }
        else
        {
            SetCurrentAudioState(savedAudioState);
        }
    }

    /// <summary>
    /// Releases one reference per named LOCAL bank; a bank at a count of 1 has its sounds unloaded
    /// and its entries dropped, while a bank at 3 drops to 2 and stays loaded. Names that were
    /// never loaded as LOCAL are skipped.
    /// </summary>
    public void ClearLocalBanks(string[] in_banks)
    {
        for (int i = 0; i < in_banks.Length; i++)
        {
            AudioBankResource resource;

            if (!m_localAudioBankResources.TryGetValue(in_banks[i], out resource))
            {
                continue;
            }

            int localRefCount = 1;
            if (m_localAudioBankRefCounts.TryGetValue(in_banks[i], out localRefCount))
            {
                if (localRefCount <= 1)
                {
                    UnloadSoundsFromSoundbank(resource);
                    m_localAudioBankResources.Remove(in_banks[i]);
                    m_localAudioBankRefCounts.Remove(in_banks[i]);
                }
                else
                {
                    DictionaryUtils.AddOrUpdate(m_localAudioBankRefCounts, in_banks[i], --localRefCount);
                }
            }
        }
    }

    /// <summary>
    /// Stops every sound id the bank defines, releases each of its variants' clip references and
    /// forgets its id and last-play record, so the ids can be loaded again later.
    /// </summary>
    public void UnloadSoundsFromSoundbank(AudioBankResource in_bank)
    {
        AudioBankResource.AudioMetaData[] audioBank = in_bank.GetAudioData();
        for (int i = 0; i < audioBank.Length; ++i)
        {
            Stop(audioBank[i].Id);

            AudioClipData[] clipData;
            if (m_audioClips.TryGetValue(audioBank[i].Id, out clipData))
            {
                for (int j = 0; j < clipData.Length; j++)
                {
                    UnloadClipOrDecrementCounter(clipData[j]);
                }
            }

            m_audioClips.Remove(audioBank[i].Id);

            if (m_previousPlayInfo.ContainsKey(audioBank[i].Id))
            {
                m_previousPlayInfo.Remove(audioBank[i].Id);
            }
        }
    }

    /// <summary>
    /// Decrements the user count for the clip's path; for example two ids sharing one path give a
    /// count of 2, unloading the first leaves 1 and the shared clip stays, unloading the second
    /// reaches 0 and unloads the asset. Paths with no count are ignored.
    /// </summary>
    private void UnloadClipOrDecrementCounter(AudioClipData in_clip)
    {
        int refCountOfFile = 0;

        if (m_resourceReferenceCounts.TryGetValue(in_clip.m_path, out refCountOfFile))
        {
            refCountOfFile--;

            if (refCountOfFile <= 0)
            {
                m_resourceReferenceCounts.Remove(in_clip.m_path);
                m_audioClipFiles.Remove(in_clip.m_path);
                Resources.UnloadAsset(in_clip.m_audioClip);
            }
            else //everything that uses this file should use the same pointer as the file
            {
                DictionaryUtils.AddOrUpdate(m_resourceReferenceCounts, in_clip.m_path, refCountOfFile);
            }
        }
    }

    /// <summary>
    /// Returns true only for a LOCAL bank that is already loaded, after raising its count by one,
    /// so callers skip loading it again; GLOBAL banks and new LOCAL banks return false and are
    /// loaded.
    /// </summary>
    private bool CheckReferenceCount(string in_audioBank, AudioBankType in_bankType)
    {
        // if bank type is local then increment ref count and return true
        int localRefCount = 0;
        if ((in_bankType == AudioBankType.LOCAL) && m_localAudioBankRefCounts.TryGetValue(in_audioBank, out localRefCount) && localRefCount > 0)
        {
            DictionaryUtils.AddOrUpdate(m_localAudioBankRefCounts, in_audioBank, ++localRefCount);

            return true; // reference count incremented, no new bank to load (the same bank data is used)
        }

        return false; // reference count not incremented, new bank data must be loaded
    }

    /// <summary>
    /// Estimates whether an id is still sounding from its last start time plus the length of the
    /// variant picked then; a clip of 2.5 seconds started at 10.0 counts as playing until unscaled
    /// time 12.5.
    /// </summary>
    public bool IsAudioPlaying(string in_audioID)
    {
        if (m_previousPlayInfo.ContainsKey(in_audioID) == false)
        {
            return false;
        }

        float timePlayed = m_previousPlayInfo[in_audioID].m_time;
        AudioClipData[] audioClips;
        if (m_audioClips.TryGetValue(in_audioID, out audioClips) == false)
        {
            LogUtils.ErrorLog("Error - " + GetType() + ": no audio clips with ID " + in_audioID + " found");
            return false;
        }

        int randomSelection = m_previousPlayInfo[in_audioID].m_randomSelection;
        float timeToStop = timePlayed + audioClips[randomSelection].m_audioClip.length;
        if (Time.unscaledTime > timeToStop)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Registers a freshly loaded LOCAL bank; Add throws if the name is already present, which
    /// CheckReferenceCount prevents for banks with a positive count.
    /// </summary>
    private void AddToBank(string in_audioBank, AudioBankResource in_resource)
    {
        m_localAudioBankResources.Add(in_audioBank, in_resource);
        m_localAudioBankRefCounts.Add(in_audioBank, 1); // 1 since there has to be at least one to add it with anyway
    }

    /// <summary>
    /// Coroutine form of LoadBanks: each bank's clips load asynchronously, one bank after another,
    /// before the bank is registered as LOCAL.
    /// </summary>
    public IEnumerator LoadBanksAsync(string[] in_audioBanks, AudioBankType in_bankType)
    {
        AudioBankResource[] resources = new AudioBankResource[ in_audioBanks.Length ];

        for( int i = 0; i < in_audioBanks.Length; ++i )
        {
            if( CheckReferenceCount(in_audioBanks[i], in_bankType) )
            {
                continue;
            }

            resources[i] = AppSingleton<TaggedResourceLoadSystem>.GetInstance().LoadAudioBank(in_audioBanks[i]);
            AudioBankResource resource = resources[i];
            yield return StartCoroutine(LoadBankAsync(resource));

            if(in_bankType == AudioBankType.LOCAL)
            {
                AddToBank(in_audioBanks[i], resource);
            }
        }
    }

    /// <summary>
    /// Loads each bank name unless it is a LOCAL bank already in use, then registers new LOCAL
    /// banks with a count of 1.
    /// </summary>
    public void LoadBanks(string[] in_audioBanks, AudioBankType in_bankType)
    {
        AudioBankResource[] resources = new AudioBankResource[ in_audioBanks.Length ];

        for( int i = 0; i < in_audioBanks.Length; ++i )
        {
            if( CheckReferenceCount(in_audioBanks[i], in_bankType) )
            {
                continue;
            }

            resources[i] = AppSingleton<TaggedResourceLoadSystem>.GetInstance().LoadAudioBank( in_audioBanks[i] );
            AudioBankResource resource = resources[i];
            LoadBank(resource);

            if(in_bankType == AudioBankType.LOCAL)
            {
                AddToBank(in_audioBanks[i], resource);
            }
        }
    }

    /// <summary>
    /// Builds one child object per channel, named after the channel, with a pool sized by
    /// AudioChannelUtils.GetLimit and filled from the shared audio source prefab.
    /// </summary>
    void CreatePools()
    {
        GameObject audioSourcePrefab = AssetBundleLoaderSystem.LoadResource<GameObject>( k_audioSourcePrefabPath, ".prefab" );

        for( int i = 0; i < (int) AudioChannel.TOTAL; ++ i )
        {
            AudioChannel channel = (AudioChannel) i;

            GameObject pool = new GameObject();
            pool.name = channel.ToString();
            pool.transform.SetParent( transform );
            m_audioSourcesPools[i] = pool.AddComponent<AudioSystemPool>();

            GameObject[] prefabList = {audioSourcePrefab};

            m_audioSourcesPools[i].RequestPoolCreation( AudioChannelUtils.GetLimit(channel), prefabList );
        }
    }

    private bool CheckClipExists(string in_ID)
    {
        return m_audioClips.ContainsKey(in_ID);
    }

    /// <summary>
    /// Copies the entry's channel, loop flag and pitch mode onto one variant; every path of the
    /// same entry gets the same settings, and pitch strings other than the two listed mean no pitch
    /// change.
    /// </summary>
    private void InitAudioClip(AudioClipData in_audioClip, string in_path, AudioBankResource.AudioMetaData in_metaData)
    {
        in_audioClip.m_channel = in_metaData.Channel;
        in_audioClip.m_path = in_path;
        in_audioClip.m_playMode = (in_metaData.Looping) ? PlayMode.LOOPING : PlayMode.ONCE;
        switch (in_metaData.PitchMode)
        {
            case "Small_Variance":
                in_audioClip.m_pitchMode = PitchMode.SMALL_VARIANCE;
                break;
            case "Large_Variance":
                in_audioClip.m_pitchMode = PitchMode.LARGE_VARIANCE;
                break;
            default:
                in_audioClip.m_pitchMode = PitchMode.UNCHANGED;
                break;
        }
    }

    public string GetCurrentMusicTrack()
    {
        return m_musicPlayingName;
    }

    /// <summary>
    /// Same steps as LoadBank, but each clip loads through a coroutine and the variant is built in
    /// its completion callback before the next path is requested.
    /// </summary>
    IEnumerator LoadBankAsync( AudioBankResource in_resource )
    {
        AudioBankResource.AudioMetaData[] bankData = in_resource.GetAudioData();

        for( int iAudio = 0; iAudio < bankData.Length; iAudio ++ )
        {
            // Ids already present are left untouched and logged, so a second bank cannot replace
            // an id's variants.
            if( CheckClipExists( bankData[iAudio].Id ) )
            {
                LogUtils.ErrorLog(GetType() + "::LoadBankAsync: Audio Key " + bankData[iAudio].Id + " Already Exists while loading " + bankData[iAudio] );
                continue;
            }

            string[] paths = bankData[iAudio].ResourcePaths;
            List<AudioClipData> clipData = new List<AudioClipData>();
            for( int iPath=0; iPath<paths.Length; ++ iPath )
            {
                yield return StartCoroutine( AssetBundleLoaderSystem.LoadResourceAsync<AudioClip>( paths[iPath], ".wav", delegate(AudioClip in_loadedAudioClip)
                    {
                        if( in_loadedAudioClip != null )
                        {
                            AudioClipData audioClip = new AudioClipData();

                            InitAudioClip(audioClip, paths[iPath], bankData[iAudio]);

                            int refCount = 0;
                            if( m_resourceReferenceCounts.TryGetValue(audioClip.m_path, out refCount) )
                            {
                                refCount ++;
                                DictionaryUtils.AddOrUpdate(m_resourceReferenceCounts, audioClip.m_path, refCount);
                            }
                            else
                            {
                                m_resourceReferenceCounts.Add(audioClip.m_path, 1);
                                m_audioClipFiles.Add(audioClip.m_path, in_loadedAudioClip);
                            }

                            if( m_audioClipFiles.TryGetValue(audioClip.m_path, out audioClip.m_audioClip) )
                            {
                                clipData.Add( audioClip );
                            }
                            else
                            {
                                LogUtils.ErrorLog(GetType() + "::LoadBankAsync failed to assign AudioClip" + audioClip.m_path);
                            }
                        }
                    }) );
            }

            // Ids with no loaded clip get no table entry, which makes Play and Stop log a warning
            // for them.
            if (clipData.Count > 0)
            {
                m_audioClips.Add(bankData[iAudio].Id, clipData.ToArray() );
            }
            else
            {
                LogUtils.ErrorLog(GetType() + "::LoadBankAsync: no available clips for audio event " + bankData[iAudio].Id);
            }
        }
    }

    /// <summary>
    /// For each entry, loads every path, counts the new user of that path and points the variant at
    /// the first stored instance of the file, then stores the variants under the entry's id.
    /// </summary>
    void LoadBank( AudioBankResource in_resource )
    {
        AudioBankResource.AudioMetaData[] bankData = in_resource.GetAudioData();

        for( int iAudio = 0; iAudio < bankData.Length; iAudio ++ )
        {
            if( CheckClipExists( bankData[iAudio].Id ) )
            {
                LogUtils.ErrorLog(GetType() + "::LoadBank: Audio Key " + bankData[iAudio].Id + " Already Exists while loading " + bankData[iAudio] );
                continue;
            }

            string[] paths = bankData[iAudio].ResourcePaths;
            List<AudioClipData> clipData = new List<AudioClipData>( );
            for( int iPath=0; iPath<paths.Length; ++ iPath )
            {
                AudioClip loadedAudioClip = AssetBundleLoaderSystem.LoadResource<AudioClip>( paths[iPath], ".wav" );
                if( loadedAudioClip != null )
                {
                    AudioClipData audioClip = new AudioClipData();

                    InitAudioClip(audioClip, paths[iPath], bankData[iAudio]);

                    int refCount = 0;
                    // A path already loaded by another id keeps its first AudioClip instance; only
                    // the count rises.
                    if( m_resourceReferenceCounts.TryGetValue(audioClip.m_path, out refCount) )
                    {
                        refCount ++;
                        DictionaryUtils.AddOrUpdate(m_resourceReferenceCounts, audioClip.m_path, refCount);
                    }
                    else
                    {
                        m_resourceReferenceCounts.Add(audioClip.m_path, 1);
                        m_audioClipFiles.Add(audioClip.m_path, loadedAudioClip);
                    }

                    if( m_audioClipFiles.TryGetValue(audioClip.m_path, out audioClip.m_audioClip) )
                    {
                        clipData.Add( audioClip );
                    }
                    else
                    {
                        LogUtils.ErrorLog(GetType() + "::LoadBank failed to assign AudioClip" + audioClip.m_path);
                    }
                }
            }

            if (clipData.Count > 0)
            {
                m_audioClips.Add(bankData[iAudio].Id, clipData.ToArray() );
            }
            else
            {
                LogUtils.ErrorLog(GetType() + "::LoadBank: no available clips for audio event " + bankData[iAudio].Id);
            }
        }
    }

    /// <summary>
    /// True when the id was started within the retrigger window, measured in unscaled time so
    /// pausing via time scale does not affect it.
    /// </summary>
    bool HasJustPlayed(string in_soundId)
    {
        // was this sound triggered within the retrigger buffer time
        float currentTime = Time.unscaledTime;
        PreviousPlayInformation previousPlay;
        if (m_previousPlayInfo.TryGetValue(in_soundId, out previousPlay) && 
            currentTime <= previousPlay.m_time + k_soundRetriggerBufferTime)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Picks a uniform variant index; with more than one variant and a stored previous pick, a
    /// repeat moves to the next index, wrapping, so three variants after a pick of 2 give 0 instead
    /// of 2 again.
    /// </summary>
    int ChooseRandomClipIndex(string in_soundId, AudioClipData[] in_clips)
    {
        int randomSelection = Random.Range(0, in_clips.Length);
        PreviousPlayInformation previousPlay;
        if (in_clips.Length > 1 && m_previousPlayInfo.TryGetValue(in_soundId, out previousPlay) && 
            randomSelection == previousPlay.m_randomSelection &&
            randomSelection == previousPlay.m_randomSelection)
        {
            randomSelection += 1;
            if (randomSelection >= in_clips.Length)
            {
                randomSelection = 0;
            }

            previousPlay.m_randomSelection = randomSelection;
        }

        return randomSelection;
    }

    /// <summary>
    /// A fading source starts silent and DoFade raises it; otherwise its own level is 1 and the
    /// effective volume is channel volume times fade volume.
    /// </summary>
    void SetInitialVolume(AudioSourceData in_sourceData, AudioClipData in_data, float in_fadeTime)
    {
        // if fading in, start at 0
        if (in_fadeTime > 0)
        {
            in_sourceData.Volume = 0.0f;
            in_sourceData.AudioSource.volume = 0;
        }
        else
        {
            in_sourceData.Volume = 1.0f;
            in_sourceData.AudioSource.volume = m_channelVolumes[(int)in_data.m_channel] * m_fadeVolumes[(int)in_data.m_channel];
        }
    }

    /// <summary>
    /// Looping sources are locked in the pool, which RestartActiveAudio uses to find them and Stop
    /// clears.
    /// </summary>
    static void SetPlayMode(AudioSourceData in_sourceData, AudioClipData in_data, PooledGameObject in_pooledItem)
    {
        switch (in_data.m_playMode)
        {
            case PlayMode.ONCE:
                in_sourceData.AudioSource.loop = false;
                in_pooledItem.IsLocked = false;
                break;
            case PlayMode.LOOPING:
                in_sourceData.AudioSource.loop = true;
                in_pooledItem.IsLocked = true;
                break;
        }
    }

    /// <summary>
    /// Pitch is reset on every play because pooled sources keep the pitch from their previous use.
    /// </summary>
    static void SetPitchVariance(AudioSourceData in_sourceData, AudioClipData in_data)
    {
        float randomise = 0;
        switch (in_data.m_pitchMode)
        {
            case PitchMode.UNCHANGED:
                in_sourceData.AudioSource.pitch = 1.0f;
                break;
            case PitchMode.SMALL_VARIANCE:
                randomise = Random.Range(-k_smallPitchVariance, k_smallPitchVariance);
                in_sourceData.AudioSource.pitch = 1.0f + randomise;
                break;
            case PitchMode.LARGE_VARIANCE:
                randomise = Random.Range(-k_largePitchVariance, k_largePitchVariance);
                in_sourceData.AudioSource.pitch = 1.0f + randomise;
                break;

        }
    }

    /// <summary>
    /// Always stores a new record, so the play time and chosen variant reflect the latest start.
    /// </summary>
    void StorePlayInfo(string in_soundId, int in_randomSelection)
    {
        PreviousPlayInformation previousPlay = new PreviousPlayInformation();
        previousPlay.m_time = Time.unscaledTime;
        previousPlay.m_randomSelection = in_randomSelection;
        DictionaryUtils.AddOrUpdate(m_previousPlayInfo, in_soundId, previousPlay);
    }

    /// <summary>
    /// Any fade already running on the source is stopped first so two fades never pull the same
    /// level in different directions.
    /// </summary>
    private void FadeIn(string in_soundId, float in_fadeTime, AudioSourceData in_sourceData, AudioClipData in_data)
    {
        if (in_fadeTime > 0)
        {
            if(in_sourceData.FadeCoroutine != null)
            {
                StopCoroutine(in_sourceData.FadeCoroutine);
            }

            in_sourceData.FadeCoroutine = StartCoroutine(DoFade(1.0f, in_soundId, in_fadeTime, in_sourceData, in_data, null));
        }
    }

    /// <summary>
    /// Moves the source's own level toward the target by unscaled delta divided by fade time per
    /// frame, capped at the remaining distance; with a 0.5 second fade and 0.016 second frames each
    /// step is 0.032, so 0 to 1 takes about 32 frames.
    /// </summary>
    private IEnumerator DoFade(float in_target, string in_soundId, float in_fadeTime, AudioSourceData in_sourceData, AudioClipData in_data, Action in_completionDelegate = null)
    {
        while(in_sourceData.Volume != in_target)
        {
            float diff = in_target - in_sourceData.Volume;
            float inc = Mathf.Min(Time.getDeltaTime(Time.Channel.GAME_UNSCALED) / in_fadeTime, Mathf.Abs(diff));
            inc *= (diff > 0.0f) ? 1 : -1;

            in_sourceData.Volume += inc;

            in_sourceData.AudioSource.volume = m_channelVolumes[(int)in_data.m_channel] * in_sourceData.Volume * m_fadeVolumes[(int)in_data.m_channel];

            yield return null;
        }

        // Snaps exactly to the target, applies the final volume and runs the completion action,
        // which for fade-outs stops the source.
        in_sourceData.Volume = in_target;
        in_sourceData.AudioSource.volume = m_channelVolumes[(int)in_data.m_channel] * in_sourceData.Volume * m_fadeVolumes[(int)in_data.m_channel];
        if (in_completionDelegate != null)
        {
            in_completionDelegate();
        }

        in_sourceData.FadeCoroutine = null;
    }

    /// <summary>
    /// Schedules Play on unscaled time so a paused time scale does not hold the sound back.
    /// </summary>
    public void PlayDelayed(string in_soundId, float in_delay, float in_fadeTime = 0, int in_timeSamples = 0)
    {
        StartCoroutine(CoroutineUtils.ScheduleUnscaled(this, in_delay, () =>
        {
            AppSingleton<AudioSystem>.GetInstance().Play(in_soundId, in_fadeTime, in_timeSamples);
        }));
    }

    /// <summary>
    /// Plays one variant of the id on a pooled source of its channel, optionally fading in and
    /// starting at a sample offset.
    /// </summary>
    public void Play(string in_soundId, float in_fadeTime = 0, int in_timeSamples = 0)
    {
        if (HasJustPlayed(in_soundId))
        {
            return;
        }

        AudioClipData[] audioClips;
        if (m_audioClips.TryGetValue(in_soundId, out audioClips) == false)
        {
            LogUtils.WarningLog(GetType() + "::Play: No audio clips with id in bank: " + in_soundId);
            return;
        }


        int randomSelection = ChooseRandomClipIndex(in_soundId, audioClips);
        AudioClipData data = audioClips[randomSelection];

        // if this is a looping sound already playing then do not play a second copy!
        if (data.m_playMode == PlayMode.LOOPING && m_playingLoops.Contains(in_soundId))
        {
            return;
        }

        // if this is a looping sound then add it to the list of playing looing sounds
        if (data.m_playMode == PlayMode.LOOPING)
        {
            m_playingLoops.Add(in_soundId);
        }

        Maybe<PooledGameObject> pooledObject = m_audioSourcesPools[(int)data.m_channel].GetPooledObject( in_soundId,  Vector3.zero, Vector3.zero, Vector3.one );

        if (data.m_playMode == PlayMode.LOOPING && pooledObject.HasValue() == false)
        {
            m_playingLoops.Remove(in_soundId);
        }

        pooledObject.Select(
            (pooledItem) => 
            {
                AudioSourceData sourceData = pooledItem.GetComponent<AudioSourceData>();
                // The pooled source may still hold an earlier sound, so it is stopped before the
                // clip changes.
                sourceData.AudioSource.Stop();
                sourceData.AudioSource.clip = data.m_audioClip;

                // Only TOYS and AMBIENT sounds pass through listener effects; every other channel
                // bypasses them.
                if (data.m_channel == AudioChannel.TOYS || data.m_channel == AudioChannel.AMBIENT)
                    sourceData.AudioSource.bypassListenerEffects = false;
                else
                    sourceData.AudioSource.bypassListenerEffects = true;

                SetInitialVolume(sourceData, data, in_fadeTime);
                SetPlayMode(sourceData, data, pooledItem);
                SetPitchVariance(sourceData, data);

                // Playback restarts at 0 and jumps to the offset only when the clip is longer than
                // it; an offset of 50000 on a 44100-sample clip starts at 0.
                sourceData.AudioSource.timeSamples = 0;
                sourceData.AudioSource.Play();
                if (data.m_audioClip.samples > in_timeSamples)
                {
                    sourceData.AudioSource.timeSamples = in_timeSamples;
                }

                // set previous play information
                StorePlayInfo(in_soundId, randomSelection);

                FadeIn(in_soundId, in_fadeTime, sourceData, data);
            }
        );
    }

    /// <summary>
    /// Switches music to another track, doing nothing if it is already current; when the old track
    /// is found and stopped, the new one fades in, either immediately or after a delay when the
    /// lead time is negative, from the old track's sample position.
    /// </summary>
    public void PlayMusicTrack(string in_musicToPlay, float in_fadeTime = k_sagaMapMusicFadeTime, float in_timeDiffBetweenFades = k_musicLeadInTime)
    {
        if (m_musicPlayingName.Equals(in_musicToPlay))
        {
            return;
        }

        // With the default lead of 0.5, Stop waits 0.5 seconds before fading the old track while
        // the new one fades in at once; with -0.1 the old track fades immediately and the new one
        // starts 0.1 seconds later.
        if (string.IsNullOrEmpty(m_musicPlayingName) == false && AppSingleton<AudioSystem>.GetInstance().Stop(m_musicPlayingName, in_fadeTime, in_timeDiffBetweenFades))
        {
            if (in_timeDiffBetweenFades < 0.0f)
            {
                AppSingleton<AudioSystem>.GetInstance().PlayDelayed(in_musicToPlay, -in_timeDiffBetweenFades, in_fadeTime, m_timesamples);
            }
            else
            {
                AppSingleton<AudioSystem>.GetInstance().Play(in_musicToPlay, in_fadeTime, m_timesamples);
            }
            m_musicPlayingName = in_musicToPlay;
        }
        else
        {
            // Nothing was stopped, so the track plays at once with no fade and from the start.
            AppSingleton<AudioSystem>.GetInstance().Play(in_musicToPlay);
            m_musicPlayingName = in_musicToPlay;
        }
    }

    /// <summary>
    /// Fades out the current track; the stored name is cleared only when a playing source was
    /// found.
    /// </summary>
    public void EndMusicTrack(float in_fadeTime = k_sagaMapMusicFadeTime)
    {
        if (string.IsNullOrEmpty(m_musicPlayingName) == false && AppSingleton<AudioSystem>.GetInstance().Stop(m_musicPlayingName, in_fadeTime, 0.0f))
        {
            m_musicPlayingName = string.Empty;
        }
    }

    /// <summary>
    /// Unlisted themes fall back to the beach track.
    /// </summary>
    public string GetLevelMusicTrackToPlay(ThemeTypes.Theme in_theme)
    {
        switch (in_theme)
        {
            case ThemeTypes.Theme.BEACH:
                return "LevelBeachMusic"; 
            case ThemeTypes.Theme.JUNGLE:
                return "LevelJungleMusic";
            case ThemeTypes.Theme.MOUNTAIN:
                return "LevelMountainMusic";
            case ThemeTypes.Theme.SOCIAL:
                return "LevelSocialMusic";
            case ThemeTypes.Theme.TOWN:
                return "LevelTownMusic";
            case ThemeTypes.Theme.COURTYARD:
                return "LevelCourtyardMusic";
            case ThemeTypes.Theme.CASTLE:
                return "LevelCastleMusic";
            default:
                return "LevelBeachMusic"; 
        }
    }

    public string GetSagaMapMusicTrackToPlay(ThemeTypes.Theme in_theme)
    {
        switch (in_theme)
        {
            case ThemeTypes.Theme.BEACH:
                return "BeachMusic"; 
            case ThemeTypes.Theme.JUNGLE:
                return "JungleMusic";
            case ThemeTypes.Theme.MOUNTAIN:
                return "MountainMusic";
            case ThemeTypes.Theme.SOCIAL:
                return "SocialMusic";
            case ThemeTypes.Theme.TOWN:
                return "TownMusic";
            case ThemeTypes.Theme.COURTYARD:
                return "CourtyardMusic";
            case ThemeTypes.Theme.CASTLE:
                return "CastleMusic";
            default:
                return "BeachMusic";
        }
    }

    /// <summary>
    /// Returns true when at least one source playing the id was found; each found source is
    /// unlocked for reuse and stopped after the optional wait, immediately or by fading out.
    /// </summary>
    public bool Stop(string in_soundId, float in_fadeTime = 0, float in_waitTime = 0)
    {
        AudioClipData[] audioClips;
        if (m_audioClips.TryGetValue(in_soundId, out audioClips) == false)
        {
            LogUtils.WarningLog(GetType() + "::Stop: No audio clips with id in bank: " + in_soundId);
            return false;
        }

        bool stopped = false;

        if (m_audioSourcesPools == null)
            return stopped;

        for (int i = 0; i < audioClips.Length; i++)
        {
            AudioClipData data = audioClips[i];

            if (m_audioSourcesPools[(int)data.m_channel] != null)
            {
                // Sources are found by searching the channel's pool object for children matching
                // the sound id.
                Maybe<GameObject[]> onPool = GameObjectUtils.FindChildrenByName(m_audioSourcesPools[(int) data.m_channel].gameObject, in_soundId);
                if (onPool.HasValue())
                {
                    GameObject[] objectsToReturn = onPool.GetValue();
                    for (int iObject = 0; iObject < objectsToReturn.Length; iObject++)
                    {
                        PooledGameObject pooledItem = objectsToReturn[iObject].GetComponent<PooledGameObject>();
                        AudioSourceData sourceData = objectsToReturn[iObject].GetComponent<AudioSourceData>();

                        pooledItem.IsLocked = false;
                        
                        // Records where this source was in its clip so PlayMusicTrack can start
                        // the next track at the same offset.
                        m_timesamples = sourceData.AudioSource.timeSamples;

                        if (in_waitTime > 0)
                        {
                            StartCoroutine(CoroutineUtils.Schedule(in_waitTime, () =>
                            {
                                if (in_fadeTime <= 0.0f)
                                {
                                    sourceData.AudioSource.Stop();
                                }
                                else
                                {
                                    FadeOut(in_soundId, in_fadeTime, sourceData, data);
                                }
                            }));
                        }
                        else if (in_fadeTime <= 0.0f)
                        {
                            sourceData.AudioSource.Stop();
                        }
                        else
                        {
                            FadeOut(in_soundId, in_fadeTime, sourceData, data);
                        }

                        if (data.m_playMode == PlayMode.LOOPING)
                        {
                            m_playingLoops.Remove(in_soundId);
                        }

                        stopped = true;
                    }
                }
            }
        }

        return stopped;
    }

    /// <summary>
    /// Fades the source's own level to 0 and then stops it; a non-positive fade time does nothing
    /// here, as callers stop directly in that case.
    /// </summary>
    private void FadeOut(string in_soundId, float in_fadeTime, AudioSourceData in_sourceData, AudioClipData in_data)
    {
        if (in_fadeTime > 0)
        {
            if(in_sourceData.FadeCoroutine != null)
            {
                StopCoroutine(in_sourceData.FadeCoroutine);
            }

            in_sourceData.FadeCoroutine = StartCoroutine(DoFade(0, in_soundId, in_fadeTime, in_sourceData, in_data, in_sourceData.AudioSource.Stop));
        }
    }

    /// <summary>
    /// Returns every item of the channel's pool through AudioSystemPool.ReturnAllItems without
    /// going through the per-id bookkeeping that Stop by id performs.
    /// </summary>
    public void Stop( AudioChannel in_channel )
    {
        m_audioSourcesPools[(int)in_channel].ReturnAllItems();
    }

    /// <summary>
    /// Unloads the clip of each non-null variant and empties the id table.
    /// </summary>
    public override void OnRelease()
    {
        foreach(KeyValuePair<string, AudioClipData[]> data in m_audioClips)
        {
            for(int i = 0; i < data.Value.Length; ++i )
            {
                if(data.Value[i] == null)
                    continue;

                Resources.UnloadAsset(data.Value[i].m_audioClip);
            }
        }

        m_audioClips.Clear();
    }

    /// <summary>
    /// Requires Camera.main to carry an AudioLowPassFilter; the cutoff tween ignores time scale
    /// because of SetUpdate(true).
    /// </summary>
    public void ActivateLowPassFilter()
    {
        AudioLowPassFilter lpf = Camera.main.gameObject.GetComponent<AudioLowPassFilter>();
        lpf.enabled = true;
        DOTween.To( () => lpf.cutoffFrequency, (freq) => lpf.cutoffFrequency = freq, k_lowPassLowFreq, k_lowpassFadeTime).SetEase(Ease.OutQuad).SetUpdate(true);
    }

    public void DeactivateLowPassFilter()
    {
        AudioLowPassFilter lpf = Camera.main.gameObject.GetComponent<AudioLowPassFilter>();
        // The filter is disabled only after the cutoff reaches the high frequency, so the change
        // is heard as a smooth opening.
        DOTween.To( () => lpf.cutoffFrequency, (freq) => lpf.cutoffFrequency = freq, k_lowPassHighFreq, k_lowpassFadeTime).SetEase(Ease.OutQuad).SetUpdate(true).OnComplete(() => lpf.enabled = false);
    }

    /// <summary>
    /// Stops and replays each locked source in every pool, which Play sets only for looping sounds.
    /// </summary>
    public void RestartActiveAudio()
    {
        // restart all looping audio from the beginning
        for (int i = 0; i < m_audioSourcesPools.Length; ++ i)
        {
            GameObject parent = m_audioSourcesPools[i].gameObject;

            for (int iChild = 0; iChild < parent.transform.childCount; iChild ++)
            {
                GameObject child = parent.transform.GetChild(iChild).gameObject;
                PooledGameObject pooledItem = child.GetComponent<PooledGameObject>();
                AudioSourceData sourceData = child.GetComponent<AudioSourceData>();

                if (pooledItem.IsLocked == false)
                {
                    continue;
                }

                sourceData.AudioSource.Stop();
                sourceData.AudioSource.Play();
            }
        }
    }

    /// <summary>
    /// Tweens the channel's fade multiplier and pushes the current value to all its sources on each
    /// update and at the end, leaving the channel volume alone.
    /// </summary>
    public void FadeChannelVolume(AudioChannel in_channel, float in_targetVolume, float in_fadeTime = k_channelFadeTime)
    {
        DOTween.To( () => m_fadeVolumes[(int)in_channel],
                         (vol) => m_fadeVolumes[(int)in_channel] = vol,
                         in_targetVolume, in_fadeTime).SetEase(Ease.OutQuad).SetUpdate(true).OnUpdate(()=>
        {
            SetFadeVolume(in_channel,m_fadeVolumes[(int)in_channel]);
        }).OnComplete(()=>
        {
            SetFadeVolume(in_channel,m_fadeVolumes[(int)in_channel]);
        });
    }

    /// <summary>
    /// Clamps to 0 to 1 and reapplies the volume product to every source under the channel's pool,
    /// idle ones included.
    /// </summary>
    public void SetFadeVolume( AudioChannel in_channel, float in_volume )
    {
        in_volume = Mathf.Clamp( in_volume, 0, 1 );
        m_fadeVolumes[ (int)in_channel ] = in_volume;

        // update all sources
        AudioSourceData[] pools = m_audioSourcesPools[ (int)in_channel ].GetComponentsInChildren<AudioSourceData>();
        for( int i = 0; i< pools.Length; i++ )
        {
            pools[i].AudioSource.volume = m_channelVolumes[ (int)in_channel ] * m_fadeVolumes[ (int)in_channel ] * pools[i].Volume;
        }
    }

    /// <summary>
    /// Same update as SetFadeVolume, but changes the channel volume; a request of 1.4 is stored as
    /// 1.
    /// </summary>
    public void SetChannelVolume( AudioChannel in_channel, float in_volume )
    {
        in_volume = Mathf.Clamp( in_volume, 0, 1 );
        m_channelVolumes[ (int)in_channel ] = in_volume;

        // update all sources
        AudioSourceData[] pools = m_audioSourcesPools[ (int)in_channel ].GetComponentsInChildren<AudioSourceData>();
        for( int i = 0; i< pools.Length; i++ )
        {
            pools[i].AudioSource.volume = m_channelVolumes[ (int)in_channel ] * m_fadeVolumes[ (int)in_channel ] *  pools[i].Volume;
        }
    }

    void MuteChannel( AudioChannel in_channel )
    {
        SetChannelVolume( in_channel, 0 );
    }

    /// <summary>
    /// Restores the channel's configured volume rather than the level it had before muting.
    /// </summary>
    void UnmuteChannel( AudioChannel in_channel )
    {
        SetChannelVolume( in_channel, AudioChannelUtils.GetVolume(in_channel) );
    }

    /// <summary>
    /// Fades every channel's multiplier to 0 over the channel fade time; mute settings are
    /// unchanged, so FadeAllAudioIn brings back the previous mix.
    /// </summary>
    public void FadeAllAudioOut()
    {
        for( int i = 0; i < (int)AudioChannel.TOTAL; ++i )
        {
            FadeChannelVolume( (AudioChannel)i, 0, k_channelFadeTime);
        }
    }

    public void FadeAllAudioIn()
    {
        for( int i = 0; i < (int)AudioChannel.TOTAL; ++i )
        {
            FadeChannelVolume( (AudioChannel)i, k_fullVolume, k_channelFadeTime);
        }
    }

    void MuteAll()
    {
        for( int i = 0; i < (int)AudioChannel.TOTAL; ++i )
        {
            MuteChannel( (AudioChannel)i );
        }
    }

    void UnmuteAll()
    {
        for( int i = 0; i < (int)AudioChannel.TOTAL; ++i )
        {
            UnmuteChannel( (AudioChannel)i );
        }
    }

    public AudioState GetCurrentAudioState()
    {
        return m_currentAudioState;
    }

    /// <summary>
    /// Applies the state through mute and unmute calls and persists it to PlayerPrefs; SFX_ONLY
    /// unmutes everything and then mutes MUSIC. The value is saved even when the switch only logged
    /// a warning.
    /// </summary>
    public void SetCurrentAudioState(AudioState in_state)
    {
        m_currentAudioState = in_state;

        switch (m_currentAudioState)
        {
            case AudioState.PLAY_ALL:
                UnmuteAll();
                break;
            case AudioState.SFX_ONLY:
                UnmuteAll();
                MuteChannel(AudioChannel.MUSIC);
                break;
            case AudioState.NONE:
                MuteAll();
                break;
            default:
                LogUtils.WarningLog(GetType() + ": Invalid audio state selected");
                break;
        }

        PlayerPrefs.SetInt(k_savedAudioStateKey, (int) m_currentAudioState);
        PlayerPrefs.Save();
    }

    public bool IsExternalMusicPlaying()
    {
        return false;
    }
}
