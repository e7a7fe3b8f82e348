/*
 * Slides a cloud panel across the screen to cover and then uncover scene changes. Initialise sizes
 * the moves from the center cloud's width and parks the container one width to the left. Show
 * moves the panel right to 0 and it becomes ACTIVE. Banish, which only works from ACTIVE, carries
 * it on to one width right; OnBanished then snaps it back left and calls the caller's callback.
 * Initialise must run before Show or Banish, and InitialiseSprites swaps the atlas that supplies
 * the three images.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TransitionController : MonoBehaviour
{
	// constants
	private const float	k_showDuration			= 0.75f;
	private const string k_centerCloud			= "CenterCloud";
	private const string k_container			= "Container";
	private const string k_loadingObject		= "LoadingObject";
	private const string k_loadingImageName		= "LoadingImage";
	/// <summary>
	/// Uses the same child name as k_loadingObject, so the backing image sits on the loading
	/// wheel's object.
	/// </summary>
	private const string k_loadingBackingImageName = "LoadingObject";
	/// <summary>
	/// Uses the same child name as k_centerCloud, so the transition sprite goes on the cloud that
	/// is measured and moved.
	/// </summary>
	private const string k_transitionImageName	= "CenterCloud";
	private const string k_loadingSprite		= "Loading2";
	private const string k_loadingBackingSprite	= "ContainerMysteryBoxRound";
	private const string k_transitionSprite		= "TransitionBacking";
	private const string k_transitionSceneName	= "TransitionScene";

	// objects
	private RectTransform			m_container;
	private RectTransform			m_centerCloud;
	private LoadingAnimController	m_loadingWheel;
	private Vector2					m_offScreenRight	= Vector2.zero;
	private Vector2					m_offScreenLeft		= Vector2.zero;

	// vars
	private float	m_moveSpeed;
	private float	m_targetXPosition;

	// state
	private State			m_currentState;
	/// <summary>
	/// Called by Update on arrival; OnBanish replaces it with OnBanished, while m_onBanished keeps
	/// the caller's own callback.
	/// </summary>
	private System.Action	m_onTransitionComplete;
	private System.Action	m_onBanished;

	// Atlas
	private UIAtlasResource		m_atlasResource;
	private Image				m_loadingBackingImage;
	private Image				m_loadingImage;
	private Image				m_transitionImage;

	private enum State
	{
		NONE,
		SHOW,
		ACTIVE,
		BANISH
	}

	// Use this for initialization
	public void Initialise()
	{
		Maybe<RectTransform> tempRect = GameObjectUtils.FindComponentFromChildObject<RectTransform>(gameObject, k_container);
		m_container = tempRect.GetValue();
		tempRect = GameObjectUtils.FindComponentFromChildObject<RectTransform>(m_container.gameObject, k_centerCloud);
		m_centerCloud = tempRect.GetValue();

		m_loadingWheel = GameObjectUtils.FindComponentFromChildObject<LoadingAnimController>(gameObject, k_loadingObject).GetValueOrDefault();

		m_offScreenLeft.x = -m_centerCloud.rect.width;
		m_offScreenRight.x = m_centerCloud.rect.width;

		// At this speed the panel crosses one cloud width in k_showDuration. For example, a width
		// of 800 gives about 1066.7 units per second, so each leg of the trip takes 0.75 seconds.
		m_moveSpeed = m_offScreenRight.x / k_showDuration;

		m_container.anchoredPosition = m_offScreenLeft;

		m_loadingImage 			= GameObjectUtils.FindComponentFromChildObject<Image>(gameObject, k_loadingImageName).GetValueOrDefault();
		m_loadingBackingImage 	= GameObjectUtils.FindComponentFromChildObject<Image>(gameObject, k_loadingBackingImageName).GetValueOrDefault();
		m_transitionImage 		= GameObjectUtils.FindComponentFromChildObject<Image>(gameObject, k_transitionImageName).GetValueOrDefault();
	}

	void ChangeState(State in_state)
	{
		switch(in_state)
		{
		case State.SHOW:	OnShow();	break;
		case State.BANISH:	OnBanish(); break;
		}

		m_currentState = in_state;
	}

	void OnShow()
	{
		m_targetXPosition = 0.0f;
		m_loadingWheel.Activate();
	}

	void OnBanish()
	{
		m_loadingWheel.Deactivate();
		m_targetXPosition = m_offScreenRight.x;
		m_onTransitionComplete = OnBanished;
	}
	
	// Update is called once per frame
	void Update()
	{
		if(m_currentState == State.SHOW || m_currentState == State.BANISH)
		{
			Vector2 newPosition = m_container.anchoredPosition;
			// Delta is capped at 1/15 second, so one long frame moves the panel at most about 71
			// units at width 800 instead of jumping.
			newPosition.x += m_moveSpeed * Mathf.Min(Time.getDeltaTime(Time.Channel.APP), 1.0f/15.0f);
			// Clamping to the target keeps the panel from overshooting the show or banish
			// position.
			newPosition.x = Mathf.Min(newPosition.x, m_targetXPosition);
			m_container.anchoredPosition = newPosition;

			// Advancing does not need a callback, so a Show without one still becomes ACTIVE.
			if(newPosition.x >= m_targetXPosition)
			{
				ChangeState(m_currentState == State.SHOW ? State.ACTIVE : State.NONE);

				if(m_onTransitionComplete != null)
				{
					m_onTransitionComplete();
				}
			}
		}
	}

	public void Show(System.Action in_onComplete = null)
	{
		m_onTransitionComplete = in_onComplete;
		ChangeState(State.SHOW);
	}

	public void Banish(System.Action in_onComplete, System.Action in_onFail)
	{
		// A Banish that arrives before the panel has finished showing fails at once and calls
		// in_onFail, or nothing if in_onFail is null.
		if(m_currentState == State.ACTIVE)
		{
			m_onBanished = in_onComplete;
			ChangeState(State.BANISH);
		}
		else
		{
			(in_onFail ?? delegate { })();
		}
	}

	private void OnBanished()
	{
		//Reset the positions off screen so we can do the transition again later
		m_container.anchoredPosition = m_offScreenLeft;

		// The caller's callback is cleared after use, so it runs once per Banish.
		if(m_onBanished != null)
		{
			m_onBanished();
			m_onBanished = null;
		}
	}

	public void InitialiseSprites(string in_atlasPath)
	{
		// Unloads the assets tagged under TransitionScene and destroys the previous atlas before
		// loading the new one.
		if(m_atlasResource != null)
		{
			AppSingleton<TaggedResourceLoadSystem>.GetInstance().UnloadSceneAssets(k_transitionSceneName);
			m_atlasResource.Destroy();
			m_atlasResource = null;
		}

		m_atlasResource = AppSingleton<TaggedResourceLoadSystem>.GetInstance().LoadUIAtlas(in_atlasPath, k_transitionSceneName);

		m_loadingImage.sprite 		= m_atlasResource.GetSprite(k_loadingSprite);
		m_loadingBackingImage.sprite = m_atlasResource.GetSprite(k_loadingBackingSprite);
		m_transitionImage.sprite 	= m_atlasResource.GetSprite(k_transitionSprite);
	}
}
