/*
 * Shows a popup announcing that pigs are unlocked, with staggered heartbeat scale animations.
 * Start registers the popup with PluginHandler, reads whether it has already been seen, finds its
 * child elements, builds their pulse settings and hides the panel at once. Through the popup
 * interface, AllowShow decides whether it may appear. OnShow activates the panel, pulses its
 * elements, stores the seen flag and pauses through PauseSystem. OnDismiss shrinks the panel away,
 * raises OnPanelDismissed and unpauses. While the panel is showing, Update pulses the unlocked
 * icon every second.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIPigsUnlocked : MonoBehaviour, IPopupInternal, IPopup
{
	/// <summary>
	/// Holds per-element pulse settings: the resting scale, two peak scales, a start delay and the
	/// duration of each of the four scale phases.
	/// </summary>
	private struct ElementPulseData
	{
		private Vector3 m_baseScale;

		private Vector3 m_firstPeakScale;

		private Vector3 m_secondPeakScale;

		private float m_startDelay;

		private float m_firstPeakTime;

		private float m_firstTroughTime;

		private float m_secondPeakTime;

		private float m_secondTroughTime;

		public ElementPulseData(Vector3 in_baseScale, Vector3 in_firstPeakScale, Vector3 in_secondPeakScale, float in_startDelay, float in_firstPeakTime, float in_firstTroughTime, float in_secondPeakTime, float in_secondTroughTime)
		{
			m_baseScale = in_baseScale;
			m_firstPeakScale = in_firstPeakScale;
			m_secondPeakScale = in_secondPeakScale;
			m_startDelay = in_startDelay;
			m_firstPeakTime = in_firstPeakTime;
			m_firstTroughTime = in_firstTroughTime;
			m_secondPeakTime = in_secondPeakTime;
			m_secondTroughTime = in_secondTroughTime;
		}

		public Vector3 GetBaseScale()
		{
			return m_baseScale;
		}

		public Vector3 GetFirstPeakScale()
		{
			return m_firstPeakScale;
		}

		public Vector3 GetSecondPeakScale()
		{
			return m_secondPeakScale;
		}

		public float GetStartDelay()
		{
			return m_startDelay;
		}

		public float GetFirstPeakTime()
		{
			return m_firstPeakTime;
		}

		public float GetFirstTroughTime()
		{
			return m_firstTroughTime;
		}

		public float GetSecondPeakTime()
		{
			return m_secondPeakTime;
		}

		public float GetSecondTroughTime()
		{
			return m_secondTroughTime;
		}
	}

	public delegate void PanelDismissed();

	private const float k_rootScaleDownTime = 0.1f;

	private const float k_itemTextDelay = 0.733f;

	private const float k_unlockedTextDelay = 0.8f;

	private const float k_unlockedItemDelay = 0.266f;

	private const float k_godRayDelay = 0.133f;

	private const float k_panelDelay = 0.166f;

	private const float k_itemPulseGap = 1f;

	private const float k_firstPeakTime = 0.2f;

	private const float k_firstTroughTime = 0.066f;

	private const float k_secondPeakTime = 0.033f;

	private const float k_secondTroughTime = 0.033f;

	private const string k_pigTextName = "PigsText";

	private const string k_unlockedTextName = "UnlockedText";

	private const string k_godRayObjName = "GodRay";

	private const string k_okButtonName = "OkayButton";

	private const string k_panelRootObjName = "Panel";

	private const string k_pigIconObjName = "PigIcon";

	private const string k_pigsUnlockedPopupID = "UIPigsUnlocked";

	/// <summary>
	/// Invoked at the end of each dismissal's shrink animation, including the one that Start
	/// triggers.
	/// </summary>
	public PanelDismissed OnPanelDismissed;

	/// <summary>
	/// Starts true so that the OnDismiss call in Start takes its hide branch.
	/// </summary>
	private bool m_isShowing = true;

	/// <summary>
	/// Loaded from storage; once it is true, AllowShow refuses.
	/// </summary>
	private bool m_panelShown;

	private float m_timeSinceLastItemPulse;

	private GameObject m_rootObj;

	private GameObject m_itemTextObj;

	private GameObject m_unlockedTextObj;

	private GameObject m_godRays;

	private GameObject m_okButton;

	private UISpriteSetter m_unlockedIconSpriteSetter;

	/// <summary>
	/// Keyed by transform. HeartbeatPulse indexes this directly, so only the six transforms added
	/// here can be pulsed.
	/// </summary>
	private Dictionary<Transform, ElementPulseData> m_uiElementPulseData = new Dictionary<Transform, ElementPulseData>();

	private void Start()
	{
		m_rootObj = base.gameObject;
		AppSingleton<PluginHandler>.GetInstance().OnPigsUnlockedPanelAvailable(this);
		m_panelShown = AppSingleton<MiscellaneousStorage>.GetInstance().GetHasSeenPigIslandUnlockedPanel();
		// PopulateElementPulseDataContainer reads the transform of each of these objects, so every
		// named child must exist.
		m_unlockedIconSpriteSetter = GameObjectUtils.FindChildByName(base.gameObject, "PigIcon").GetValue().GetComponent<UISpriteSetter>();
		m_itemTextObj = GameObjectUtils.FindChildByName(base.gameObject, "PigsText").GetValueOrDefault(null);
		m_unlockedTextObj = GameObjectUtils.FindChildByName(base.gameObject, "UnlockedText").GetValueOrDefault(null);
		m_godRays = GameObjectUtils.FindChildByName(base.gameObject, "GodRay").GetValueOrDefault(null);
		m_okButton = GameObjectUtils.FindChildByName(base.gameObject, "OkayButton").GetValueOrDefault(null);
		// The Okay button routes the dismissal through PopupManager instead of hiding the panel
		// itself.
		m_okButton.GetComponent<Button>().onClick.AddListener(delegate
		{
			SceneSingleton<PopupManager>.GetInstance().DismissPopup(this);
		});
		PopulateElementPulseDataContainer();
		// Hides the panel at startup: the root shrinks to zero and is then deactivated.
		OnDismiss();
	}

	private void PopulateElementPulseDataContainer()
	{
		// Clearing first keeps a repeated call from failing on duplicate keys in Dictionary.Add.
		m_uiElementPulseData.Clear();
		// The root pulses subtly, from 1 to 1.02 to 1 to 1.01 to 1, after 0.166 s. The two text
		// entries below use the largest peaks, 1.848 and 1.336.
		m_uiElementPulseData.Add(m_rootObj.transform, new ElementPulseData(Vector3.one, Vector3.one * 1.02f, Vector3.one * 1.01f, k_panelDelay, k_firstPeakTime, k_firstTroughTime, k_secondPeakTime, k_secondTroughTime));
		m_uiElementPulseData.Add(m_unlockedIconSpriteSetter.transform, new ElementPulseData(Vector3.one, Vector3.one * 1.35f, Vector3.one * 1.12f, k_panelDelay, k_firstPeakTime, k_firstTroughTime, k_secondPeakTime, k_secondTroughTime));
		m_uiElementPulseData.Add(m_itemTextObj.transform, new ElementPulseData(Vector3.one, Vector3.one * 1.848f, Vector3.one * 1.336f, k_itemTextDelay, k_firstPeakTime, k_firstTroughTime, k_secondPeakTime, k_secondTroughTime));
		m_uiElementPulseData.Add(m_unlockedTextObj.transform, new ElementPulseData(Vector3.one, Vector3.one * 1.848f, Vector3.one * 1.336f, k_unlockedTextDelay, k_firstPeakTime, k_firstTroughTime, k_secondPeakTime, k_secondTroughTime));
		m_uiElementPulseData.Add(m_godRays.transform, new ElementPulseData(Vector3.one, Vector3.one * 1.35f, Vector3.one * 1.12f, k_godRayDelay, k_firstPeakTime, k_firstTroughTime, k_secondPeakTime, k_secondTroughTime));
		m_uiElementPulseData.Add(m_okButton.transform, new ElementPulseData(Vector3.one, Vector3.one * 1.35f, Vector3.one * 1.12f, k_unlockedTextDelay, k_firstPeakTime, k_firstTroughTime, k_secondPeakTime, k_secondTroughTime));
	}

	private void Update()
	{
		if (m_isShowing)
		{
			m_timeSinceLastItemPulse += Time.getDeltaTime(Time.Channel.APP);
			// Once a second of app time has passed, the icon pulses and the timer resets to zero,
			// dropping any excess time.
			if (m_timeSinceLastItemPulse >= 1f)
			{
				m_timeSinceLastItemPulse = 0f;
				HeartbeatPulse(m_unlockedIconSpriteSetter.transform);
			}
		}
	}

	private void HeartbeatPulse(Transform in_objTransform)
	{
		ElementPulseData elementPulseData = m_uiElementPulseData[in_objTransform];
		// Each phase starts from the previous phase's OnComplete. After the delay, the element
		// reaches its first peak in 0.2 s, returns to base in 0.066 s, then reaches the second
		// peak and returns in 0.033 s each, 0.332 s in all. Independent update makes these tweens
		// ignore Unity's time scale.
		in_objTransform.DOScale(elementPulseData.GetFirstPeakScale(), elementPulseData.GetFirstPeakTime()).SetDelay(elementPulseData.GetStartDelay()).SetEase(Ease.OutSine)
			.SetUpdate(isIndependentUpdate: true)
			.OnComplete(delegate
			{
				in_objTransform.DOScale(elementPulseData.GetBaseScale(), elementPulseData.GetFirstTroughTime()).SetEase(Ease.InSine).SetUpdate(isIndependentUpdate: true)
					.OnComplete(delegate
					{
						in_objTransform.DOScale(elementPulseData.GetSecondPeakScale(), elementPulseData.GetSecondPeakTime()).SetEase(Ease.OutSine).SetUpdate(isIndependentUpdate: true)
							.OnComplete(delegate
							{
								in_objTransform.DOScale(elementPulseData.GetBaseScale(), elementPulseData.GetSecondTroughTime()).SetEase(Ease.InSine).SetUpdate(isIndependentUpdate: true);
							});
					});
			});
	}

	private void ShowPanel()
	{
		m_isShowing = true;
		m_rootObj.SetActive(true);
		// The icon is not pulsed here; Update pulses it after each second.
		HeartbeatPulse(m_rootObj.transform);
		HeartbeatPulse(m_godRays.transform);
		HeartbeatPulse(m_itemTextObj.transform);
		HeartbeatPulse(m_unlockedTextObj.transform);
		HeartbeatPulse(m_okButton.transform);
		m_panelShown = true;
		AppSingleton<MiscellaneousStorage>.GetInstance().SetHasSeenPigsIslandUnlockedPanel(in_seen: true);
		// Pauses only when a PauseSystem exists and is not already paused.
		if (SceneSingleton<PauseSystem>.GetInstance() != null && !SceneSingleton<PauseSystem>.GetInstance().IsPaused())
		{
			SceneSingleton<PauseSystem>.GetInstance().Pause();
		}
	}

	public bool AllowDismissal()
	{
		return true;
	}

	/// <summary>
	/// Refuses while the panel is showing or once it has been seen. In a LEVEL scene it needs both
	/// managers present, a cutscene state that pauses for backgrounding and a visible pause button;
	/// any other scene allows it.
	/// </summary>
	public bool AllowShow()
	{
		if (m_isShowing || m_panelShown)
		{
			return false;
		}
		if (AppSingleton<SceneLoadSystem>.GetInstance().GetCurrentSceneType() == SceneLoadSystem.Scenes.LEVEL)
		{
			if (SceneSingleton<CutsceneManager>.GetInstance() != null && SceneSingleton<PauseUIController>.GetInstance() != null && SceneSingleton<CutsceneManager>.GetInstance().ShouldPauseForApplicationBackgrounding() && SceneSingleton<PauseUIController>.GetInstance().IsButtonVisible())
			{
				return true;
			}
		}
		else
		{
			return true;
		}
		return false;
	}

	public void OnShow()
	{
		ShowPanel();
	}

	/// <summary>
	/// Focus changes toggle whether the Okay button responds to clicks.
	/// </summary>
	public void OnGainFocus()
	{
		m_okButton.GetComponent<Button>().interactable = true;
	}

	public void OnLoseFocus()
	{
		m_okButton.GetComponent<Button>().interactable = false;
	}

	public void OnDismiss()
	{
		if (m_isShowing)
		{
			// Shrinks the root in 0.1 s. The completion then zeroes the other elements, so the
			// next ShowPanel grows each of them from 0 up through its peaks to 1.
			m_rootObj.transform.DOScale(Vector3.zero, 0.1f).SetUpdate(isIndependentUpdate: true).OnComplete(delegate
			{
				m_itemTextObj.transform.localScale = Vector3.zero;
				m_unlockedTextObj.transform.localScale = Vector3.zero;
				m_godRays.transform.localScale = Vector3.zero;
				m_okButton.transform.localScale = Vector3.zero;
				if (OnPanelDismissed != null)
				{
					OnPanelDismissed();
				}
				m_timeSinceLastItemPulse = 0f;
				m_rootObj.SetActive(false);
				// Unpauses only when a PauseSystem exists and is currently paused.
				if (SceneSingleton<PauseSystem>.GetInstance() != null && SceneSingleton<PauseSystem>.GetInstance().IsPaused())
				{
					SceneSingleton<PauseSystem>.GetInstance().Unpause();
				}
			});
			// Cleared before the shrink ends, so Update stops pulsing the icon at once and a
			// second OnDismiss during the shrink does nothing.
			m_isShowing = false;
		}
	}

	/// <summary>
	/// Back presses are not handled here; this always returns false.
	/// </summary>
	public bool HandleBackButtonPress()
	{
		return false;
	}
}
