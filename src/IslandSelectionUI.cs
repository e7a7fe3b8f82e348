/*
 * Controls the island-selection continue button, which slides in from an off-screen offset with a
 * DOTween tween and snaps back when hidden. ShowMapButton is called by
 * IslandSelectionSystem.SetLockout, and GoToMap sends the button press back to that system.
 */
using UnityEngine;
using DG.Tweening;

public class IslandSelectionUI : MonoBehaviour
{
	private const float k_mapButtonTweenTime = 0.3f;
	private const string k_mapButtonName = "ContinueButton";
	private const string k_tutorialButtonName = "TutorialButton";

	private const float k_mapButtonOffset = 150.0f;
	private RectTransform m_mapButton;
	private GameObject m_tutorialButton;
	private Tween m_mapButtonTween;

	private void Awake()
	{
		m_mapButton = GameObjectUtils.FindComponentFromChildObject<RectTransform>(this.gameObject, k_mapButtonName).GetValueOrDefault();
		// Starts the button 150 units off to the side; ShowMapButton slides it to x 0.
		m_mapButton.anchoredPosition = new Vector2(k_mapButtonOffset, m_mapButton.anchoredPosition.y);

		m_tutorialButton = GameObjectUtils.FindChildByName(this.gameObject, k_tutorialButtonName).GetValueOrDefault();
	}

	private void Start()
	{
		m_tutorialButton.SetActive(!AppSingleton<DigimarcStateSystem>.GetInstance().IsDigimarcContentUnlocked());
	}

	public void ShowMapButton(bool in_show, bool in_withAttentionSeeker = false)
	{
		if (in_show)
		{
			// While a slide-in is running, another show call does not start a second tween. The
			// OnComplete callback clears the reference so a later show can start one.
			if (m_mapButtonTween == null)
			{
				// The second argument to SetUpdate makes the tween ignore Time.timeScale, so it
				// still plays when the game is paused.
				m_mapButtonTween = m_mapButton.DOAnchorPosX(0.0f, k_mapButtonTweenTime).SetUpdate(UpdateType.Normal, true).SetEase(Ease.OutBack).OnComplete(
					() =>
					{
						m_mapButtonTween = null;
					});
			}

			// The attention component is added only once, even if show is called repeatedly.
			if(in_withAttentionSeeker && m_mapButton.GetComponent<UIAttentionSeeker>() == null)
			{
				m_mapButton.gameObject.AddComponent<UIAttentionSeeker>();
			}
		}
		else
		{
			// Kills any slide in progress before moving the button back off screen, so the tween
			// cannot pull it back into view.
			if (m_mapButtonTween != null)
			{
				m_mapButtonTween.Kill();
				m_mapButtonTween = null;
			}
			m_mapButton.anchoredPosition = new Vector3(k_mapButtonOffset, m_mapButton.anchoredPosition.y);
		}
	}

	public void GoToMap()
	{
		SceneSingleton<IslandSelectionSystem>.GetInstance().OnToMapPressed();
		AppSingleton<AudioSystem>.GetInstance().Play("Select");
	}
}
