/*
 * Drives the objective counter in the HUD. When the objective system reports an objective, it sets
 * the icon, resets the text to 0 of the target and fetches the icon pool. That fetch must happen
 * before any activation. Each ObjectiveActivated call flies a pooled icon from the objective's
 * screen spot onto the objective image. When the icon lands, the count and text update and a
 * punch, flash and gleam play. m_collectionCeremoniesActive counts flights and the running punch,
 * so AreAllCollectionCeremoniesComplete reports when all of these have finished.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ObjectiveHUDController : MonoBehaviour {

    const string k_hudParentName = "ObjHUDRoot";
    const string k_objectiveImage = "ObjImage";
    const string k_flashImage = "Flash";
    const string k_pooledObjectiveName = "Objective";
    const string k_objectivePoolName = "ObjectiveHUDIcons";

    const float k_iconTweenTime = 0.5f;
    const float k_scaleTime = 0.2f;
    const float k_initialScaleRatio = 0.5f;

    /// <summary>
    /// Counts icons that have landed, not ObjectiveActivated calls, so it lags them by the flight
    /// time.
    /// </summary>
    int m_activatedObjectives = 0;

    int m_totalObjectives = 0;

    TMPro.TMP_Text m_objNumbers = null;

    UISpriteSetter m_objImage = null;
    GleamAnimator m_gleamAnimator = null;
    Image m_flashImage = null;
    Sequence m_punchSequence = null;
    /// <summary>
    /// This holds one count per icon in flight, plus one while the punch sequence runs. Each count
    /// is released from an OnKill callback.
    /// </summary>
    int m_collectionCeremoniesActive = 0;

    // Pools
    PoolsManagerPool m_objectiveHUDPool;

    /// <summary>
    /// Looks up the parts by child name. ObjImage holds the sprite setter and the gleam, and Flash
    /// holds the flash image.
    /// </summary>
    void Awake() {

        m_objImage = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_objectiveImage).GetValueOrDefault(null);
        m_gleamAnimator = m_objImage.gameObject.GetComponent<GleamAnimator>();
        m_flashImage = GameObjectUtils.FindComponentFromChildObject<Image>(gameObject, k_flashImage).GetValueOrDefault(null);
        m_objNumbers = gameObject.GetComponentInChildren<TMPro.TMP_Text>();
    }

    void Start() {

        AppSingleton<ObjectiveSystem>.GetInstance().OnObjectiveInitialised += new ObjectiveSystem.ObjectiveDataRefreshDelegate(InitObjHUD);
    }

    /// <summary>
    /// Resetting to zero here makes a re-initialised objective restart its text, so a target of 5
    /// shows 0/5.
    /// </summary>
    void InitObjHUD(string in_description, ObjectiveUtils.ObjectiveTypes in_type, string in_objectiveName, int in_target) {

        m_objImage.SetSprite(ObjectiveUtils.GetObjectiveUISprite(in_type, in_objectiveName));

        m_flashImage.rectTransform.localScale = Vector3.zero;

        m_activatedObjectives = 0;
        m_totalObjectives = in_target;

        UpdateHUD();
        FindObjectivePool();
    }

    public void ObjectiveActivated(Vector3 in_position) {
        ShowCollectedObjUI(in_position);
    }

    void UpdateHUD() {
        SetObjectiveText();
    }

    void SetObjectiveText() {

        m_objNumbers.text = m_activatedObjectives + "/" + m_totalObjectives;
    }

    public void HideHUD() {
        m_flashImage.rectTransform.localScale = Vector3.zero;
        m_gleamAnimator.Stop();
    }

    void FindObjectivePool() {

        Maybe<RoomPoolsManager> roomPoolsManager = SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<RoomPoolsManager>();
        Maybe<PoolsManagerPool> objectivePool = roomPoolsManager.GetValue().TryGetPool(k_objectivePoolName);

        m_objectiveHUDPool = objectivePool.GetValue();
    }

    public void ShowCollectedObjUI(Vector3 in_position) {

        Vector3 screenPos = in_position;
        Vector3 convertedScreenSpacePos = Camera.main.WorldToScreenPoint(screenPos);
        convertedScreenSpacePos.z = -Camera.main.depth; //Makes sure the translate is correct, because it changes its z coordinate on the last line

        screenPos = Camera.main.ScreenToWorldPoint(convertedScreenSpacePos);

        Maybe<PooledGameObject> pooledObj = m_objectiveHUDPool.GetPooledObject(k_pooledObjectiveName, screenPos, Vector3.zero, Vector3.one);

        GameObject hudIcon = pooledObj.GetValue().gameObject;

        hudIcon.GetComponent<Image>().sprite = m_objImage.GetComponent<Image>().sprite;
        RectTransform rectTrans = hudIcon.GetComponent<RectTransform>();
        // SetParent keeps the world position, so the icon's local position becomes its offset from
        // the objective image. Tweening that offset to zero flies the icon onto the image.
        rectTrans.SetParent(m_objImage.transform);
        rectTrans.localScale = Vector3.one * 0.5f;
        rectTrans.localRotation = Quaternion.identity;
        // The count is taken before the tweens start. The move tween's OnKill releases it, and
        // under DOTween's default auto-kill that also fires after OnComplete.
        m_collectionCeremoniesActive++;
        rectTrans.DOScale(Vector3.one, k_scaleTime);
        rectTrans.DOLocalMove(Vector3.zero, k_iconTweenTime).SetEase(Ease.InCubic).OnComplete(() => {

            GameObjectUtils.ReleasePooledObjectOrDestory(hudIcon, 0f);
            PunchObjectiveBar();
            // The count rises only on landing. With a target of 5, the text goes from 2/5 to 3/5
            // about 0.5 s after activation.
            m_activatedObjectives++;
            UpdateHUD();
        }).OnKill(() => {
            m_collectionCeremoniesActive--;
        });
    }

    /// <summary>
    /// This is the flight time only. The punch that starts on landing runs for a further
    /// k_scaleTime.
    /// </summary>
    public float GetIconFlyTime() {
        return k_iconTweenTime;
    }

    void PunchObjectiveBar() {

        // A punch is already playing, so this landing starts no sequence of its own; the flight's
        // OnKill releases the count it added.
        if (m_punchSequence != null) {
            // Overlapping landings never stack punches.
        }
        else {
            // The punch sequence counts as a ceremony until it is killed.
            m_collectionCeremoniesActive++;
            // Resets to rest scale so that each punch oscillates around one and returns to it.
            m_objNumbers.transform.localScale = Vector3.one;
            m_objImage.transform.localScale = Vector3.one;

            m_flashImage.rectTransform.localScale = Vector3.zero;
            UIUtils.SetAlpha(m_flashImage, 1);

            m_punchSequence = DOTween.Sequence();
            // The second SetUpdate argument makes these tweens ignore Time.timeScale.
            m_punchSequence.Insert(0.0f, m_objNumbers.rectTransform.DOPunchScale(2f * Vector3.one, k_scaleTime, 6, 0).SetUpdate(UpdateType.Normal, true));
            m_punchSequence.Insert(0.0f, ((RectTransform)m_objImage.transform).DOPunchScale(2f * Vector3.one, k_scaleTime, 6, 0).SetUpdate(UpdateType.Normal, true));
            m_punchSequence.Insert(0.0f, m_flashImage.rectTransform.DOScale(1f, k_scaleTime).SetUpdate(UpdateType.Normal, true));
            // The flash grows to full size while fading out from opaque. InExpo keeps it visible
            // until late in the 0.2 s.
            m_punchSequence.Insert(0.0f, m_flashImage.DOFade(0f, k_scaleTime).SetEase(Ease.InExpo).SetUpdate(UpdateType.Normal, true));

            // Both callbacks null the sequence; OnComplete then OnKill can both fire for one
            // sequence, so only OnKill decrements.
            m_punchSequence.OnComplete(() => {
                m_punchSequence = null;
            }).OnKill(() => {
                m_collectionCeremoniesActive--;
                m_punchSequence = null;
            });

            m_punchSequence.Play();

            m_gleamAnimator.PlayWithDuration(2f);
        }
    }

    /// <summary>
    /// Uses &lt;= 0 instead of == 0 so a counter below zero still reads as complete.
    /// </summary>
    public bool AreAllCollectionCeremoniesComplete() {
        return m_collectionCeremoniesActive <= 0;
    }

    void OnDestroy() {
        ObjectiveSystem os = AppSingleton<ObjectiveSystem>.GetInstance();
        if (os != null) {
            // A new delegate for the same method compares equal, so this removes the subscription
            // made in Start.
            os.OnObjectiveInitialised -= new ObjectiveSystem.ObjectiveDataRefreshDelegate(InitObjHUD);
        }
    }
}
