/*
 * Runs the popup that explains Zappar rewards. Start finds the panel parts, caches their scales,
 * sets the text, builds the entry tween and hides the popup. PopupManager then calls OnShow, which
 * stores the callback and text choice, shows the popup and, once Start has run, resets every part
 * and replays the entry tween. OnDismiss plays the exit tween, then hides the popup, lifts the
 * news-ad block and runs the stored callback. The focus calls switch the OK button on and off, and
 * Update spins the two godbeams in opposite directions.
 */
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;

//Script to handle the zappar rewards notification, which is a different variety of confirmation pane

public class ZapparRewardConfirmController : SceneSingleton<ZapparRewardConfirmController>, IPopup<ZapparRewardConfirmController.TextContent, System.Action>, IPopupInternal
{
	#region Constants
	const string k_zapparRewardConfirmSceneName = "UIZapparRewardConfirm"; 
	const string k_rootObject = "ZapparRewardConfirmCanvas";
	/// <summary>
	/// Full hierarchy paths are used because GameObject.Find resolves names by path.
	/// </summary>
	const string k_rewardBoxName = "ZapparRewardConfirmCanvas/PanelZapparExplain/Box";
	const string k_godbeam0Name = "ZapparRewardConfirmCanvas/PanelZapparExplain/Box/Godbeam0";
	const string k_godbeam1Name = "ZapparRewardConfirmCanvas/PanelZapparExplain/Box/Godbeam1";
	const string k_headerName = "ZapparRewardConfirmCanvas/PanelZapparExplain/Header";
	const string k_textboxName = "ZapparRewardConfirmCanvas/PanelZapparExplain/Explanation";
	const string k_canvasName = "ZapparRewardConfirmCanvas/PanelZapparExplain";
	const string k_okButtonName = "ButtonOK";
	/// <summary>
	/// Durations are in seconds.
	/// </summary>
	const float k_panelMoveDuration = 0.5f;
	const float k_elementScaleTime = 0.3f; 
	/// <summary>
	/// Degrees per second, so each godbeam needs 36 seconds for a full turn.
	/// </summary>
	const float k_godbeamRotateSpeed = 10.0f;

	//The different texts for the different award scenarios
	public enum TextContent
	{
		/// <summary>
		/// The ordinal indexes k_awardLocalisationKeys, so this order must match that array.
		/// </summary>
		AWARD_DEFERRED,
		ITEMS_AWARDED_AFTER_TUT,
		ITEMS_AWARDED_NORMAL

	}
	#endregion

	#region Members

	GameObject m_rootCanvas;
	GameObject m_box;
	GameObject m_godbeam0;
	GameObject m_godbeam1;
	GameObject m_header;
	GameObject m_explanation;
	UILocalisedTextSetter m_textSetter;
	Button m_okButton;

	/// <summary>
	/// Holds both the entry and the exit sequence, so OnShow can kill whichever one is running.
	/// </summary>
	Sequence m_constructionSequence;
	System.Action m_completionDelegate = delegate{};
	/// <summary>
	/// Captured from the panel's position at the start of each entry tween; the exit tween slides
	/// the panel back to it.
	/// </summary>
	Vector2 m_canvasOffscreen;
	TextContent m_textContent;

	Vector3 m_boxInitialScale = Vector3.zero;
	Vector3 m_godbeam0InitialScale = Vector3.zero;
	Vector3 m_godbeam1InitialScale = Vector3.zero;
	Vector3 m_headerInitialScale = Vector3.one;
	Vector3 m_explanationInitialScale = Vector3.one;

	/// <summary>
	/// Indexed by TextContent: 0 is AWARD_DEFERRED, 1 is ITEMS_AWARDED_AFTER_TUT and 2 is
	/// ITEMS_AWARDED_NORMAL.
	/// </summary>
	static readonly string[] k_awardLocalisationKeys =
	{
		"ZAPPAR_AWARD_COMPLETE_TUTORIAL_FIRST",
		"ZAPPAR_AWARD_TUTORIAL_COMPLETED",
		"ZAPPAR_AWARD"
	};
	#endregion

	#region PopupInteraction

	//Dismiss Popup 
	public void OnDismissPressed()
	{
		//Play select SFX
		AppSingleton<AudioSystem>.GetInstance().Play("Select");

		if(SceneSingleton<PopupManager>.GetInstance() != null) SceneSingleton<PopupManager>.GetInstance().DismissPopup(this);

	}
	#endregion

	#region Main Logic 

