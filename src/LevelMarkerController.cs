/*
 * Drives the visuals of one level marker on a map: Init finds named child nodes, caches per-star
 * animators, billboard, shine and particle nodes, then applies the level number, rank and lock
 * state. Init has to run first, because the cached nodes used by the other methods are filled
 * there. Update tilts each star billboard toward the main camera every frame, while a
 * self-rescheduling coroutine shakes unearned stars every three to four seconds. The lock state
 * lives on the sibling LevelMarkerData component: SetState writes it and RepositionAvatarNode
 * reads it. An avatar attached through AttachToAvatarNode is returned to its pool by CleanUp.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.Assertions;

[RequireComponent(typeof(LevelMarkerData))]
public class LevelMarkerController : MonoBehaviour
{
    /// <summary>
    /// Child-node name patterns used in Init; the {0} slot takes the star number starting at 1, so
    /// star index 0 with k_starNodeFormat gives "Star01".
    /// </summary>
    const string k_starNodeFormat = "Star0{0}";
    const string k_starGreyNodeFormat = "StarGrey0{0}";
    const string k_starBillboardNodeFormat = "Star00{0}Billboard";
    const string k_starShineNodeFormat = "StarShine0{0}";
    const string k_starParticleSystem = "StarsParticleSystem";
    const string k_starAwardedParticleSystemName = "StarsAwardParticles";
    const string k_avatarNode = "FBBillboard";
    const string k_mapPieceNode = "Icon02Position";
    const string k_birdNode = "BirdPosition";
    const string k_levelMarker = "LevelMarker";
    const string k_meshNodeTop = "LevelButtonTop";
    const string k_meshNodeBase = "LevelButtonBase";
    const string k_bouncyArrowName = "BouncyArrow";
    const string k_bossMarkerPrefix = "Boss";
    
    /// <summary>
    /// Animator state names: the first three are played on the gold and grey star animators, the
    /// last two on the marker animator.
    /// </summary>
    const string k_starOnState = "IdleOn";
    const string k_starOffState = "IdleOff";
    const string k_starScaleState = "ScaleUp";
    const string k_markerOnState = "SwitchOn";
    const string k_markerOffState = "SwitchOff";
    
    [Tooltip("Meshes used when locked")]
    public Mesh	m_lockedMeshTop;
    public Mesh m_lockedMeshBase;

    [Tooltip("Meshes used when unlocked")]
    public Mesh m_unlockedMeshTop;
    public Mesh m_unlockedMeshBase;
    
    /// <summary>
    /// Range in seconds for Random.Range, drawn afresh before each emphasis shake.
    /// </summary>
    const float k_incompleteLevelEmphasisMinDelay = 3f;
    const float k_incompleteLevelEmphasisMaxDelay = 4f;
    const float k_starShakeStrength = 0.2f;
    const int k_starShakeVibrato = 10;
    const float k_starShakeDuration = 1f;

    const float k_defaultAvatarYPosition = 0f;
    const float k_offsetAvatarYPosition = 3.2f; // To be calculated empirically.
    const float k_offsetAvatarYPositionNoStars = 0f; // To be calculated empirically.

    /// <summary>
    /// ShowRankIncrease starts star i at i times this delay and adds this duration per star to work
    /// out when its callback fires.
    /// </summary>
    public const float k_delayBetweenStarsAward = 0.2f;
    public const float k_starAwardDuration = 1f;

    /// <summary>
    /// Per-star caches indexed from 0, filled in Init by the loop over LevelResultsData.MAX_RANK.
    /// </summary>
    Animator[] m_starAnimators = new Animator[3];
    Animator[] m_starGreyAnimators = new Animator[3];
    GameObject[] m_starBillboardNodes = new GameObject[3];
    GameObject[] m_starShineNodes = new GameObject[3];
    GameObject[] m_particleSystemNodes = new GameObject[3];
    GameObject[] m_awardedParticleSystemNodes = new GameObject[3];

    /// <summary>
    /// Each billboard's forward direction, captured in Init before BillboardStars starts rotating
    /// it; it is the fixed reference for the tilt maths.
    /// </summary>
    Vector3 [] m_starBillboardForwards = new Vector3[3];
    ScrollUVs[] m_starShineUVControllers = new ScrollUVs[3];
    /// <summary>
    /// Number of stars earned; stars with an index below it count as lit.
    /// </summary>
    int m_rank;
    /// <summary>
    /// Zero-based: level number minus one.
    /// </summary>
    int m_levelIndex;
    Animator m_markerAnimator;
    /// <summary>
    /// Holds only the most recently built emphasis sequence, so that OnDestroy can kill it.
    /// </summary>
    Sequence m_greyStarEmphasizeShakeSequence = null;

    GameObject m_avatarNode; // Where the avatar (Facebook pic) is to be placed in the scene.
    GameObject m_mapPieceNode; // Where the map piece is expected to be placed.
    GameObject m_birdNode; // The node in the 3D scene that will be parent to the bird (between levels).
    GameObject m_bouncyArrow;
    MeshFilter m_meshTop;
    MeshFilter m_meshBase;
    UILevelMarkerAvatar m_avatar; // This avatar object should be instantiated from the pool.
    LevelMarkerData m_levelMarkerData;

    public void Init(int in_initialRank, int in_levelNum)
    {
        // Get reference to objects.
        m_levelMarkerData = GetComponent<LevelMarkerData>();
        // DetachChildren unparents whatever the prefab left under the avatar and map-piece
        // anchors, so only objects attached later sit beneath them.
        m_avatarNode = GameObjectUtils.FindChildByName(this.gameObject, k_avatarNode).GetValueOrDefault();
        m_avatarNode.transform.DetachChildren();
        m_mapPieceNode = GameObjectUtils.FindChildByName(this.gameObject, k_mapPieceNode).GetValueOrDefault();
        m_mapPieceNode.transform.DetachChildren();

        m_birdNode = GameObjectUtils.FindChildByName(this.gameObject, k_birdNode).GetValueOrDefault();
        m_bouncyArrow = GameObjectUtils.FindChildByName(this.gameObject, k_bouncyArrowName).GetValueOrDefault();
        ShowBouncyArrow(false);
        string markerNodeName = string.Empty;
        // Boss levels use the same node names with the "Boss" prefix, e.g. "BossLevelMarker" and
        // "BossLevelButtonTop".
        bool isBossLevel = BossLevelsMetadata.IsBossLevel(AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland(), in_levelNum);
        markerNodeName = isBossLevel ? string.Format("{0}{1}", k_bossMarkerPrefix, k_levelMarker) : k_levelMarker;
        m_markerAnimator = GameObjectUtils.FindChildByName(this.gameObject, markerNodeName).Then(x => x.GetComponent<Animator>()).GetValueOrDefault();
        markerNodeName = isBossLevel ? string.Format("{0}{1}", k_bossMarkerPrefix, k_meshNodeTop) : k_meshNodeTop;
        m_meshTop = GameObjectUtils.FindChildByName(this.gameObject, markerNodeName).Then(x => x.GetComponent<MeshFilter>()).GetValueOrDefault();
        markerNodeName = isBossLevel ? string.Format("{0}{1}", k_bossMarkerPrefix, k_meshNodeBase) : k_meshNodeBase;
        m_meshBase = GameObjectUtils.FindChildByName(this.gameObject, markerNodeName).Then(x => x.GetComponent<MeshFilter>()).GetValueOrDefault();

        for (int i = 0; i < LevelResultsData.MAX_RANK; i++)
        {   // First populate the animators and the material scrollers.
            var starNode = GameObjectUtils.FindChildByName(this.gameObject, string.Format(k_starNodeFormat, (i + 1))).GetValueOrDefault();
            m_starAnimators[i] = starNode.GetComponent<Animator>();

            var starGreyNode = GameObjectUtils.FindChildByName(this.gameObject, string.Format(k_starGreyNodeFormat, (i + 1))).GetValueOrDefault();
            m_starGreyAnimators[i] = starGreyNode.GetComponent<Animator>();

            // The billboard node is also the search root for the two particle nodes below, so
            // those are found inside it rather than anywhere under the marker.
            var starBillboardNode = GameObjectUtils.FindChildByName(this.gameObject, string.Format(k_starBillboardNodeFormat, (i + 1))).GetValue();
            m_starBillboardNodes[i] = starBillboardNode;
            m_starBillboardForwards[i] = starBillboardNode.transform.forward;

            m_starShineNodes[i] = GameObjectUtils.FindChildByName(this.gameObject, string.Format(k_starShineNodeFormat, (i + 1))).GetValueOrDefault();
            // Shine and particle nodes start hidden; SetStarSheen turns them on only while a
            // star's emphasis step runs.
            m_starShineNodes[i].SetActive(false);

            m_particleSystemNodes[i] = GameObjectUtils.FindChildByName(starBillboardNode, k_starParticleSystem).GetValueOrDefault();
            m_particleSystemNodes[i].SetActive(false);
            m_awardedParticleSystemNodes[i] = GameObjectUtils.FindChildByName(starBillboardNode, k_starAwardedParticleSystemName).GetValueOrDefault();
            m_awardedParticleSystemNodes[i].SetActive(false);

            m_starShineUVControllers[i] = m_starShineNodes[i].GetComponent<ScrollUVs>();
        }

		// SetState calls SetRank(m_rank), so the rank must be stored before it; the state comes
		// from LevelMarkerData, so whatever was set there before Init is what gets applied.
		SetLevelNum(in_levelNum);
        SetRank(in_initialRank);
        SetState(m_levelMarkerData.CurrentState);

        // The first emphasis runs after 3–4 seconds; EmphasizeRandomIncompleteLevel schedules
        // itself again, so the cycle repeats until the coroutine is stopped.
        float delayInSeconds = Random.Range(k_incompleteLevelEmphasisMinDelay, k_incompleteLevelEmphasisMaxDelay);
        StartCoroutine(CoroutineUtils.Schedule(delayInSeconds, EmphasizeRandomIncompleteLevel));
    }

    public void ShowBouncyArrow(bool in_show)
    {
        // The tween starts only on a hidden-to-shown change, so calling ShowBouncyArrow(true)
        // twice does not stack a second looping tween.
        bool wasShowing = m_bouncyArrow.activeSelf;
        m_bouncyArrow.SetActive(in_show);
        if (!wasShowing && in_show)
        {
            // Moves to local y = 1 over 0.15 s and yoyos back forever (-1 loops).
            m_bouncyArrow.transform.DOLocalMoveY(1f, 0.15f, false).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.OutCubic);
            // Hide avatar behind arrow.
            if (m_avatar != null)
            {
                m_avatar.gameObject.SetActive(false);
            }
        }
        else if (!in_show)
        {
            // Stops the bounce; the avatar hidden above is not re-shown here, only in CleanUp.
            m_bouncyArrow.transform.DOKill(true);
        }
    }

    bool IsBouncyArrowShowing()
    {
        return m_bouncyArrow.activeSelf;
    }

    void EmphasizeRandomIncompleteLevel()
    {
        // A new sequence replaces the field each cycle.
        m_greyStarEmphasizeShakeSequence = DOTween.Sequence();
        // The independent-update flag lets the shake ignore Time.timeScale, so it still plays when
        // time is scaled to zero.
        m_greyStarEmphasizeShakeSequence.SetUpdate(UpdateType.Normal, true);
        
        for (var i = 0; i < LevelResultsData.MAX_RANK; i++)
        {
            // Copy of the loop variable so each callback sees its own star index.
            int indexCapture = i;


            // Stars play one after another for one second each. Earned stars (index below m_rank)
            // get strength 0 and do not move, but they still take their slot and show sheen with
            // particles; unearned stars shake at 0.2 and show sheen without particles. With m_rank
            // 1, star 0 glows with particles, then stars 1 onward shake in turn.
            m_greyStarEmphasizeShakeSequence.Append(
                                m_starBillboardNodes[i].transform.
                        DOShakeScale(k_starShakeDuration, i >= m_rank ? k_starShakeStrength : 0f, k_starShakeVibrato).SetUpdate(UpdateType.Normal, true).OnStart(() => { SetStarSheen(indexCapture, true, indexCapture < m_rank); }).
                            OnComplete(() => { SetStarSheen(indexCapture, false); }));
        }

        float delayInSeconds = Random.Range(k_incompleteLevelEmphasisMinDelay, k_incompleteLevelEmphasisMaxDelay);
        StartCoroutine(CoroutineUtils.Schedule(delayInSeconds, EmphasizeRandomIncompleteLevel));
    }

    void SetStarSheen(int in_starIndex, bool in_active, bool in_showParticles = false)
    {
        m_starShineNodes[in_starIndex].SetActive(in_active);
        if (in_active)
        {
            m_starShineUVControllers[in_starIndex].Play();
        }

        // Particles appear only when the sheen is on and they were requested; turning the sheen
        // off always hides them.
        m_particleSystemNodes[in_starIndex].SetActive(in_active && in_showParticles);
    }
    
    void SetLevelNum(int in_levelNum)
    {
        TMPro.TMP_Text levelNum = GameObjectUtils.FindComponentFromChildObject<TMPro.TMP_Text>(this.gameObject, "LevelNumber").GetValue();
        levelNum.text = in_levelNum.ToString();
        // Level 5 gives index 4.
        m_levelIndex = in_levelNum - 1;
    }

    public void SetRank(int in_rank)
    {
        m_rank = in_rank;
        for (int i = 0; i < LevelResultsData.MAX_RANK; i++)
        {
            // Each star has a gold and a grey animator in opposite states: with rank 2, stars 0
            // and 1 play IdleOn on gold and IdleOff on grey, and star 2 the reverse.
            m_starAnimators[i].Play(in_rank > i ? k_starOnState : k_starOffState);
            m_starGreyAnimators[i].Play(in_rank > i ? k_starOffState : k_starOnState);
        }
    }

    // Called to setup the level marker in the right state.
    public void SetState(LevelMarkerData.State in_state)
    {
       // Keep the billboard hidden when locked.
       for (int i = 0; i < LevelResultsData.MAX_RANK; i++)
       {
            // Billboards show only when UNLOCKED; LOCKED and MISSING hide them.
            m_starBillboardNodes[i].SetActive(in_state == LevelMarkerData.State.UNLOCKED);
       }
       
       // MISSING matches no case, so the meshes stay as they were.
       switch(in_state)
        {
            case LevelMarkerData.State.LOCKED:
                {
                    m_meshTop.mesh = m_lockedMeshTop;
                    m_meshBase.mesh = m_lockedMeshBase;
                    break;
                }
            
            case LevelMarkerData.State.UNLOCKED:
                {
                    m_meshTop.mesh = m_unlockedMeshTop;
                    m_meshBase.mesh = m_unlockedMeshBase;
                    break;
                }
        }
        
        SetRank(m_rank); // refresh stars

        // Written last so that RepositionAvatarNode, called later, reads the new state.
        m_levelMarkerData.CurrentState = in_state;
    }

    void Update()
    {
        BillboardStars();
    }
    
    void BillboardStars()
    {
        for (int i = 0; i < LevelResultsData.MAX_RANK; i++)
        {
            // Star shaped quadrilaterals should always face the camera
            Vector3 starRotationDirection = m_starBillboardForwards[i];

            // Works in the horizontal plane: directions and positions are flattened to y = 0.
            starRotationDirection.y = 0;

            Vector3 starPosition = m_starBillboardNodes[i].transform.position;
            starPosition.y = 0.0f;
            Vector3 cameraPosition = Camera.main.transform.position;
            cameraPosition.y = 0.0f;

            float opposite = (cameraPosition - starPosition).magnitude;
            // Grows as the billboard's original facing turns away from -Z: a dot product of 1
            // gives tan(0) = 0, so the hypotenuse becomes just the horizontal distance.
            float adjacent = Mathf.Tan(1 - Vector3.Dot(starRotationDirection, -Vector3.forward));
            float distanceToCamera = opposite * adjacent;

            float hypotenuse = Mathf.Sqrt(distanceToCamera * distanceToCamera + opposite * opposite);

            float starHeight = Camera.main.transform.position.y - m_starBillboardNodes[i].transform.position.y;
            // Elevation angle from the star up to the camera; with the camera 10 units higher and
            // a hypotenuse of 10 it is 45°, so the star is set to -45° about its local X axis.
            float starAngle = Mathf.Atan(starHeight / hypotenuse);

            // Replaces the whole local rotation each frame; the shake tweens touch only scale.
            m_starBillboardNodes[i].transform.localRotation = Quaternion.AngleAxis(
                    Mathf.Rad2Deg * -starAngle,
                    Vector3.right);
        }
    }

    public void SetMarkerAsOccupied(GameObject in_indicator)
    {
        // Keep the avatar in the scene and set the marker to occupied.
        in_indicator.transform.position = m_birdNode.transform.position;
        in_indicator.transform.rotation = m_birdNode.transform.rotation;
        m_markerAnimator.Play(k_markerOnState);

        // Lifts the avatar anchor above the occupied marker.
        RepositionAvatarNode(true);
    }

    public void SetMarkerAsNotCurrent()
    {
        m_markerAnimator.Play(k_markerOffState); 

        RepositionAvatarNode(false);
    }

    public void AttachToCurrentLevelIndicatorNode(GameObject in_indicator)
    {
        // Parent first, then zero the local pose, so the object sits exactly on the anchor.
        in_indicator.transform.SetParent(m_birdNode.transform);
        in_indicator.transform.localRotation = Quaternion.identity;
        in_indicator.transform.localPosition = Vector3.zero;
    }

    public void AttachToAvatarNode(UILevelMarkerAvatar in_avatar)
    {
        // Kept so that ShowBouncyArrow can hide it and CleanUp can return it.
        m_avatar = in_avatar;
        in_avatar.transform.SetParent(m_avatarNode.transform);
        in_avatar.transform.localRotation = Quaternion.identity;
        in_avatar.transform.localPosition = Vector3.zero;

        // Same hiding rule as ShowBouncyArrow, which covers an arrow that appears after the
        // avatar.
        if (IsBouncyArrowShowing())
        {
            m_avatar.gameObject.SetActive(false);
        }
    }

    public void AttachToMapPieceNode(GameObject in_piece)
    {
        in_piece.transform.SetParent(m_mapPieceNode.transform);
        in_piece.transform.localRotation = Quaternion.identity;
        in_piece.transform.localPosition = Vector3.zero;
    }
    
    private void RepositionAvatarNode(bool in_on)
    {
        if (in_on)
        {
            Vector3 localPosition = m_avatarNode.transform.localPosition;

            // Only UNLOCKED markers raise the avatar, by 3.2 local units; in other states it stays
            // at 0.
            localPosition.y = (m_levelMarkerData.CurrentState == LevelMarkerData.State.UNLOCKED ? k_offsetAvatarYPosition : k_defaultAvatarYPosition);
            m_avatarNode.transform.localPosition = localPosition;
        }
        else
        {
            Vector3 localPosition = m_avatarNode.transform.localPosition;

            // Off resets to 0, which matches the default height.
            localPosition.y = 0.0f;
            m_avatarNode.transform.localPosition = localPosition;
        }
    }
    
    public void ShowRankIncrease(int in_newRank, System.Action in_onComplete = null)
    {
        float wildcardTimer = 0f;
        // Animates only the newly earned stars, from m_rank up to in_newRank - 1, and leaves
        // m_rank itself unchanged.
        for (int i = m_rank; i < in_newRank; ++i)
        {
            int index = i;
            string starAudioName = string.Format("StarBling{0}", i + 1);
            // The delay uses the absolute star index: going from rank 1 to 3, star 1 fires at 0.2
            // s and star 2 at 0.4 s.
            StartCoroutine(CoroutineUtils.Schedule(i * k_delayBetweenStarsAward, () =>
                {
                    AppSingleton<AudioSystem>.GetInstance().Play(starAudioName);
                    m_starAnimators[index].Play(k_starScaleState);
                    m_starGreyAnimators[index].Play(k_starOffState);
                    m_awardedParticleSystemNodes[index].SetActive(true);
                      
                }));
            // Sums delay plus duration per star: for that example (0.2 + 1) + (0.4 + 1) = 2.6 s
            // before the callback.
            wildcardTimer += (i * k_delayBetweenStarsAward + k_starAwardDuration);
        }
        
        if (in_onComplete != null)
        {
            StartCoroutine(CoroutineUtils.Schedule(wildcardTimer, in_onComplete));
        }
    }
    
    public int GetLevelIndex()
    {
        return m_levelIndex;
    }

    public void OnPoolRelease()
    {
        CleanUp();
    }

    public void CleanUp()
    {
        // Re-enables the avatar, which may have been hidden by the arrow, before returning it to
        // its pool; clearing m_avatar makes a second call do nothing.
        if (m_avatar != null)
        {
            m_avatar.gameObject.SetActive(true);
            
            PooledGameObject pooledObj = m_avatar.GetComponent<PooledGameObject>();
            if (pooledObj != null)
            {
                pooledObj.ReturnToPool();
            }

            m_avatar = null;
        }
    }

    void OnDestroy()
    {
        // Only the latest sequence is referenced, so this kills just that one.
        if (m_greyStarEmphasizeShakeSequence != null)
        {
            m_greyStarEmphasizeShakeSequence.Kill();
        }
    }

} // End of Class
