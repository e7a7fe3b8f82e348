/*
 * Shows a room progress card: one UIRoomCardCircle for each remaining room laid out in a row, an
 * avatar that jumps between them, and the current objective text. InitLevelLoaded builds the row.
 * ObjectiveSystem events update the text and, for each completed room, prepare paused tick,
 * explosion and avatar tweens. These tweens play only when ShowIntroRoomCard or
 * ShowTransitionRoomCard runs the assembly sequence. The card stays up until selecting input or,
 * for the intro, a timer hides it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

[RequireComponent(typeof (RectTransform))]
public class UIRoomCard : SceneSingleton<UIRoomCard>
{
	private const string k_decriptionObject = "Objective/Description";
	private const string k_avatarObject = "BirdAvatar";
	private const string k_roomIconContainer = "RoomIconContainer";
    private const string k_fontInlineCurrencyAsset = "UIAtlases/ObjectiveUI/ObjectiveUI";

	private const float k_avatarStartBounceDuration = 0.1f;
    private const float k_avatarJumpDuration = 0.3f;
    private const float k_avatarLandBounceDuration = 0.35f;

	private const float k_showDuration = 4f;

	private const float k_yOffsetFrac = -0.25f;

    [Tooltip("Individual Room icon prefab")]
    public GameObject m_roomIconPrefab;

	private UIRoomCardCircle[] m_roomCardElements;
	
	private TMP_Text m_descriptionText;
	private RectTransform m_avatarTransform;

	private int m_startRoomNumber = 1;
    /// <summary>
    /// Horizontal distance between room icons; Start replaces this default with twice the icon
    /// prefab's width.
    /// </summary>
    private float m_roomElementGap = 80;

	private TransitionPanel m_transitionPanel;

    private System.Action m_onInputPressed = () => { };
	private IEnumerator m_introCoroutine;

    //Animation
    private Sequence m_assembleSequence;
	private Sequence m_avatarSequence;
    private Sequence m_tickSequence;
    private Sequence m_explosionSequence;

	public override void OnAwake()
	{
		m_descriptionText = transform.FindChild(k_decriptionObject).GetComponent<TMP_Text>();
		m_avatarTransform = transform.FindChild(k_avatarObject).GetComponent<RectTransform>();
		m_transitionPanel = gameObject.GetComponentInParent<TransitionPanel>();
		m_transitionPanel.OnHidden += OnHidden;
	}

	void Start()
	{
        // Doubling the prefab width leaves one icon width of space between icons. InitLevelLoaded
        // uses this value, so if it runs before Start the default of 80 is used.
        m_roomElementGap = m_roomIconPrefab.GetComponent<RectTransform>().sizeDelta.x;
        m_roomElementGap += m_roomElementGap;
        
		ObjectiveSystem.GetInstance().OnRoomComplete += OnRoomComplete;
		ObjectiveSystem.GetInstance().OnObjectiveInitialised += SetObjectiveDescription;
		ObjectiveSystem.GetInstance().OnObjectiveRefreshed += SetObjectiveDescription;
        Maybe<TMP_SpriteAsset> spriteAsset = TaggedResourceLoadSystem.GetInstance().LoadUnmanagedResource<TMP_SpriteAsset>(k_fontInlineCurrencyAsset, ".asset");

        if (spriteAsset.HasValue())
        {
            InlineGraphicManager iconManager = m_descriptionText.GetComponent<InlineGraphicManager>();
            iconManager.enabled = false;
            iconManager.spriteAsset = spriteAsset.GetValue();
            iconManager.enabled = true;
        }

        ResetCeremony();
    }

    private void ResetCeremony()
    {
        m_descriptionText.transform.parent.localScale = Vector3.zero;
    }

    void SetAvatarPosition(Vector3 in_newPosition)
    {
        m_avatarTransform.anchoredPosition = in_newPosition;
    }

    /// <summary>
    /// Builds a paused three-part jump. First comes a 45-unit hop in place for 0.1s, then the
    /// 150-unit jump to the target from 0.1s to 0.4s, whose completion runs in_onAvatarPlaced, then
    /// a 40-unit landing bounce from 0.4s. Any previous avatar sequence is killed first, so only
    /// the latest one is kept for the next ceremony.
    /// </summary>
    void CreateAvatarTween(Vector3 in_position, System.Action in_onAvatarPlaced)
    {
        Sequence avatarSequence = DOTween.Sequence();

        avatarSequence.Insert(0.0f, m_avatarTransform.DOJumpAnchorPos(m_avatarTransform.anchoredPosition, 45.0f, 1, k_avatarStartBounceDuration).SetEase(Ease.InCubic));
        avatarSequence.Insert(k_avatarStartBounceDuration, m_avatarTransform.DOJumpAnchorPos(in_position, 150.0f, 1, k_avatarJumpDuration)
		                      	.OnComplete(() => in_onAvatarPlaced()));
        avatarSequence.Insert(0.4f, m_avatarTransform.DOJumpAnchorPos(in_position, 40.0f, 1, k_avatarLandBounceDuration).SetEase(Ease.OutBack));

		if (m_avatarSequence != null)
			m_avatarSequence.Kill();
        m_avatarSequence = avatarSequence;
        m_avatarSequence.Pause();
    }

	/// <summary>
	/// Tick and explosion tweens come from the circle and stay paused until BuildAssemblySequence
	/// nests them. Each new tween kills and replaces the previous one.
	/// </summary>
	void CreateTickTween(int in_index)
    {
        if(m_tickSequence != null)
            m_tickSequence.Kill();

        m_tickSequence = m_roomCardElements[in_index].CreateTickTween();
        m_tickSequence.Pause();
    }

    void CreateExplosionTween(int in_index)
    {
        if(m_explosionSequence != null)
            m_explosionSequence.Kill();

        m_explosionSequence = m_roomCardElements[in_index].CreateExplosionTween();
        m_explosionSequence.Pause();
    }
	/// <summary>
	/// Builds one circle for each room from in_startRoomNumber onward. Example: 5 rooms starting at
	/// room 3 gives 3 circles; with a gap of 80, firstElementPos = (80*3 - 40) / -2 = -100, so the
	/// icons sit at x = -100, -20 and 60. At least one room must remain, because the first and last
	/// circles are accessed afterwards.
	/// </summary>
	public void InitLevelLoaded(int in_numberRooms, int in_startRoomNumber = 1)
	{
		m_startRoomNumber = in_startRoomNumber;
		in_numberRooms -= (m_startRoomNumber - 1);

		m_roomCardElements = new UIRoomCardCircle[in_numberRooms];
		
        float firstElementPos = (m_roomElementGap * in_numberRooms - m_roomElementGap / 2.0f) / -2.0f;

		Transform parentTransform = transform.FindChild(k_roomIconContainer);
		for(int i = 0; i < in_numberRooms; i++)
        {
            GameObject instance = GameObject.Instantiate(m_roomIconPrefab);
            instance.transform.SetParent(parentTransform);
            instance.transform.localScale = Vector3.one;

            UIRoomCardCircle roomIcon = instance.GetComponent<UIRoomCardCircle>();

			roomIcon.Init(firstElementPos + (i * m_roomElementGap));
			m_roomCardElements[i] = roomIcon;
		}

		// The first circle shows as active and the avatar starts on it; the last circle shows no
		// bridge.
		m_roomCardElements[0].ShowAsFirstRoom();
		m_roomCardElements[m_roomCardElements.Length - 1].SetIsLastRoom(true); 

		SetAvatarPosition(m_roomCardElements[0].GetAvatarPosition());
	}

	public void SetObjectiveDescription(string in_description, ObjectiveUtils.ObjectiveTypes in_type, string in_objectiveName, int in_target)
	{
		// Produces the description, then a TextMeshPro inline sprite tag for the objective type
		// and name, then the target count.
		m_descriptionText.text = string.Format("{0} <sprite={1}> {2}", in_description, ObjectiveUtils.GetObjectiveUISprite(in_type, in_objectiveName), in_target.ToString());
	}

	public void OnRoomComplete(int in_roomNumber)
	{
		// Converts an absolute room number to a circle index: room 4 with start room 3 gives index
		// 1.
		int roomCircleIndex = in_roomNumber - 1 - (m_startRoomNumber - 1);
		m_roomCardElements[roomCircleIndex].OnObjectiveComplete();

        CreateTickTween(roomCircleIndex);
        CreateExplosionTween(roomCircleIndex);

		int nextRoomCircleIndex = roomCircleIndex + 1;
		if(nextRoomCircleIndex < m_roomCardElements.Length)
		{
			// The avatar jump is prepared only if a next circle exists. When the avatar lands, the
			// completed circle's bridge and the next circle's marker are switched on.
			CreateAvatarTween(m_roomCardElements[nextRoomCircleIndex].GetAvatarPosition(),
			                  () => { 
									m_roomCardElements[roomCircleIndex].ActivateBridge(); 
									m_roomCardElements[nextRoomCircleIndex].ActivateMarker(); 
								  });
		}
		RefreshText();
    }

	private void RefreshText()
	{
		// Shows the next objective, using its first target display-name key for both the localised
		// text and the sprite. With no next objective, the text is left unchanged.
		Maybe<RoomObjectiveData> objective = ObjectiveSystem.GetInstance().GetNextObjective();

		if(objective.HasValue())
		{ 
            string[] descriptionKeys = objective.GetValue().GetTargetDisplayNameKeys().GetValue();
            LocalisedTextResource textResource = AppSingleton<LocalisationSystem>.GetInstance().GetResource();
            SetObjectiveDescription(textResource.GetText(ObjectiveUtils.GetObjectiveUIText(objective.GetValue().ObjectiveType, descriptionKeys[0])), objective.GetValue().ObjectiveType, descriptionKeys[0], objective.GetValue().NumberObjectives);
        }
    }
    
	/// <summary>
	/// Runs the pending callback, cancels the intro timer and hides the card. Because the timer is
	/// stopped here, the intro's completion callback runs only once, whether the player taps or
	/// waits.
	/// </summary>
	public void OnInputPressed(Vector2 in_inputPos)
	{
        if (m_onInputPressed != null)
            m_onInputPressed();

		if(m_introCoroutine != null)
			StopCoroutine(m_introCoroutine);

        m_onInputPressed = () => { };

        HideRoomCard();
	}

	public void ShowIntroRoomCard(System.Action in_onComplete = null)
	{
        SceneSingleton<InputSystem>.GetInstance().Subscribe(InputSubscribers.k_selecting, OnInputPressed);
		
        m_transitionPanel.Show();
        
		StartRoomCardCeremony();
		
        m_onInputPressed = in_onComplete;
        
		// After k_showDuration seconds, the card runs the callback, clears the tap path and hides
		// itself without input.
		m_introCoroutine = CoroutineUtils.Schedule(k_showDuration, () => 
		{
			if(in_onComplete != null)
				in_onComplete();

            m_onInputPressed = () => { };

            HideRoomCard();
			
        });
		StartCoroutine(m_introCoroutine); 
    }
    
	/// <summary>
	/// Unlike the intro, no timer is started, so the card stays until selecting input hides it.
	/// </summary>
	public void ShowTransitionRoomCard()
    {
        SceneSingleton<InputSystem>.GetInstance().Subscribe(InputSubscribers.k_selecting, SceneSingleton<UIRoomCard>.GetInstance().OnInputPressed);
		
        m_transitionPanel.Show();
		
        StartRoomCardCeremony();

    }

    /// <summary>
    /// Nests the prepared explosion, avatar and tick tweens at 0.8s, 0.7s and 1.1s, then scales the
    /// description in at 1.5s. The result starts paused, and StartRoomCardCeremony plays it.
    /// </summary>
    Sequence BuildAssemblySequence()
    {
        Sequence uicardSequence = DOTween.Sequence();
       
        uicardSequence.Pause();

        uicardSequence.Insert(0.8f, m_explosionSequence);
        uicardSequence.Insert(0.7f, m_avatarSequence);
        uicardSequence.Insert(1.1f, m_tickSequence);
        uicardSequence.Insert(1.5f, m_descriptionText.transform.parent.DOScale(1.0f, 0.25f).SetEase(Ease.OutBack));

        return uicardSequence;
    }

    void StartRoomCardCeremony()
    {
        if (m_assembleSequence != null)
            m_assembleSequence.Kill();
        
        m_assembleSequence = BuildAssemblySequence();
        
        m_assembleSequence.Play();
    }
    
    public void HideRoomCard()
    {
        SceneSingleton<InputSystem>.GetInstance().Unsubscribe(InputSubscribers.k_selecting);
		
        m_transitionPanel.Hide();
    }

    void OnHidden()
    {
		// Resetting on the panel's hidden event means each showing scales the description in from
		// zero again.
		ResetCeremony();
    }

    public bool IsShowing()
    {
        return m_transitionPanel.GetCurrentState() != TransitionPanel.States.OFF &&
               m_transitionPanel.GetCurrentState() != TransitionPanel.States.NONE;
    }

	public override void OnRelease()
	{
		// ObjectiveSystem may already be gone on release, so unsubscribing is skipped when it is
		// null.
		ObjectiveSystem objectiveSystem = ObjectiveSystem.GetInstance();
		if(objectiveSystem != null)
		{
			objectiveSystem.OnRoomComplete -= OnRoomComplete;
			objectiveSystem.OnObjectiveInitialised -= SetObjectiveDescription;
			objectiveSystem.OnObjectiveRefreshed -= SetObjectiveDescription;
		}
		if (m_assembleSequence != null)
			m_assembleSequence.Kill();

		if (m_avatarSequence != null)
			m_avatarSequence.Kill();

		if (m_tickSequence != null)
			m_tickSequence.Kill();

		if (m_explosionSequence != null)
			m_explosionSequence.Kill();
	}
}