	void Start()
	{
		// m_rootCanvas holds the panel found by k_canvasName, not k_rootObject. GameObject.Find
		// only returns active objects, so these parts must be active when Start runs.
		m_rootCanvas = GameObject.Find(k_canvasName);
		m_header = GameObject.Find(k_headerName);
		m_explanation = GameObject.Find(k_textboxName);
		m_box = GameObject.Find(k_rewardBoxName);
		m_godbeam0 = GameObject.Find(k_godbeam0Name);
		m_godbeam1 = GameObject.Find(k_godbeam1Name);
		m_headerInitialScale = m_header.transform.localScale;
		m_explanationInitialScale = m_explanation.transform.localScale;

		var godbeamAnimationRect = m_box.GetComponent<RectTransform>();

		// Moves the box 50 units up over 0.5 s and back, looping without end (-1). It tweens
		// position rather than scale, so it does not clash with the scale tweens.
		godbeamAnimationRect.DOAnchorPos(new Vector2(godbeamAnimationRect.anchoredPosition.x, godbeamAnimationRect.anchoredPosition.y + 50.0f),
                                                    k_panelMoveDuration)
                                            .SetEase(Ease.OutSine)
                                            .SetLoops(-1, LoopType.Yoyo);
        ;

		//Set localised text key
		m_textSetter = m_explanation.GetComponent<UILocalisedTextSetter>();

		// A child named ButtonOK must exist, or the null default makes the next line throw.
		m_okButton = GameObjectUtils.FindComponentFromChildObject<Button>(gameObject, k_okButtonName).GetValueOrDefault(null);
		//Prevent clicking the back/ok buttons when animating
		m_okButton.interactable = false;

		// Uses the text chosen by OnShow if OnShow ran first, and AWARD_DEFERRED otherwise.
		ChangeText(m_textContent);

		PlayConstructionSequence();

		gameObject.SetActive(false);
	}

	void PlayConstructionSequence()
	{

		m_canvasOffscreen = m_rootCanvas.GetComponent<RectTransform>().anchoredPosition;

		// The box and beams start growing 0.25 s into the 0.5 s slide, so they finish at 0.55 s.
		float barAnimationTime = 0.25f;

		var barAnimationRect = m_rootCanvas.GetComponent<RectTransform>();

		//Store starting values (which we programmatically set in the unity inspector)
		m_boxInitialScale = m_box.transform.localScale;
		// These scales become the tween targets, so they must be the full-size values when this
		// method runs.
		m_godbeam0InitialScale = m_godbeam0.transform.localScale;
		m_godbeam1InitialScale = m_godbeam1.transform.localScale;

		//Starting scale 0
		m_box.transform.localScale = Vector3.zero;
		m_godbeam0.transform.localScale = Vector3.zero;
		m_godbeam1.transform.localScale = Vector3.zero;
		
		m_constructionSequence = DOTween.Sequence();
		// Passing true for independent update makes the tweens run even when Time.timeScale is 0.
		m_constructionSequence.Append(barAnimationRect.DOAnchorPos(new Vector2(0, 0),
											k_panelMoveDuration)
											.SetUpdate(UpdateType.Normal, true)
											.SetEase(Ease.OutBack));

		//Animate box size
		m_constructionSequence.Insert(barAnimationTime, m_box.transform.DOScale(m_boxInitialScale, k_elementScaleTime)
																		   .SetUpdate(true)
																		   .SetEase(Ease.OutBack));

		//Animate inner box size
		m_constructionSequence.Insert(barAnimationTime, m_godbeam0.transform.DOScale(m_godbeam0InitialScale, k_elementScaleTime)
																		   .SetUpdate(true)
																		   .SetEase(Ease.OutBack));

		//Animate outer box size 
		m_constructionSequence.Insert(barAnimationTime, m_godbeam1.transform.DOScale(m_godbeam1InitialScale, k_elementScaleTime)
																		   .SetUpdate(true)
																		   .SetEase(Ease.OutBack));
		m_constructionSequence.Play();
	}

