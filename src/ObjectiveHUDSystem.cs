/*
 * Keeps an "activated/total" counter HUD for the current objective and animates each collection
 * into it. Start subscribes InitObjHUD to objective initialisation and OnActiveRoomChanged to room
 * segment changes, then hides the HUD. InitObjHUD resets the counts, sets the sprite and fetches
 * the current room's icon pool, which ShowCollectedObjUI needs before it can spawn an icon. Each
 * fly-in raises m_collectionCeremoniesActive. It falls when the punch that follows completes, when
 * that punch is skipped because one is already running, or when either tween is killed early, so
 * AreAllCollectionCeremoniesComplete reports when every animation has settled.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// System for the objective HUD
/// Should be scene singleton at Game scene level
/// </summary>
public class ObjectiveHUDSystem : SceneSingleton<ObjectiveHUDSystem>
{
    // Const string def
    private const string k_hudParentName = "ObjHUDRoot";
    /// <summary>
    /// Names of the child objects searched under the HUD root, plus the pooled icon name and the
    /// pool name looked up in the current room's PoolsManager.
    /// </summary>
    private const string k_objectiveImage = "ObjImage";
    private const string k_flashImage = "Flash";
    private const string k_pooledObjectiveName = "Objective";
    private const string k_objectivePoolName = "ObjectiveHUDIcons";

    // const float def
    private const float k_iconTweenTime = 0.5f;
    private const float k_scaleTime = 0.2f;
    /// <summary>
    /// Fly-in icons start at half size and grow to full size over k_scaleTime while they travel for
    /// the longer k_iconTweenTime.
    /// </summary>
    private const float k_initialScaleRatio = 0.5f;

    // runtime data
    private int m_activatedObjectives = 0;
    /// <summary>
    /// Shown as activated over total, so 2 of a target of 5 reads "2/5".
    /// </summary>
    private int m_totalObjectives = 0;

    // ref
    private GameObject m_hudParent;
    private TMP_Text m_objNumbers;
    private UISpriteSetter m_objImage;
    private GleamAnimator m_gleamAnimator;
    private Image m_flashImage;

    // tw ref
    private Sequence m_punchSequence;

    // editor prop ref
    public GameObject m_objHUDIconPrefab;

    /// <summary>
    /// Count of fly-ins and punches still running; every increment in ShowCollectedObjUI is matched
    /// by exactly one decrement on whichever path the animation ends.
    /// </summary>
    private int m_collectionCeremoniesActive = 0;

    /// <summary>
    /// Refetched on init and on every room segment change, because the pool belongs to the current
    /// room's systems.
    /// </summary>
    private PoolsManagerPool m_objectiveHUDPool = null;

    public override void OnAwake()
    {
        // GameObject.Find only returns active objects, so the root must be active at awake; Start
        // hides it afterwards.
        m_hudParent = GameObject.Find(k_hudParentName);
        m_objImage = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(m_hudParent, k_objectiveImage).GetValueOrDefault(null);
        m_gleamAnimator = m_objImage.gameObject.GetComponent<GleamAnimator>();
        m_flashImage = GameObjectUtils.FindComponentFromChildObject<Image>(m_hudParent, k_flashImage).GetValueOrDefault(null);
        m_objNumbers = m_hudParent.GetComponentInChildren<TMP_Text>();
    }

    private void Start()
    {
        // Both subscriptions are removed in OnRelease.
        SceneSingleton<RoomStreamingSystem>.GetInstance().OnCurrentSegmentChange += this.OnActiveRoomChanged;

        AppSingleton<ObjectiveSystem>.GetInstance().OnObjectiveInitialised += this.InitObjHUD;

        HideHUD();
    }

    public void InitObjHUD(string in_description, ObjectiveUtils.ObjectiveTypes in_type, string in_objectiveName, int in_target)
    {
        m_objImage.SetSprite(ObjectiveUtils.GetObjectiveUISprite(in_type, in_objectiveName));

        // The flash stays at zero scale, and so invisible, until a punch scales it up to 1.
        m_flashImage.rectTransform.localScale = Vector3.zero;

        m_activatedObjectives = 0;
        m_totalObjectives = in_target;

        UpdateHUD();

        // The pool is fetched here as well as on room changes, so a fly-in right after init has a
        // pool to draw from.
        FindObjectivePool();
    }

    private void OnActiveRoomChanged(string in_segmentName)
    {
        FindObjectivePool();
    }

    public void ObjectiveActivated(Vector3 in_position)
    {
        ShowCollectedObjUI(in_position);
    }

    private void UpdateHUD()
    {
        SetObjectiveText();
    }

    private void SetObjectiveText()
    {
        m_objNumbers.text = m_activatedObjectives.ToString() + "/" + m_totalObjectives.ToString();
    }

    public void HideHUD()
    {
        // Collapses the flash and stops the gleam before deactivating, so nothing is mid-animation
        // when the HUD is next shown.
        m_flashImage.rectTransform.localScale = Vector3.zero;

        m_gleamAnimator.Stop();

        m_hudParent.SetActive(false);
    }

    public void ShowHUD()
    {
        m_hudParent.SetActive(true);
    }

    private void FindObjectivePool()
    {
        var poolsManager = SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<PoolsManager>().GetValue();
        m_objectiveHUDPool = poolsManager.TryGetPool(k_objectivePoolName).GetValue();
    }

    // To be called by something else when the object gets collected to fly the object into HUD
    public void ShowCollectedObjUI(Vector3 in_position)
    {
        // Projects the world point to the screen and back with z set to the negated main camera
        // depth, so the icon spawns where the collected object appears on screen.
        Vector3 worldPosition = in_position;
        Vector3 screenPos = Camera.main.WorldToScreenPoint(worldPosition);
        screenPos.z = -Camera.main.depth;
        worldPosition = Camera.main.ScreenToWorldPoint(screenPos);

        GameObject hudIcon = m_objectiveHUDPool.GetPooledObject(k_pooledObjectiveName, worldPosition, Vector3.zero, Vector3.one).GetValue().gameObject;

        // Copies the HUD image's current sprite, so the flying icon matches the objective set in
        // InitObjHUD.
        hudIcon.gameObject.GetComponent<Image>().sprite = m_objImage.GetComponent<Image>().sprite;

        RectTransform tempRect = hudIcon.GetComponent<RectTransform>();
        // Parenting to the objective image makes the later move to local zero end exactly on that
        // image.
        tempRect.SetParent(m_objImage.transform);
        tempRect.localScale = Vector3.one * k_initialScaleRatio;
        tempRect.localRotation = Quaternion.identity;

        ++m_collectionCeremoniesActive;

        tempRect.DOScale(Vector3.one, k_scaleTime);
        // DOTween also runs OnKill after a tween completes, so this flag limits the decrement to
        // flights that were interrupted; completed flights hand their count on to
        // PunchObjectiveBar.
        bool arrived = false;
        tempRect.DOLocalMove(Vector3.zero, k_iconTweenTime).SetEase(Ease.InCubic).OnComplete(() => {
            arrived = true;
            GameObjectUtils.ReleasePooledObjectOrDestory(hudIcon, 0.0f);

            PunchObjectiveBar();
            // The counter only rises when the icon lands, so the text lags the collection by
            // k_iconTweenTime.
            ++m_activatedObjectives;
            UpdateHUD();
        }).OnKill(() => {
            if (!arrived)
            {
                --m_collectionCeremoniesActive;
            }
        });
    }

    public float GetIconFlyTime()
    {
        // Lets callers know the 0.5 second delay between ShowCollectedObjUI and the counter
        // update.
        return k_iconTweenTime;
    }

    private void PunchObjectiveBar()
    {
        // A punch already running absorbs this one: the ceremony count is released at once instead
        // of restarting the animation.
        if (m_punchSequence != null)
        {
            --m_collectionCeremoniesActive;
            return;
        }

        // Resets scales and flash alpha so each punch starts from rest.
        m_objNumbers.transform.localScale = Vector3.one;
        m_objImage.transform.localScale = Vector3.one;
        m_flashImage.rectTransform.localScale = Vector3.zero;
        m_flashImage.color = m_flashImage.color.SetAlpha(1);

        m_punchSequence = DOTween.Sequence();

        // All four tweens are inserted at time 0, so they run together for k_scaleTime; SetUpdate
        // with true makes them ignore Time.timeScale.
        m_punchSequence.Insert(0, m_objNumbers.rectTransform.DOPunchScale(2.0f * Vector3.one,
            k_scaleTime, 6, 0.0f).SetUpdate(UpdateType.Normal, true));
        m_punchSequence.Insert(0, m_objImage.transform.DOPunchScale(2.0f * Vector3.one, k_scaleTime, 6, 0.0f)
            .SetUpdate(UpdateType.Normal, true));
        m_punchSequence.Insert(0, m_flashImage.rectTransform.DOScale(1.0f,
            k_scaleTime).SetUpdate(UpdateType.Normal, true));
        m_punchSequence.Insert(0, m_flashImage.DOFade(0.0f,
            k_scaleTime).SetEase(Ease.InExpo).SetUpdate(UpdateType.Normal, true));

        // OnComplete clears the reference before OnKill runs, so OnKill's null check skips a
        // second decrement; only a sequence killed mid-play decrements there.
        m_punchSequence.OnComplete(() => {
            --m_collectionCeremoniesActive;
            m_punchSequence = null;
        });

        m_punchSequence.OnKill(() => {
            if (m_punchSequence != null)
            {
                --m_collectionCeremoniesActive;
            }
            m_punchSequence = null;
        });

        m_punchSequence.Play();

        // The gleam runs for 2 seconds, well past the 0.2 second punch.
        m_gleamAnimator.PlayWithDuration(2.0f);
    }

    public bool AreAllCollectionCeremoniesComplete()
    {
        return m_collectionCeremoniesActive <= 0;
    }

    public override void OnRelease()
    {
        // Each source is checked for null before unsubscribing, so release still works when there
        // is no instance.
        var objSystem = AppSingleton<ObjectiveSystem>.GetInstance();
        if (objSystem != null)
        {
            objSystem.OnObjectiveInitialised -= this.InitObjHUD;
        }

        if (SceneSingleton<RoomStreamingSystem>.GetInstance() != null)
        {
            SceneSingleton<RoomStreamingSystem>.GetInstance().OnCurrentSegmentChange -= this.OnActiveRoomChanged;
        }
    }
}
