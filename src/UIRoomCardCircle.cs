/*
 * Controls one room icon on the room card: a circle with inactive and active images, a bridge to
 * the next room, a tick and an explosion effect. Awake finds the child images and hides the
 * active, completed and effect visuals. UIRoomCard then positions the icon with Init and switches
 * its images as rooms progress. It also takes the tick and explosion tweens built here, which are
 * left paused.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UIRoomCardCircle : MonoBehaviour 
{
	private const string k_tickObject = "Tick";
    private const string k_explosionObject = "Explosion";
	private const string k_activeObject = "CircleActive";
	private const string k_inactiveObject = "CircleInactive";
	private const string k_activeBirdgeObject = "BridgeActive";
	private const string k_inactiveBridgeObject = "BridgeInactive";

	private const float k_tickScaleDuration = 0.5f;
    private const float k_tickPunchDuration = 1.2f;
    private const float k_markerScaleTweenDuration = 0.5f;

    private const float k_explosionTweenDuration = 0.4f;
    /// <summary>
    /// The fade takes the second half of the explosion, so both parts end at 0.4s.
    /// </summary>
    private const float k_explosionTweenFadeDuration = k_explosionTweenDuration * 0.5f;


	private Image m_tickImage;
    private GleamAnimator m_tickGleam;
	private Image m_circleActiveImage;
	private Image m_circleInactiveImage;
	private Image m_bridgeActiveImage;
	private Image m_bridgeInActiveImage;
    private Image m_explosionImage;

    private RectTransform m_rectTransform;
    
	private Vector3 m_avatarNodePosition;

	private bool m_isLastRoom = false;

	void Awake()
	{
        // Get components
		m_rectTransform = GetComponent<RectTransform>();

		m_tickImage = GameObjectUtils.FindChildByName(gameObject, k_tickObject).GetValue().GetComponent<Image>();
        m_tickImage.transform.localScale = Vector3.zero;
		m_tickImage.enabled = false;
        m_tickGleam = m_tickImage.GetComponent<GleamAnimator>();
        m_tickGleam.enabled = false;

		m_circleActiveImage = GameObjectUtils.FindChildByName(gameObject, k_activeObject).GetValue().GetComponent<Image>();
		m_circleActiveImage.enabled = false;

		m_circleInactiveImage = GameObjectUtils.FindChildByName(gameObject, k_inactiveObject).GetValue().GetComponent<Image>();

		m_bridgeActiveImage = GameObjectUtils.FindChildByName(gameObject, k_activeBirdgeObject).GetValue().GetComponent<Image>();
		m_bridgeActiveImage.enabled = false;

		m_bridgeInActiveImage = GameObjectUtils.FindChildByName(gameObject, k_inactiveBridgeObject).GetValue().GetComponent<Image>();

        m_explosionImage = GameObjectUtils.FindChildByName(gameObject, k_explosionObject).GetValue().GetComponent<Image>();
        m_explosionImage.transform.localScale = Vector3.zero;
	}

	public void Init(float in_xPosition)
	{
        m_rectTransform.anchoredPosition = new Vector3(in_xPosition, 0, m_rectTransform.position.z);
		// The avatar node is the icon's anchored position shifted by half its size on x, kept at
		// its anchored y. Example: x = -100 with a 40 by 40 icon gives (-80, 0).
		m_avatarNodePosition = m_rectTransform.anchoredPosition + (m_rectTransform.sizeDelta / 2);
		m_avatarNodePosition.y = m_rectTransform.anchoredPosition.y;
	}

    /// <summary>
    /// The tick starts at zero scale from Awake. This tween grows it to full size over 0.5s while
    /// punching it 75 units upward over 1.2s.
    /// </summary>
    public Sequence CreateTickTween()
    {
        Sequence tickSequence = DOTween.Sequence();
        Transform tickTransform = m_tickImage.transform;
        tickSequence.Insert(0.0f, tickTransform.DOScale(1.0f, k_tickScaleDuration));
        tickSequence.Insert(0.0f, tickTransform.DOPunchPosition((Vector3.up * 75) , k_tickPunchDuration, 10, 0.0f).SetEase(Ease.OutBack));

        tickSequence.Pause();

        
        return tickSequence;
    }

    public Sequence CreateExplosionTween()
    {
        Sequence explosionSequence = DOTween.Sequence();

        // On completion, the explosion's scale returns to zero and its colour to opaque white, so
        // the effect can be built and played again.
        explosionSequence.Insert(0.0f, m_explosionImage.transform.DOScale(Vector3.one, k_explosionTweenDuration).OnComplete(() => m_explosionImage.transform.localScale = Vector3.zero));
        explosionSequence.Insert(k_explosionTweenFadeDuration, m_explosionImage.DOFade(0.0f, k_explosionTweenFadeDuration).OnComplete(() => m_explosionImage.color = Color.white));
        explosionSequence.Pause();

        return explosionSequence;
    }


    /// <summary>
    /// A last room has no following room, so both bridge images are hidden.
    /// </summary>
    public void SetIsLastRoom(bool in_boolean)
	{
		m_isLastRoom = in_boolean;
		if(m_isLastRoom)
		{
			m_bridgeActiveImage.enabled = false;
			m_bridgeInActiveImage.enabled = false;
		}
	}

	/// <summary>
	/// The inactive bridge stays enabled under the active one.
	/// </summary>
	public void ActivateBridge()
	{
		m_bridgeActiveImage.enabled = true;
	}

	public void ActivateMarker()
	{
		m_circleActiveImage.enabled = true;
		m_circleInactiveImage.enabled = false;
	}

	/// <summary>
	/// Same image swap as ActivateMarker, with the active circle's scale also set to 1.
	/// </summary>
	public void ShowAsFirstRoom()
	{
        m_circleActiveImage.enabled = true;
		m_circleActiveImage.transform.localScale = Vector3.one;
		m_circleInactiveImage.enabled = false;
	}

	public void OnFocus()
	{
		m_circleActiveImage.enabled = true;
	}

	/// <summary>
	/// Marks the room done by showing the active circle at full scale and the tick with its gleam.
	/// The tick still sits at zero scale until its tween plays.
	/// </summary>
	public void OnObjectiveComplete()
	{
		m_circleActiveImage.enabled = true;
		m_circleActiveImage.transform.localScale = Vector3.one;
		m_circleInactiveImage.enabled = false;
		m_tickImage.enabled = true;
        m_tickGleam.enabled = true;
	}
	
	public Vector3 GetAvatarPosition()
	{
		return m_avatarNodePosition;
	}

}