	//Exit sequence to play before dismissing the pane entirely
	void PlayDestructionSequence(System.Action in_completionDelegate)
	{
		// The parts shrink from 0 to 0.3 s, and the panel starts sliding out at 0.24 s, ending at
		// 0.74 s.
		float barAnimationTime = 0.24f;
		var barAnimationRect = m_rootCanvas.GetComponent<RectTransform>();
		m_constructionSequence = DOTween.Sequence();

		//Reduce box size
		m_constructionSequence.Append(m_box.transform.DOScale(Vector3.zero, k_elementScaleTime)
																	.SetUpdate(true)
																	.SetEase(Ease.InBack));

		//Reduce inner box size
		m_constructionSequence.Insert(0.0f, m_godbeam0.transform.DOScale(Vector3.zero, k_elementScaleTime)
																		   .SetUpdate(true)
																		   .SetEase(Ease.InBack));
		
		//Reduce outer box size
		m_constructionSequence.Insert(0.0f, m_godbeam1.transform.DOScale(Vector3.zero, k_elementScaleTime)
																		   .SetUpdate(true)
																		   .SetEase(Ease.InBack));

		//Header scale down
		m_constructionSequence.Insert(0.0f, m_header.transform.DOScale(Vector3.zero, k_elementScaleTime)
																	.SetUpdate(true)
																	.SetEase(Ease.InBack));
		//Explanation scale down
		m_constructionSequence.Insert(0.0f, m_explanation.transform.DOScale(Vector3.zero, k_elementScaleTime)
																	.SetUpdate(true)
																	.SetEase(Ease.InBack));
		//Canvas out
		m_constructionSequence.Insert(barAnimationTime, barAnimationRect.DOAnchorPos(m_canvasOffscreen,
						k_panelMoveDuration)
						.SetUpdate(UpdateType.Normal, true)
						.SetEase(Ease.InBack));

		//Invoke dismiss after animation is finished
		m_constructionSequence.AppendCallback(()=>
		{
			// Runs only when the whole sequence finishes. If OnShow kills the sequence first, this
			// callback does not run.
			in_completionDelegate();
		});

		m_constructionSequence.Play();
	}

	void Update()
	{
		// Skips frames before Start has found the beams.
		if(m_godbeam0 == null || m_godbeam1 == null) return;

		float dt = Time.getDeltaTime(Time.Channel.APP);
		m_godbeam0.transform.Rotate(Vector3.forward, k_godbeamRotateSpeed * dt);
		m_godbeam1.transform.Rotate(Vector3.back, k_godbeamRotateSpeed * dt);
	}

	void ChangeText(TextContent in_textContent)
	{
		// For example, ITEMS_AWARDED_NORMAL (2) selects "ZAPPAR_AWARD". Refresh then applies the
		// new key.
		m_textSetter.m_localisedTextKey = k_awardLocalisationKeys[(int)in_textContent];
		m_textSetter.Refresh();

	}
	#endregion

	#region IPopup
	public void OnShow(TextContent in_textContent, System.Action in_completionDelegate)
	{
		m_completionDelegate = in_completionDelegate;
		m_textContent = in_textContent;
		
		gameObject.SetActive(true);

		// A null text setter means Start has not run yet, so Start will do the setup with the
		// stored text.
		if(m_textSetter != null)
		{
			ChangeText(m_textContent);
			m_constructionSequence.Kill();
			m_rootCanvas.GetComponent<RectTransform>().anchoredPosition = m_canvasOffscreen;
			// The exit tween left these scales at zero, and PlayConstructionSequence reads them
			// back as targets. Without this restore, the parts would tween to zero.
			m_box.transform.localScale = m_boxInitialScale;
			m_godbeam0.transform.localScale = m_godbeam0InitialScale;
			m_godbeam1.transform.localScale = m_godbeam1InitialScale;
			m_header.transform.localScale = m_headerInitialScale;
			m_explanation.transform.localScale = m_explanationInitialScale;
			PlayConstructionSequence();
		}
	}

	public void OnGainFocus()
	{
		// The OK button can only be clicked while the popup has focus, not during other popups.
		m_okButton.interactable = true;
	}

	public void OnLoseFocus()
	{
		m_okButton.interactable = false;
	}

	public bool AllowDismissal()
	{
		return true;
	}

	//Is the popup allowed to be shown
	public bool AllowShow()
	{
		return true;
	}

	//Popup dismissed 
	public void OnDismiss()
	{
		// The popup stays visible until the exit tween completes.
		PlayDestructionSequence(delegate()
		{
			gameObject.SetActive(false);
			AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(false);
			// For the Zappar flow this callback is the one that awards rewards, or it is empty
			// when the award was deferred.
			if(m_completionDelegate != null)
			{
				m_completionDelegate();
			}
		});
	
	}
	public bool HandleBackButtonPress()
	{
		// Reports the back press as not handled.
		return false;
	}
	#endregion
}
