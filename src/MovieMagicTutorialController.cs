/*
 * Runs a paged tutorial whose pages are scene objects found by path, and uses the mode value as
 * the index of the visible page. StartTutorial calls Init, which hides the pages and the "Ship"
 * object once, and then shows the first page. The button handlers share a 0.5 second debounce that
 * Update counts down. Leaving is deferred: a permission response or a dismiss only sets m_exiting,
 * and the next Update runs the completion delegate and loads the map scene.
 */
using System.Collections.Generic;
using UnityEngine;

public class MovieMagicTutorialController : MonoBehaviour
{
	public delegate void CompletionDelegate();

	public enum MODE
	{
		REWARD_EXPLAIN,
		DETECTION,
		INSTRUCTIONS,
		MORE_INFO,
		TOTAL
	}

	private enum DIRECTION
	{
		FORWARDS,
		BACKWARDS
	}

	private const float k_minTimeBetweenPresses = 0.5f;

	/// <summary>
	/// The order must match MODE, because the mode value indexes the page list built from these
	/// paths.
	/// </summary>
	private readonly string[] k_tutorialPages = new string[4] { "UIDigimarcTutorial/TutorialCanvas/PanelFetchThePigsIntro", "UIDigimarcTutorial/TutorialCanvas/PanelFetchThePigsSteps", "UIDigimarcTutorial/TutorialCanvas/PanelFetchThePigsMicExplain", "UIDigimarcTutorial/TutorialCanvas/PanelFetchThePigsMoreInfo" };

	[Tooltip("Check if we're triggering from map screen instead of island select/anywhere else")]
	public bool m_fromMapScreen;

	private MODE m_mode = MODE.TOTAL;

	/// <summary>
	/// Starts as a no-op, so Update can invoke it even before StartTutorial supplies a delegate.
	/// </summary>
	private CompletionDelegate m_completionDelegate = delegate
	{
	};

	private List<GameObject> m_tutorialPages = new List<GameObject>(4);

	private GameObject m_ship;

	private bool m_initialised;

	private bool m_exiting;

	private float m_remainingPressDelay;

	public void Init()
	{
		if (m_initialised)
		{
			return;
		}
		for (int i = 0; i < k_tutorialPages.Length; i++)
		{
			GameObject gameObject = GameObject.Find(k_tutorialPages[i]);
			m_tutorialPages.Add(gameObject);
			// SetActive is called directly on the lookup result, so each path must resolve to an
			// existing object.
			gameObject.SetActive(false);
		}
		m_ship = GameObject.Find("Ship");
		if (m_ship != null)
		{
			m_ship.SetActive(false);
		}
		m_initialised = true;
		m_remainingPressDelay = 0f;
	}

	public void StartTutorial(CompletionDelegate in_completionDelegate)
	{
		Init();
		if (m_ship != null)
		{
			m_ship.SetActive(true);
		}
		m_completionDelegate = in_completionDelegate;
		if (m_tutorialPages.Count > 0)
		{
			m_tutorialPages[0].SetActive(true);
		}
		m_mode = MODE.REWARD_EXPLAIN;
		AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.MOVIE_MAGIC_TUTORIAL_STARTED);
	}

	private void OnDigimarcPermissionsResponse(PluginHandler.PermissionType in_response)
	{
		m_exiting = true;
	}

	private void Update()
	{
		if (m_remainingPressDelay > 0f)
		{
			m_remainingPressDelay -= Time.getDeltaTime(Time.Channel.APP);
		}
		if (m_exiting)
		{
			// The completion delegate runs before the map scene load is requested. Clearing the
			// flag afterwards makes this happen once per exit request.
			m_completionDelegate();
			AppSingleton<SceneLoadSystem>.GetInstance().LoadScene(SceneLoadSystem.Scenes.MAP);
			m_exiting = false;
		}
	}

	private void ChangePage(DIRECTION in_dir)
	{
		m_tutorialPages[(int)m_mode].SetActive(false);
		// BACKWARDS has the value 1, so it steps by -1, while FORWARDS steps by +1; for example,
		// DETECTION (1) moved forwards becomes INSTRUCTIONS (2).
		m_mode = (MODE)((int)m_mode + ((in_dir != 0) ? (-1) : 1));
		m_tutorialPages[(int)m_mode].SetActive(true);
	}

	public void OnNextPressed()
	{
		if (!(m_remainingPressDelay > 0f))
		{
			m_remainingPressDelay = 0.5f;
			if (m_mode == MODE.DETECTION)
			{
				AppSingleton<PluginHandler>.GetInstance().StartDigimarcIfPermitted(OnDigimarcPermissionsResponse);
			}
			else if (m_mode == MODE.MORE_INFO)
			{
				ChangePage(DIRECTION.BACKWARDS);
			}
			else if (m_mode < (MODE)(m_tutorialPages.Count - 1))
			{
				ChangePage(DIRECTION.FORWARDS);
			}
		}
	}

	public void OnDismissPressed()
	{
		if (!(m_remainingPressDelay > 0f))
		{
			m_remainingPressDelay = 0.5f;
			m_mode = MODE.TOTAL;
			m_exiting = true;
		}
	}

	public void OnMoreInfoPressed()
	{
		if (!(m_remainingPressDelay > 0f))
		{
			m_remainingPressDelay = 0.5f;
			ChangePage(DIRECTION.FORWARDS);
		}
	}

	/// <summary>
	/// Returns true only on "BirdIsland" when the tutorial level falls in (prev, curr], the content
	/// is still locked and the tutorial flow has not been entered. For example, prev 9, curr 10 and
	/// level 10 qualifies, but prev 10, curr 12 does not, because the level must exceed prev.
	/// </summary>
	public static bool ShouldStartTutorial(int in_prevUnlockedCount, int in_currUnlockedCount)
	{
		string currentIsland = AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland();
		if (currentIsland == "BirdIsland")
		{
			int digimarcTutorialLevel = GeneralEconomyMetadata.GetDigimarcTutorialLevel();
			bool isInRange = digimarcTutorialLevel > in_prevUnlockedCount && digimarcTutorialLevel <= in_currUnlockedCount;
			if (isInRange && !AppSingleton<DigimarcStateSystem>.GetInstance().IsDigimarcContentUnlocked() && !AppSingleton<DigimarcStateSystem>.GetInstance().HasUserEnteredTutorialFlow())
			{
				return true;
			}
		}
		return false;
	}
}
