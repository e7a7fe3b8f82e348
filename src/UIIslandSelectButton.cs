/*
 * Keeps an island-select button in step with the unlock state and the movie-release state. Awake
 * resolves the child objects by name, Start subscribes to game events and fills in the contents,
 * and Update refreshes the countdown text every frame. UpdateContents picks the icon, the logo and
 * which of the two bars to show. A click loads the island selection scene and clears the
 * new-content flag, and a tutorial-started event adds an attention seeker.
 */
using TMPro;
using UnityEngine;

public class UIIslandSelectButton : MonoBehaviour
{
	private const string k_piggieIconSprite = "IconVillageMovieMagic";

	private const string k_islandSelectIconSprite = "IconVillageWorldSwitch";

	private const string k_islandSelectButton = "IslandSelectButton";

	private const string k_preReleaseTimerPanelName = "PreReleaseTimerBar";

	private const string k_postReleasePanelName = "PostReleaseBar";

	private const string k_islandSelectIcon = "IslandSelectIcon";

	private const string k_movieLogo = "MovieLogo";

	private GameObject m_buttonPanel;

	private GameObject m_preReleaseTimerPanel;

	private GameObject m_postReleasePanel;

	private GameObject m_movieLogo;

	private TMP_Text m_preReleaseTimerText;

	private UISpriteSetter m_buttonIconSetter;

	private bool m_isInitialised;

	private void Awake()
	{
		m_buttonPanel = GameObjectUtils.FindChildByName(base.gameObject, "IslandSelectButton").GetValue();
		m_preReleaseTimerPanel = GameObjectUtils.FindChildByName(base.gameObject, "PreReleaseTimerBar").GetValue();
		// The countdown text is the first TMP_Text under the pre-release bar.
		m_preReleaseTimerText = m_preReleaseTimerPanel.GetComponentInChildren<TMP_Text>().ToMaybe().GetValue();
		m_postReleasePanel = GameObjectUtils.FindChildByName(base.gameObject, "PostReleaseBar").GetValue();
		m_buttonIconSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(base.gameObject, "IslandSelectIcon").GetValue();
		m_movieLogo = GameObjectUtils.FindChildByName(base.gameObject, "MovieLogo").GetValue();
	}

	private void Start()
	{
		// This subscription is removed again in OnDestroy.
		AppSingleton<GameEventSystem>.GetInstance().OnEvent += OnGameEvent;
		UpdateContents();
	}

	private void Update()
	{
		UpdateTimer();
	}

	public void UpdateContents()
	{
		bool isUnlocked = AppSingleton<DigimarcStateSystem>.GetInstance().IsDigimarcContentUnlocked();
		bool hasReleased = MovieReleaseMetadata.HasMovieReleased();
		m_buttonPanel.SetActive(true);
		// The panel was just activated, so the logo shows exactly while the content is locked.
		m_movieLogo.SetActive(m_buttonPanel.activeSelf && !isUnlocked);
		string spriteName = ((!isUnlocked) ? "IconVillageMovieMagic" : "IconVillageWorldSwitch");
		m_buttonIconSetter.SetSprite(spriteName);
		// Locked and unreleased shows the timer bar, locked and released shows the post-release
		// bar, and unlocked hides both bars whatever the release state.
		if (!hasReleased && !isUnlocked)
		{
			m_preReleaseTimerPanel.SetActive(true);
			m_postReleasePanel.SetActive(false);
			// Fills in the text now rather than waiting for the next Update.
			UpdateTimer();
		}
		else if (hasReleased && !isUnlocked)
		{
			m_postReleasePanel.SetActive(true);
			m_preReleaseTimerPanel.SetActive(false);
		}
		else
		{
			m_preReleaseTimerPanel.SetActive(false);
			m_postReleasePanel.SetActive(false);
		}
		if (AppSingleton<MiscellaneousStorage>.GetInstance().GetNewPlayableIslandContent())
		{
			base.gameObject.AddComponent<UIAttentionSeeker>();
		}
	}

	private void UpdateTimer()
	{
		// activeSelf reads only the text object's own flag, not whether its parent bar is shown.
		if (!MovieReleaseMetadata.HasMovieReleased() && m_preReleaseTimerText.gameObject.activeSelf)
		{
			m_preReleaseTimerText.text = StringUtils.GetTimeStringInDays(MovieReleaseMetadata.GetRemainingTimeToRelease().TotalSeconds);
		}
	}

	public void OnClickIslandSelect()
	{
		// Goes ahead when the scene has no map HUD controller, or when TryStunButtons returns
		// true.
		if (!(SceneSingleton<UIMapHudController>.GetInstance() != null) || SceneSingleton<UIMapHudController>.GetInstance().TryStunButtons())
		{
			AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("SagaMap_IslandSelectPressed");
			MiscellaneousStorage instance = AppSingleton<MiscellaneousStorage>.GetInstance();
			// Clearing the flag stops UpdateContents from adding the attention seeker again.
			if (instance.GetNewPlayableIslandContent())
			{
				instance.SetNewPlayableIslandContent(in_new: false);
			}
			AppSingleton<SceneLoadSystem>.GetInstance().LoadScene(SceneLoadSystem.Scenes.ISLAND_SELECTION);
			AppSingleton<AudioSystem>.GetInstance().Play("Select");
		}
	}

	private void OnDestroy()
	{
		GameEventSystem instance = AppSingleton<GameEventSystem>.GetInstance();
		// Unsubscribes only when an instance is returned.
		if (instance != null)
		{
			instance.OnEvent -= OnGameEvent;
		}
	}

	private void OnGameEvent(string in_eventName)
	{
		// The component check keeps this event from adding a second seeker.
		if (in_eventName == "IslandSelect_TutorialStarted" && base.GetComponent<UIAttentionSeeker>() == null)
		{
			base.gameObject.AddComponent<UIAttentionSeeker>();
		}
	}
}
