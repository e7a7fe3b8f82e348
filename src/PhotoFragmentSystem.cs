/*
 * Plays a UI ceremony for the photo fragment awarded by a completed level. The new fragment flies
 * from a map marker to the centre, the photo's earlier fragments slide in, and a completed-photo
 * view plays if this fragment finishes the set. A game event that may start dialogue then fires,
 * and the view is torn down. A private State enum names the steps, and ChangeState runs the entry
 * action of each. Each step moves to the next from a tween or scheduled callback, so the sequence
 * is chained asynchronously. The steps share m_lastCollectedFragment, m_fragmentObjects and
 * m_onCeremonyComplete, which PlayCeremony sets before entering SHOW_COLLECTED.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class PhotoFragmentSystem : SceneSingleton<PhotoFragmentSystem>
{
    /// <summary>
    /// Holds one fragment's photo name, sprite key and level index. FragmentNumber is treated as
    /// 1-based: fragment 3 implies fragments 1 and 2 were collected before it.
    /// </summary>
    public class PhotoFragment
    {
        public PhotoFragment(string in_photo, int in_fragmentNumber, string in_spriteKey, int in_levelIndex)
        {
            m_photo = in_photo;
            m_fragmentNumber = in_fragmentNumber;
            m_spriteKey = in_spriteKey;
            m_levelIndex = in_levelIndex;
        }

        public string Photo
        {
            get { return m_photo; }
        }
        public int FragmentNumber
        {
            get { return m_fragmentNumber; }
        }
        public string SpriteKey
        {
            get { return m_spriteKey; }
        }
        public int LevelIndex
        {
            get { return m_levelIndex; }
        }

        private int m_fragmentNumber;
        private int m_levelIndex;
        private string m_photo = string.Empty;
        private string m_spriteKey = string.Empty;
    }

    /// <summary>
    /// Combined with the photo name as "{prefix}{photo}/{photo}", so a photo named "Beach" uses the
    /// atlas path "Photos/Beach/Beach".
    /// </summary>
    public const string k_atlasPrefix = "Photos/";

    private const string k_dialogueEventTriggerPrefix = "PhotoFragmentUnlocked";
    private const string k_fragmentPrefabPath = "PhotoFragmentUI/Prefabs/PhotoFragment";
    private const string k_photoPrefabPath = "PhotoFragmentUI/Prefabs/PhotoComplete";
    private const string k_rootName = "PhotoRoot";
    private const string k_photoAreaName = "PhotoArea";

    /// <summary>
    /// All ceremony timings are in seconds.
    /// </summary>
    private const float k_collectedPhotoCeremonyLength = 1f;
    private const float k_previousPhotoCeremonyLength = 0.5f;
    /// <summary>
    /// Earlier fragment i slides in over 0.5 + 0.5 * i seconds, so three earlier fragments take
    /// 0.5, 1.0 and 1.5 seconds.
    /// </summary>
    private const float k_previousPhotoStaggering = 0.5f;
    private const float k_delayBeforeAssembled = 0.3f;
    private const float k_delayBeforeDialogue = 0.3f;

    private BlurImageController m_blurController;
    private DialogueSystem m_dialogueSystem;
    private PhotoFragment m_lastCollectedFragment;
    private GameObject m_completedPhoto;
    private GameObject m_photoArea;
    private GameObject m_root;
    private GameObject m_fragmentPrefab;
    private GameObject m_completedPhotoPrefab;
    private Vector3 m_currentMarkerPosition;
    private Action m_onCeremonyComplete;
    /// <summary>
    /// Owns every loose fragment piece currently on screen; ClearFragments destroys them and
    /// empties the list.
    /// </summary>
    private List<GameObject> m_fragmentObjects = new List<GameObject>();

    public override void OnAwake()
    {
        // Metadata is loaded before any fragment or sprite lookup can run.
        PhotoFragmentsMetadata.Load();

        m_blurController = GetComponent<BlurImageController>();

        // PhotoArea parents every instantiated fragment and completed photo. PhotoRoot is the
        // object toggled to show or hide the whole ceremony.
        GameObject photoArea = GameObjectUtils.FindChildByName(gameObject, k_photoAreaName).GetValue();
        this.m_photoArea = photoArea;

        GameObject root = GameObjectUtils.FindChildByName(gameObject, k_rootName).GetValue();
        this.m_root = root;

        Canvas local = GetComponent<Canvas>();
        local.worldCamera = Camera.main;
    }

    private void Start()
    {
        m_dialogueSystem = SceneSingleton<DialogueSystem>.GetInstance();
        m_fragmentPrefab = Resources.Load<GameObject>(k_fragmentPrefabPath);
        m_completedPhotoPrefab = Resources.Load<GameObject>(k_photoPrefabPath);
        // The root stays hidden until ShowCollectedFragment activates it.
        m_root.SetActive(false);
    }

    /// <summary>
    /// No current state is stored; each call just runs the entry action for the requested state.
    /// </summary>
    private void ChangeState(State in_nextState)
    {
        switch (in_nextState)
        {
            case State.SHOW_COLLECTED:
                ShowCollectedFragment(m_lastCollectedFragment);
                break;
            case State.SHOW_ASSEMBLE:
                // Fragment 1 has no earlier pieces to assemble, so assembly is skipped.
                if (m_lastCollectedFragment.FragmentNumber > 1)
                {
                    StartCoroutine(CoroutineUtils.Schedule(k_delayBeforeAssembled, AssemblePhoto));
                }
                else
                {
                    ChangeState(State.SHOW_COMPLETE);
                }
                break;
            case State.SHOW_COMPLETE:
                TryShowCompletedPhoto();
                break;
            case State.SHOW_DIALOGUE:
                StartCoroutine(CoroutineUtils.Schedule(k_delayBeforeDialogue, ShowDialogue));
                break;
            case State.INACTIVE:
                // Teardown removes the pieces, the completed photo, the root and the blur before
                // notifying the caller.
                ClearFragments();

                if (m_completedPhoto != null)
                {
                    Destroy(m_completedPhoto);
                }

                m_root.SetActive(false);
                m_blurController.ShowBlur(false);

                if (m_onCeremonyComplete != null)
                {
                    m_onCeremonyComplete();
                }
                break;
        }
    }

    /// <summary>
    /// True when the metadata maps this level's island name and progress number to a fragment.
    /// </summary>
    public bool DoesLevelContainFragment(LevelsListSystem.LevelInfo in_levelInfo)
    {
        return PhotoFragmentsMetadata.TryGetFragmentForLevel(in_levelInfo.IslandName, in_levelInfo.ProgressNumber).HasValue();
    }

    public void PlayCeremonyForHighestCompletedLevel(LevelsListSystem.LevelInfo in_highestCompletedLevelInfo, Action in_onCompleteOrSkipped, Vector3 in_markerPosition)
    {
        PlayCeremony(in_highestCompletedLevelInfo.IslandName, in_highestCompletedLevelInfo.ProgressNumber, in_onCompleteOrSkipped, in_markerPosition);
    }

    public void PlayCeremonyForHighestCompletedLevel(string in_islandName, int in_highestCompletedLevelNumber, Action in_onCompleteOrSkipped, Vector3 in_markerPosition)
    {
        PlayCeremony(in_islandName, in_highestCompletedLevelNumber, in_onCompleteOrSkipped, in_markerPosition);
    }

    /// <summary>
    /// When the level awards no fragment, the callback runs at once and nothing is shown. The
    /// marker position is stored in either case.
    /// </summary>
    private void PlayCeremony(string in_islandName, int highestCompletedLevelNumber, Action in_onComplete, Vector3 in_markerPosition)
    {
        Maybe<PhotoFragment> photoFragment = PhotoFragmentsMetadata.TryGetFragmentForLevel(in_islandName, highestCompletedLevelNumber);
        m_currentMarkerPosition = in_markerPosition;

        if (!photoFragment.HasValue())
        {
            if (in_onComplete != null)
            {
                in_onComplete();
            }

            return;
        }

        m_onCeremonyComplete = in_onComplete;
        m_lastCollectedFragment = photoFragment.GetValue();
        ChangeState(State.SHOW_COLLECTED);
    }

    /// <summary>
    /// Unsubscribes first, so a later dialogue finishing does not repeat the teardown.
    /// </summary>
    private void OnDialogueComplete()
    {
        if (m_dialogueSystem != null)
        {
            m_dialogueSystem.OnDialogueFinished -= OnDialogueComplete;
        }

        ChangeState(State.INACTIVE);
    }

    /// <summary>
    /// Recreates the earlier pieces from the first FragmentNumber - 1 sprite entries. Each piece
    /// starts 500 units out along its entry's cardinal direction and slides to the centre. For
    /// fragment 4, pieces 0 to 2 are built with move durations of 0.5, 1.0 and 1.5 seconds. The
    /// local named delay is actually the move duration.
    /// </summary>
    private void AssemblePhoto()
    {
        PhotoFragmentsMetadata.Metadata.SpriteData[] allSprites = PhotoFragmentsMetadata.GetAllSpriteDataForPhoto(m_lastCollectedFragment.Photo);

        int numberOfFragments = m_lastCollectedFragment.FragmentNumber - 1;
        GameObject piece = null;
        RectTransform pieceTransform = null;
        for (int i = 0; i < numberOfFragments; i++)
        {
            piece = InstantiateFragment(m_lastCollectedFragment.Photo, allSprites[i].SpriteKey);
            m_fragmentObjects.Add(piece);

            pieceTransform = piece.GetComponent<RectTransform>();
            Vector3 startingOffet = VectorUtils.GetVectorForCardinalDirection(allSprites[i].Direction) * 500.0f;
            pieceTransform.localPosition = startingOffet;

            float delay = k_previousPhotoCeremonyLength + k_previousPhotoStaggering * i;
            Tweener tween = pieceTransform.DOLocalMove(Vector3.zero, delay);

            // The last piece has the longest duration, so its completion marks the end of all the
            // slides.
            if (i == numberOfFragments - 1)
            {
                tween.OnComplete(() =>
                {
                    ChangeState(State.SHOW_COMPLETE);
                });
            }
        }
    }

    /// <summary>
    /// Clears any leftover pieces, then spawns the new fragment at zero scale. It grows to full
    /// size while moving to the local origin over one second; the end of the move starts assembly.
    /// </summary>
    private void ShowCollectedFragment(PhotoFragment in_fragment)
    {
        m_root.SetActive(true);
        m_blurController.ShowBlur(true);

        ClearFragments();

        GameObject fragmentObject = InstantiateFragment(in_fragment.Photo, in_fragment.SpriteKey);
        m_fragmentObjects.Add(fragmentObject);

        RectTransform fragmentTransform = fragmentObject.GetComponent<RectTransform>();
        fragmentTransform.localScale = Vector3.zero;
        // Set after InstantiateFragment has zeroed the local position, so the piece starts at the
        // marker's world position.
        fragmentTransform.position = m_currentMarkerPosition;

        fragmentTransform.DOLocalMove(Vector3.zero, k_collectedPhotoCeremonyLength)
            .OnComplete(() =>
            {
                ChangeState(State.SHOW_ASSEMBLE);
            });

        fragmentTransform.DOScale(Vector3.one, k_collectedPhotoCeremonyLength);
    }

    /// <summary>
    /// The photo counts as complete when FragmentNumber is at least the number of sprites; with 4
    /// sprites, only fragment 4 or higher shows the completed photo. The loose pieces stay visible
    /// until the photo controller reports its ceremony done.
    /// </summary>
    private void TryShowCompletedPhoto()
    {
        PhotoFragmentsMetadata.Metadata.SpriteData[] allSprites = PhotoFragmentsMetadata.GetAllSpriteDataForPhoto(m_lastCollectedFragment.Photo);

        if (m_lastCollectedFragment.FragmentNumber >= allSprites.Length)
        {
            m_completedPhoto = Instantiate(m_completedPhotoPrefab);
            // Reparented, then reset in local space, so the prefab sits centred in PhotoArea at
            // unit scale.
            m_completedPhoto.transform.SetParent(m_photoArea.transform);
            RectTransform photoTransform = m_completedPhoto.GetComponent<RectTransform>();
            photoTransform.localScale = Vector3.one;
            photoTransform.localRotation = Quaternion.identity;
            photoTransform.localPosition = Vector3.zero;

            UIPhotoController completedPhotoController = m_completedPhoto.GetComponent<UIPhotoController>();

            completedPhotoController.BeginCeremony(
                m_lastCollectedFragment.Photo, 
                () =>
                {
                    this.ClearFragments();
                    this.ChangeState(State.SHOW_DIALOGUE);
                }
            );
        }
        else
        {
            ChangeState(State.SHOW_DIALOGUE);
        }
    }

    private void ShowDialogue()
    {
        // Produces names such as "PhotoFragmentUnlocked_Beach_2".
        string triggerName = string.Format("{0}_{1}_{2}", k_dialogueEventTriggerPrefix, m_lastCollectedFragment.Photo, m_lastCollectedFragment.FragmentNumber);
        Boolean triggered = GameEvent.TriggerGameEventThatMayStartDialogue(triggerName);

        // When the event started a dialogue, teardown waits for OnDialogueFinished; otherwise it
        // happens now.
        if (triggered)
        {
            m_dialogueSystem.OnDialogueFinished += OnDialogueComplete;
        }
        else
        {
            ChangeState(State.INACTIVE);
        }
    }

    private void ClearFragments()
    {
        // Destroys pieces from last to first, then empties the list so no destroyed object is
        // reused.
        for (int i = m_fragmentObjects.Count - 1; i >= 0; --i)
        {
            Destroy(m_fragmentObjects[i]);
        }

        m_fragmentObjects.Clear();
    }

    /// <summary>
    /// Builds one fragment under PhotoArea with an identity local transform and points its sprite
    /// setter at the photo's atlas and the given sprite key.
    /// </summary>
    private GameObject InstantiateFragment(string in_photoName, string in_spriteKey)
    {
        GameObject fragment = Instantiate(m_fragmentPrefab);
        fragment.transform.SetParent(m_photoArea.transform);
        RectTransform fragmentTransform = fragment.GetComponent<RectTransform>();
        fragmentTransform.localScale = Vector3.one;
        fragmentTransform.localRotation = Quaternion.identity;
        fragmentTransform.localPosition = Vector3.zero;

        UISpriteSetter setter = fragment.GetComponent<UISpriteSetter>();
        setter.SetAtlasAndSprite(string.Format("{0}{1}/{1}", k_atlasPrefix, in_photoName), in_spriteKey);

        return fragment;
    }

    private enum State
    {
        INACTIVE,
        SHOW_COLLECTED,
        SHOW_ASSEMBLE,
        SHOW_COMPLETE,
        SHOW_DIALOGUE
    };
}
