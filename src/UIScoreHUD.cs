/*
 * Drives the in-level score multiplier display and the rank progress bar. Awake finds child
 * objects by name, hides the flash and god ray, starts an endless shake loop on the multiplier
 * root and starts a repeating fade-out of the multiplier. Start then subscribes to
 * LevelScoreSystem and ObjectiveSystem events, unless the current level is a social challenge. A
 * multiplier above 1 stops the fade and restyles the multiplier from an eight-entry scale and
 * colour table. A drop to 1 or below, or a completed room, restarts the fade. The tweens use
 * independent updates, so they ignore Time.timeScale.
 */
using System;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIScoreHUD : MonoBehaviour
{
	private const string k_flashObjectName = "Flash";
	private const string k_godrayName = "GodRay";
	private const float k_scaleDuration = 0.5f;
	private const float k_shakeStrength = 17f;
	private const float k_shakeDuration = 100f;
	private const int k_shakeVibrations = 30;

	private const string k_multiplierRootName = "MultiplierRoot";
	private const string k_multiplierTextName = "MultiplierText";
	private const int k_defaultUIDataKey = 2;
	private const float k_fadeOutValue = 0.03f;
	private const string k_fadeOutFunctionName = "FadeOutMultiplierUI";
	/// <summary>
	/// Roughly 1/60 s per tick. At 0.03 alpha per tick, a fully opaque element reaches zero or
	/// below after 34 ticks, about 0.57 s.
	/// </summary>
	private const float k_fadeOutRepeatRate = 0.016666668f;

	private GameObject m_multiplierRoot;
	private GodRay m_multiplierGodRay;
	private TMP_Text m_multiplierText;
	private Image[] m_multiplierImages;
	private Image m_flashImage;

	private Vector3 m_originalMultiplierRootScale;
	private float m_originalGodrayRotationSpeed;
    private Vector3 m_originalGodrayScale;
    private Tweener m_multiFlashFadeTweener;
    private bool m_multiplierRotationFlipflop;
	private UIRankProgressBar m_rankProgressBar;
	/// <summary>
	/// This is read only when a new shake tween is created, so a change applies from the next shake
	/// cycle.
	/// </summary>
	private float m_multiShakeStrengthScalar = 1f;
	/// <summary>
	/// Indexed by multiplier minus 2: x2 uses entry 0 (scale 1, blue) and x9 uses entry 7 (scale
	/// 2.2). Larger multipliers reuse the last entry. The scale multiplies the root size, the flash
	/// target size, the god ray size and spin, and the shake strength.
	/// </summary>
	private readonly MultiplierUIData[] m_multiplierUIArray = new MultiplierUIData[8]
    {
        new MultiplierUIData(1, new Color(0.192f, 0.51f, 0.953f, 1f)),
        new MultiplierUIData(1.1f, new Color(0.251f, 0.863f, 0.988f, 1f)),
        new MultiplierUIData(1.2f, new Color(0.4157f, 0.796f, 0.086f, 1f)),
        new MultiplierUIData(1.4f, new Color(0.886f, 0.831f, 0.076f, 1f)),
        new MultiplierUIData(1.6f, new Color(0.961f, 0.63f, 0.0196f, 1f)),
        new MultiplierUIData(1.8f, new Color(0.945f, 0.486f, 0f, 1f)),
        new MultiplierUIData(2f, new Color(0.918f, 0.141f, 0f, 1f)),
        new MultiplierUIData(2.2f, new Color(0.78f, 0.216f, 0.737f, 1f))
    };

	private void Awake()
	{
		m_multiplierRoot = GameObjectUtils.FindChildByName(gameObject, k_multiplierRootName).GetValueOrDefault(null);
		GameObject go = GameObjectUtils.FindChildByName(m_multiplierRoot.gameObject, k_multiplierTextName).GetValueOrDefault(null);
		m_multiplierText = go.GetComponent<TMP_Text>();

		GameObject flashGo = GameObjectUtils.FindChildByName(gameObject, k_flashObjectName).GetValueOrDefault(null);
        m_flashImage = flashGo.GetComponent<Image>();
        // The flash stays hidden at zero scale until a multiplier above 1 grows it.
        m_flashImage.rectTransform.localScale = Vector2.zero;

		GameObject godRayGo = GameObjectUtils.FindChildByName(gameObject, k_godrayName).GetValueOrDefault(null);
		m_multiplierGodRay = godRayGo.GetComponent<GodRay>();
		// Baseline god ray values are captured once, so each restyle scales from them rather than
		// compounding on the previous restyle.
		m_originalGodrayRotationSpeed = m_multiplierGodRay.m_rotationSpeed;
		m_originalGodrayScale = m_multiplierGodRay.transform.localScale;
        m_multiplierGodRay.gameObject.SetActive(false);
        m_multiplierGodRay.m_timeChannel = Time.Channel.APP;

		// Starts the self-repeating shake loop.
		ShakeMultiplier();
        // The fade starts straight away, so the multiplier fades out until the first multiplier
        // above 1 arrives.
        InvokeRepeating(k_fadeOutFunctionName, 0f, k_fadeOutRepeatRate);

		m_multiplierImages = m_multiplierRoot.GetComponentsInChildren<Image>();
		// Baseline root scale, which every restyle multiplies from.
		m_originalMultiplierRootScale = m_multiplierRoot.transform.localScale;
	}

	private void Start()
	{
		m_rankProgressBar = GetComponentInChildren<UIRankProgressBar>();
		CheckAndSetIsAvailable();
	}

	private void CheckAndSetIsAvailable()
	{
		// do not init progress bar here if in a social challenge level
		LevelsListSystem.LevelInfo lvl = AppSingleton<LevelsListSystem>.GetInstance().GetLevelInfoForLevelName(SceneLoadSystem.GetCurrentSceneName());
		// In a social challenge the bar is hidden and Init is skipped, so no score, multiplier or
		// room events are subscribed and the HUD keeps its Awake state.
		if (lvl.LevelType == LevelsListSystem.LevelType.SOCIAL_CHALLENGE_LEVEL)
		{
			m_rankProgressBar.gameObject.SetActive(false);
		}
		else
        {
			Init();
		}
	}
    
    private void Init()
    {
        // Only these handlers make the HUD react at runtime.
        SceneSingleton<LevelScoreSystem>.GetInstance().OnMultiplierChanged += OnMultiplierUpdated;
		SceneSingleton<LevelScoreSystem>.GetInstance().OnScoreChanged += OnScoreChanged;
		AppSingleton<ObjectiveSystem>.GetInstance().OnRoomComplete += OnRoomComplete;
    }

	private void OnScoreChanged(int in_oldScore, int in_newScore)
	{
		SetProgressBarScore();
	}

	public void SetProgressBarScore(bool in_forNextRoom = false)
    {
        // This does nothing when no UIRankProgressBar child was found. Otherwise it passes the
        // current score and the next-room flag through.
        if (m_rankProgressBar != null)
        {
            int score = SceneSingleton<LevelScoreSystem>.GetInstance().Score;
            m_rankProgressBar.SetRankProgress(score, in_forNextRoom);
        }
    }

	private void OnDestroy()
	{
		// Stops the fade ticks and kills tweens targeting this transform.
		CancelInvoke(k_fadeOutFunctionName);
		transform.DOKill(false);

		// The singletons are checked for null before unsubscribing, so teardown doesn't
		// dereference a missing instance.
		if (SceneSingleton<LevelScoreSystem>.GetInstance() != null)
		{
			SceneSingleton<LevelScoreSystem>.GetInstance().OnMultiplierChanged -= OnMultiplierUpdated;
        }

		if (AppSingleton<ObjectiveSystem>.GetInstance() != null)
        {
			AppSingleton<ObjectiveSystem>.GetInstance().OnRoomComplete -= OnRoomComplete;
		}
	}

	private void ShakeMultiplier()
	{
		// The shake runs on independent update. On completion it zeroes the text's local position
		// and starts a new shake with the current strength scalar, so it loops until its tween is
		// killed.
		m_multiplierRoot.gameObject.transform
			.DOShakePosition(k_shakeDuration, k_shakeStrength * m_multiShakeStrengthScalar, k_shakeVibrations, 90 ,false)
			.OnComplete(() =>
			{
				ResetMultiplierPos();
				ShakeMultiplier();
			})
			.SetUpdate(true);
	}

	private void ResetMultiplierPos()
	{
		m_multiplierText.gameObject.transform.localPosition = Vector3.zero;
	}

	private void OnMultiplierUpdated(int in_oldMultiplier, int in_newMultiplier)
	{
		// At x1 or lower the fade restarts, the god ray hides and the flash collapses to zero
		// scale.
		if (in_newMultiplier <= 1)
        {
            InvokeRepeating(k_fadeOutFunctionName, 0f, k_fadeOutRepeatRate);
			m_multiplierGodRay.gameObject.SetActive(false);
            m_flashImage.rectTransform.localScale = Vector2.zero;
        }
		else
        {
			// Stopping the fade lets the alpha restored below hold.
			CancelInvoke(k_fadeOutFunctionName);
			m_multiplierGodRay.gameObject.SetActive(true);
            StartCoroutine(Flash());
			SetMultiplierText(in_newMultiplier.ToString());
            // Example: x3 gives key 1, which is scale 1.1 and cyan. x10 gives key 8, which is out
            // of range and uses the last entry.
            int uiDataKey = in_newMultiplier - 2;
            if (uiDataKey >= m_multiplierUIArray.Length || uiDataKey < 0)
            {
                SetMultiplierAesthetic(m_multiplierUIArray[m_multiplierUIArray.Length - 1]);
            }
            else
            {
                SetMultiplierAesthetic(m_multiplierUIArray[uiDataKey]);
            }
		}
	}

	private void SetMultiplierText(string in_newMultiplier)
	{
		m_multiplierText.text = string.Format("x{0}", in_newMultiplier);
	}

	private void SetMultiplierAesthetic(MultiplierUIData in_uiData)
    {
		// Images are brought back to full alpha. The text alpha comes from the table colour, whose
		// alpha is 1.
		ShowMultiplierImages();
		m_multiplierText.color = in_uiData.textColor;
		m_multiplierRoot.transform.DOScale(m_originalMultiplierRootScale * in_uiData.scale, k_scaleDuration)
			.SetEase(Ease.OutQuart)
			.SetUpdate(true); //not used pausable Time Util - but need to update when resuming from pause menu

		// Earlier flash tweens are killed first, so quick consecutive increases restart the flash
		// from zero instead of two tweens competing.
		m_flashImage.rectTransform.DOKill(false);
		if (m_multiFlashFadeTweener != null)
        {
			m_multiFlashFadeTweener.Kill(false);
		}
		m_flashImage.rectTransform.localScale = Vector2.zero;
		m_flashImage.color = Color.white;
		// With scale 1.4, the flash grows to 3.5 times the root's baseline scale over 0.5 s while
		// fading from white to transparent.
		m_flashImage.rectTransform.DOScale((m_originalMultiplierRootScale * in_uiData.scale) * 2.5f, k_scaleDuration)
					.SetEase(Ease.OutQuart)
					.SetUpdate(true);
		m_multiFlashFadeTweener = m_flashImage.DOFade(0f, k_scaleDuration)
			.SetEase(Ease.Linear)
			.SetUpdate(true);

		// The base angles come from this HUD's transform. Only z is replaced, by a random tilt
		// between 10 and 20 degrees or between -20 and -10, alternating sign on each call.
		Vector3 eulerAngles = transform.eulerAngles;
        if (m_multiplierRotationFlipflop)
        {
            eulerAngles.z = UnityEngine.Random.Range(-20f, -10f);
        }
        else
        {
            eulerAngles.z = UnityEngine.Random.Range(10f, 20f);
        }
        m_multiplierRotationFlipflop = !m_multiplierRotationFlipflop; //alternate between solid negative and positive numbers
		m_multiplierRoot.transform.eulerAngles = eulerAngles;

		// With scale 2 the god ray spins at 5 times its original speed and is twice its original
		// size.
		m_multiplierGodRay.m_rotationSpeed = m_originalGodrayRotationSpeed * in_uiData.scale * 2.5f;
        m_multiplierGodRay.transform.localScale = m_originalGodrayScale * in_uiData.scale;

		// The new scalar takes effect when the current shake finishes and the next one is created.
		m_multiShakeStrengthScalar = in_uiData.scale;
	}
	
	private void ShowMultiplierImages()
	{
		for (int i = 0; i < m_multiplierImages.Length; i++)
		{
			var multipierImg = m_multiplierImages[i];
			// Only images below full alpha are touched. After fading, their alpha may be slightly
			// below zero.
			if (multipierImg.color.a != 1)
            {
				var tempColor = multipierImg.color;
				tempColor.a = 1;
				multipierImg.color = tempColor;
			}
		}
	}

    private IEnumerator Flash()
    {
        // The alpha is set to 1, then 0.5 on the next frame, then 0 on the frame after. The first
        // step runs inside the StartCoroutine call.
        Color flashImageColour = m_flashImage.color;
        flashImageColour.a = 1f;
        m_flashImage.color = flashImageColour;

        yield return null;

        flashImageColour.a = 0.5f;
        m_flashImage.color = flashImageColour;

        yield return null;

        flashImageColour.a = 0f;
        m_flashImage.color = flashImageColour;
    }

	/// <summary>
	/// Each tick lowers the text and every image by 0.03 alpha, but only while that element's alpha
	/// is above zero.
	/// </summary>
	public void FadeOutMultiplierUI()
	{
		bool fadedOut = true;
		if(m_multiplierText.color.a > 0)
        {
			Color col = m_multiplierText.color;
			col.a -= k_fadeOutValue;
			m_multiplierText.color = col;
			fadedOut = false;
		}

		for(int i = 0; i < m_multiplierImages.Length; i++)
        {
			var multipierImg = m_multiplierImages[i];
			if (multipierImg.color.a > 0)
            {
				var tempColor = multipierImg.color;
				tempColor.a -= k_fadeOutValue;
				multipierImg.color = tempColor;
				fadedOut = false;
			}
        }

        // Once the text and every image are at zero or below, the repeating invoke cancels itself.
        // Later calls to InvokeRepeating restart it.
        if (fadedOut)
		{
			CancelInvoke(k_fadeOutFunctionName);
		}
	}

	private void OnRoomComplete(int in_room)
    {
		// Completing a room restarts the fade whatever the current multiplier is.
		InvokeRepeating(k_fadeOutFunctionName, 0f, k_fadeOutRepeatRate);
	}
	
    /// <summary>
    /// One row of the multiplier table: a scale factor and the text colour.
    /// </summary>
    private struct MultiplierUIData
    {
        public MultiplierUIData(float in_scale, Color in_color)
        {
            scale = in_scale;
            textColor = in_color;
        }

        public float scale;
        public Color textColor;
    }
}
