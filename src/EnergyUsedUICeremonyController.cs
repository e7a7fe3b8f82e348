/*
 * Plays a short animation on an energy HUD bar when energy is spent. Start caches child objects by
 * path under this object, records the used-icon's starting colour, rotation and position, hides
 * the used-icon and flash, and stops the icon's gleam. PlayEnergyUseCeremony restores those
 * recorded values, shows the hidden parts and builds one DOTween sequence whose tweens mostly
 * start together; it relies on Start having run first.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class EnergyUsedUICeremonyController : MonoBehaviour
{
	private const string k_energyBarName = "EnergyHUDBar";
	private const string k_energyBarIconName = "MainBarBacking/Icon";
	private const string k_energyBarIconUsedName = "MainBarBacking/IconUsage";
	private const string k_energyBarFlashName = "MainBarBacking/Flash";
	private const string k_energyBarTextName = "MainBarBacking/MainBarText";
	private GameObject m_energyBar;
	private Transform m_energyBarText;
	private Transform m_energyBarIcon;
	private Transform m_energyBarIconUsed;
	private Color m_iconUsedStartColor;
	private Quaternion m_iconUsedStartRotation;
	private Vector2 m_iconUsedStartAnchorPos;
	private Transform m_energyUseFlash;
	private GleamAnimator m_gleamAnimator;

	// Use this for initialization
	void Start ()
	{
		m_energyBar = gameObject;
		m_energyBarText = m_energyBar.transform.FindChild(k_energyBarTextName);
		m_energyBarIcon = m_energyBar.transform.FindChild(k_energyBarIconName);
		m_energyBarIconUsed = m_energyBar.transform.FindChild(k_energyBarIconUsedName);
		Image startIconUsed = m_energyBarIconUsed.gameObject.GetComponent<Image>();
		m_iconUsedStartColor = startIconUsed.color;
		m_iconUsedStartRotation = startIconUsed.rectTransform.localRotation;
		m_iconUsedStartAnchorPos = startIconUsed.rectTransform.anchoredPosition;
		m_energyBarIconUsed.gameObject.SetActive(false);
		m_energyUseFlash = m_energyBar.transform.FindChild(k_energyBarFlashName);
		m_energyUseFlash.gameObject.SetActive(false);
		
		m_gleamAnimator = m_energyBarIcon.GetComponent<GleamAnimator>();
		m_gleamAnimator.Stop();
	}

	public void PlayEnergyUseCeremony(System.Action in_completionDelegate)
	{
		m_energyBarIconUsed.gameObject.SetActive(true);
		m_energyUseFlash.gameObject.SetActive(true);
		Image iconUsed = m_energyBarIconUsed.gameObject.GetComponent<Image>();
		Image flashIcon = m_energyUseFlash.gameObject.GetComponent<Image>();
		iconUsed.color = m_iconUsedStartColor;
		iconUsed.rectTransform.localRotation = m_iconUsedStartRotation;
		iconUsed.rectTransform.anchoredPosition = m_iconUsedStartAnchorPos;
		m_gleamAnimator.Play();
		
		Sequence usedCeremony = DOTween.Sequence();
		// Appended first, so this 0.8 s punch sets the sequence length that the later Insert calls
		// at time 0 run alongside; the punch is 1.1 times the current scale and the tween returns
		// to that scale.
		usedCeremony.Append(m_energyBarText.DOPunchScale(m_energyBarText.localScale * 1.1f, 0.8f, 4, 1f));
		
		usedCeremony.InsertCallback(0.0f, ()=>{
			AppSingleton<AudioSystem>.GetInstance().Play("EnergyUsed", 0f, 0);
		});
		
		usedCeremony.Insert(0.0f, m_energyBarIcon.DOPunchScale(m_energyBarIcon.localScale * 1.1f, 0.8f, 10, 1f));
		
		// The used-icon is faded, rotated and moved; it is put back to its start state above, so a
		// replay starts from the same state.
		usedCeremony.Insert(0.0f, iconUsed.DOFade(0.0f, 0.8f).SetEase(Ease.InSine));
		
		usedCeremony.Insert(0.0f, iconUsed.rectTransform.DOLocalRotate(new Vector3(0, 0, 32), 0.8f, RotateMode.Fast));

		usedCeremony.Insert(0.0f, iconUsed.rectTransform.DOAnchorPos(new Vector2(0, -90), 0.8f));
		
		usedCeremony.Insert(0.0f, flashIcon.DOFade(0.0f, 0.6f).SetEase(Ease.InSine));

		// The flash grows to 3.5x over 0.6 s while fading; on completion its scale, colour and
		// visibility are put back so the next ceremony starts from a white flash at normal size.
		usedCeremony.Insert(0.0f, m_energyUseFlash.DOScale(new Vector3(3.5f,3.5f,3.5f), 0.6f).OnComplete(()=>{
			m_energyUseFlash.localScale = Vector3.one;
			flashIcon.color = Color.white;
			m_energyUseFlash.gameObject.SetActive(false);
		}));
		
		if (in_completionDelegate != null)
		{
			// Appended after the 0.8 s tweens, so the caller is told at about 0.8 s, before the
			// gleam stops.
			usedCeremony.AppendCallback(()=>{in_completionDelegate();});
		}

		// Inserting at 3.6 s lengthens the sequence, so the gleam keeps playing about 2.8 s after
		// the visible effects end.
		usedCeremony.InsertCallback(3.6f, ()=>{
			m_gleamAnimator.Stop();
		});

	}

}
