/*
 * Drives the level card popup's buttons, title, best score, objective icon and leaderboard. Awake
 * finds child widgets by name and finds the card controller three parents up. Clicks only queue a
 * closure, which Update runs on the next frame. The Go path checks content gating, spends one
 * energy and plays a ceremony before launching, or shows the out-of-energy view; a restock result
 * either retries Go or restores the buttons.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using DG.Tweening;
using UnityEngine.Events;

public class LevelCardUIController : MonoBehaviour 
{
	private const string k_levelCard = "LevelCard";
	private const string k_levelTitle = "LevelTitle";
	private const string k_goButtonName = "GoButton";
	private const string k_closeButtonName = "CloseButton";
	private const string k_scoreText = "ScoreText";
	private const string k_objectiveImage = "ObjectiveImage";
	private const string k_leaderBoardElementPath = "LeaderboardUI/LevelCardLeaderboardItem";
	private const string k_objectiveIconPath = "ObjectiveIcons/ObjectiveIcon";


	LevelCardController m_levelcardController;
	TMP_Text m_levelTitleText;
	TMP_Text m_bestScoreText;
	Button m_closeButton;
	Button m_goButton;
	UISpriteSetter m_objectiveIconSetter;
	UIHighScoreTable m_highScoreTable;

	Transform m_goButtonTransform;
	Transform m_closeButtonTransform;

	/// <summary>
	/// Holds at most one pending click; a second click before the next Update replaces the first.
	/// </summary>
	Action m_currentAction = null;

    

	void Awake()
	{
		// Relies on the prefab nesting: the LevelCardController must sit on the great-grandparent.
		Transform levelCardTransform = transform.parent.parent.parent;
		m_highScoreTable = GetComponentInChildren<UIHighScoreTable>();
		m_levelcardController = levelCardTransform.GetComponent<LevelCardController>();

		// Children are found by the name constants above, so renaming them in the prefab breaks
		// these lookups.
		Maybe<TMP_Text> foundText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_levelTitle);
		m_levelTitleText = foundText.GetValue();

		foundText = GameObjectUtils.FindComponentFromChildObject<TMP_Text>(gameObject, k_scoreText);
		m_bestScoreText = foundText.GetValue();

		Maybe<UISpriteSetter> foundSpriteSetter = GameObjectUtils.FindComponentFromChildObject<UISpriteSetter>(gameObject, k_objectiveImage);
		m_objectiveIconSetter = foundSpriteSetter.GetValue();

		Maybe<Transform> foundTransform = GameObjectUtils.FindComponentFromChildObject<Transform>(gameObject, k_goButtonName);
		m_goButtonTransform = foundTransform.GetValue();
		m_goButton = m_goButtonTransform.GetComponent<Button>();

		foundTransform = GameObjectUtils.FindComponentFromChildObject<Transform>(gameObject, k_closeButtonName);
		m_closeButtonTransform = foundTransform.GetValue();
		m_closeButton = m_closeButtonTransform.GetComponent<Button>();

		// The close button starts disabled until something calls EnableCloseButton.
		DisableCloseButton();
	}

	void Start()
	{
		m_highScoreTable.Init(k_leaderBoardElementPath, ".prefab");
	}

	public void ShowButtons(float in_duration = 0.6f)
	{
		// The attention effect starts only after the Go button finishes growing; HideButtons stops
		// it before shrinking.
		m_goButtonTransform.DOScale(1.0f, in_duration).OnComplete(()=>{
			m_goButtonTransform.GetComponent<UIAttentionSeeker>().Play();
		});
		m_closeButtonTransform.DOScale(1.0f, in_duration);
	}

	public void HideButtons(float in_duration = 0.6f)
	{
		m_goButtonTransform.GetComponent<UIAttentionSeeker>().Stop();
		m_goButtonTransform.DOScale(0.0f, in_duration);
		m_closeButtonTransform.DOScale(0.0f, in_duration);
	}

	public void EnableCloseButton()
	{
		m_closeButton.interactable = true;
	}

	public void DisableCloseButton()
	{
		m_closeButton.interactable = false;
	}

	public void DisableGoButton()
	{
		m_goButton.interactable = false;
	}

	public void OnClickGo()
	{
		// Store the code in a lambda, in case the player needs to authenticate
		// before continuing (see CheckContentGating() )
		m_currentAction = () =>
		{
			// The gating check gets OnClickGo as its retry callback; any state other than READY
			// does nothing now.
			if( AssetDownloadGatingDialog.State.READY == m_levelcardController.CheckContentGating(() => OnClickGo()) )
			{
				m_goButton.interactable = false;
				
                    // If we have the required energy, deduct the energy from inventory and run ceremony
                    if (AppSingleton<PlayerInventory>.GetInstance().GetStorage().GetAmount(InventoryItemType.ENERGY) >= 1)
                    {
                        // Exactly one energy is removed before the ceremony, and the launch runs
                        // only in the ceremony's completion callback.
                        AppSingleton<PlayerInventory>.GetInstance().GetStorage().RemoveItem(InventoryItemType.ENERGY, 1);
                        m_levelcardController.PlayEnergyCeremony(() => HandleLevelLaunch(false));
                    }
                
                else
                {
                        // Both buttons stay disabled here; OnReturnFromEnergyRestock re-enables
                        // them when no energy was added.
                        m_closeButton.interactable = false;
                        AppSingleton<AudioSystem>.GetInstance().Play("ToggleOn");
                        m_levelcardController.DisplayOutOfEnergy();
                    }

            }
		};
	}

	void HandleLevelLaunch(bool in_canPlayForFree)
	{
		m_levelcardController.DisableAllButtons();
		AppSingleton<AudioSystem>.GetInstance().Play("ContinueButton");
        // Logs "1" when the play is paid and "0" when it is free; this class only passes false, so
        // it always logs "1".
        AppSingleton<AnalyticsEventSystem>.GetInstance().CreateData(AnalyticMicroEvents.LEVEL_SELECTED, new string[] { (in_canPlayForFree ? 0 : 1).ToString() });
		m_levelcardController.PlayLevel();		
	}

    /// <summary>
    /// When energy was added, the buttons lock and Go is queued again, re-entering the gating and
    /// energy checks; otherwise the buttons come back with a quicker 0.25 s scale-in.
    /// </summary>
    public void OnReturnFromEnergyRestock(int in_energyAdded)
    {
			if(in_energyAdded > 0)
			{
				m_closeButton.interactable = false;
				m_goButton.interactable = false;
				this.OnClickGo();
			}
			else
			{
				m_closeButton.interactable = true;
				m_goButton.interactable = true;
				this.ShowButtons(0.25f);
			}
			
    }
	public void OnClickClose()
	{
		m_currentAction = () =>
		{
			AppSingleton<AudioSystem>.GetInstance().Play("CloseUI");
			SceneSingleton<PopupManager>.GetInstance().DismissPopup(m_levelcardController);
		};
	}

	void Update()
	{
		if (m_currentAction != null)
		{
			m_currentAction();
			// Cleared after running so each queued action fires once.
			m_currentAction = null;
		}
	}

	public void SetupLeaderboardDisplay(string in_levelName)
	{
		m_highScoreTable.SetupLeaderboardDisplay(in_levelName);
	}

	public void SetLevelTitleText(string in_text)
	{
		m_levelTitleText.text = in_text;
	}

	public void SetBestScoreText(int in_score)
	{
		// Uses group separators and no decimals in the current culture: 1234567 shows as
		// "1,234,567" under en-US.
		m_bestScoreText.text = string.Format("{0:n0}", in_score);
	}

	public void AssignObjectiveIcon(ObjectiveUtils.ObjectiveTypes in_objectiveType, string in_key)
	{
		m_objectiveIconSetter.SetSprite(ObjectiveUtils.GetObjectiveUISprite(in_objectiveType, in_key));

		// Killing the tweens and resetting the transform first keeps repeated calls from stacking
		// loops; the icon then rocks 30 degrees about Z and pulses to 1.2 scale, both yoyo
		// forever.
		m_objectiveIconSetter.transform.DOKill();
		m_objectiveIconSetter.transform.localRotation = Quaternion.identity;
		m_objectiveIconSetter.transform.localScale = Vector3.one;
		m_objectiveIconSetter.transform.DORotate(new Vector3(0.0f,0.0f,30.0f),0.5f,RotateMode.LocalAxisAdd).SetLoops(-1,LoopType.Yoyo);
		m_objectiveIconSetter.transform.DOScale(1.2f,0.25f).SetLoops(-1,LoopType.Yoyo);
	}

	public void Reset()
	{
		m_highScoreTable.CancelLeaderboardRequest(); //make sure any pending leaderboard request is cancel
		if (m_objectiveIconSetter != null)
		{
			m_objectiveIconSetter.transform.DOKill();
			m_objectiveIconSetter.transform.localRotation = Quaternion.identity;
			m_objectiveIconSetter.transform.localScale = Vector3.one;
		}
	}

	void OnDestroy()
	{
		Reset();
	}
}
