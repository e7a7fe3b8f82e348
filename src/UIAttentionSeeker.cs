/*
 * Makes a UI object draw attention by pulsing its own scale on a sine wave and flashing a gleam
 * child at random spots inside a configurable box. Awake instantiates a gleam prefab, loaded once
 * into a static, under this object. Start sizes the gleam from the rect width, resets everything
 * with Stop, and optionally calls Play. While playing, Update drives the scale pulse and a gleam
 * cycle that alternates half-second cooldown and gleaming phases. Play captures the current scale
 * as the base; Stop restores that base and hides the gleam; OnDestroy removes the gleam object.
 */
using UnityEngine;
using UnityEngine.UI;


// this is a component that can be attached to any sprite/UI object
// to add a little shimmer to it and make it seem like it's drawing attention to itself
public class UIAttentionSeeker : MonoBehaviour {


	private enum GleamState
	{
		GLEAMING,
		COOLDOWN
	}


	/// <summary>
	/// These four fractions of this object's rect bound the random anchor point chosen for each
	/// gleam.
	/// </summary>
	[Range(0.0f,1.0f)]
	[Tooltip("Sets the min x border for the box in which the gleam appears")]
	public float m_gleamMinXPercentage = 0.0f;
	[Range(0.0f,1.0f)]
	[Tooltip("Sets the max x border for the box in which the gleam appears")]
	public float m_gleamMaxXPercentage = 1.0f;

	[Range(0.0f,1.0f)]
	[Tooltip("Sets the min y border for the box in which the gleam appears")]
	public float m_gleamMinYPercentage = 0.0f;
	[Range(0.0f,1.0f)]
	[Tooltip("Sets the max y border for the box in which the gleam appears")]
	public float m_gleamMaxYPercentage = 1.0f;



	/// <summary>
	/// When false, Start leaves the animation stopped until Play is called.
	/// </summary>
	[Tooltip("Whether the animation should scale automatically")]
	public bool m_playAutomatically = true;

	private Vector3 m_uiInitialScale;
	/// <summary>
	/// Set to 5% of the base scale, so the pulse swings between 95% and 105% of it.
	/// </summary>
	private Vector3 m_uiScaleDelta;
	private Vector3 m_uiCurrentScale;

	private Vector3 m_gleamCurrentScale;
	private Vector3 m_gleamCurrentPos;

	/// <summary>
	/// Gleam side length as a fraction of this object's rect width; for example, a width of 200
	/// gives an 80 by 80 gleam.
	/// </summary>
	private const float k_screenWidthRatioGleamSize = 0.4f;
	private const float k_scaleFraction = 0.05f;
	/// <summary>
	/// One full sine cycle of the scale pulse takes two seconds.
	/// </summary>
	private const float k_uiScalePeriod = 2.0f;
	private const float k_gleamLifetime = 0.5f;
	private const float k_gleamCooldown = 0.5f;

	private float m_currentScaleTime = 0.0f;
	private float m_currentGleamTime = k_gleamCooldown;

	private GleamState m_gleamState = GleamState.COOLDOWN;

	private bool m_isPlaying;

	private RectTransform m_gleamTransform;
	private Image m_gleamRenderer;


	/// <summary>
	/// Static so the prefab is loaded once for every instance, while each instance still
	/// instantiates its own copy.
	/// </summary>
	private static GameObject s_gleamPrefab;
	





	private void Awake()
	{
		if (s_gleamPrefab == null)
		{
			s_gleamPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>("UIGleam", ".prefab");
		}

		GameObject gleamObj = Instantiate(s_gleamPrefab);
		m_gleamTransform = gleamObj.GetComponent<RectTransform>();
		// Parented to this object so the anchors chosen in UpdateGleams are fractions of this
		// object's rect.
		m_gleamTransform.SetParent(gameObject.transform);

		
		m_gleamRenderer = gleamObj.GetComponent<Image>();
	}

	// Use this for initialization
	void Start () 
	{

		Canvas parentCanvas = this.GetComponentInParent<Canvas>();
		RectTransform myRect = this.GetComponentInParent<RectTransform>();
         // Width is used for both sides, so the gleam is always square.
         m_gleamTransform.sizeDelta = new Vector2 (myRect.rect.width * k_screenWidthRatioGleamSize, myRect.rect.width * k_screenWidthRatioGleamSize);
		// m_isPlaying is still false here, so Stop zeroes the gleam and timers without touching
		// this object's scale.
		Stop();

		if (m_playAutomatically)
		{
			Play();
		}
	}
	
	/// <summary>
	/// Starts the animation
	/// </summary>
	public void Play()
	{
		// The base is whatever localScale is at the time of the call.
		m_uiCurrentScale = this.transform.localScale;
		m_uiInitialScale = m_uiCurrentScale;
		m_uiScaleDelta = m_uiCurrentScale * k_scaleFraction;


		if (m_gleamRenderer != null)
		{
			m_gleamRenderer.enabled = true;
		}

		m_isPlaying = true;
	}

	/// <summary>
	/// Stops the animation
	/// </summary>
	public void Stop()
	{
		if (m_gleamTransform != null)
		{
			m_gleamTransform.localPosition = Vector3.zero;
			// Zero scale keeps the gleam invisible until a gleaming phase scales it up.
			m_gleamTransform.localScale = Vector3.zero;
			m_gleamTransform.anchoredPosition = (Vector2.zero);
			m_gleamTransform.localRotation = Quaternion.identity;
		}

		m_gleamState = GleamState.COOLDOWN;
		m_currentGleamTime = 0;
		m_currentScaleTime = 0;
		// The object's own transform is restored to the base scale captured in Play.
		if (m_isPlaying)
		{
			this.transform.localScale = m_uiInitialScale;
		}
		m_uiCurrentScale = Vector3.one;

		if (m_gleamRenderer != null)
		{
			m_gleamRenderer.enabled = false;
		}
		
		m_isPlaying = false;
	}

	void Update()
	{

		if (m_isPlaying == true)
		{
			UpdateScale();
			UpdateGleams();
		}

	}


	private void UpdateScale()
	{
		// Time is read from the APP channel.
		m_currentScaleTime += Time.getDeltaTime(Time.Channel.APP);

		// The timer wraps to 0 instead of subtracting the period, so any overshoot past two
		// seconds is dropped.
		if (m_currentScaleTime >= k_uiScalePeriod)
		{
			m_currentScaleTime = 0.0f;
		}

		
		float timeInCycle = m_currentScaleTime / k_uiScalePeriod;

		//continous sine wave scale
		float newScaleVal = Mathf.Sin(timeInCycle*Mathf.PI*2.0f);



		// With base 1 and delta 0.05: at 0.5s timeInCycle is 0.25, sin is 1, and the scale is
		// 1.05; at 1.5s it is 0.95. The z scale is left alone.
		m_uiCurrentScale.x = m_uiInitialScale.x + (m_uiScaleDelta.x * newScaleVal);
		m_uiCurrentScale.y = m_uiInitialScale.y + (m_uiScaleDelta.y * newScaleVal);



		this.transform.localScale = m_uiCurrentScale;

	}


	
	private void UpdateGleams()
	{

		m_currentGleamTime += Time.getDeltaTime(Time.Channel.APP);
		switch(m_gleamState)
		{

            case GleamState.COOLDOWN:
                {
                    // After 0.5s of cooldown the gleam starts. Cooldown never changes the gleam
                    // scale, so it stays at the zero set on the last gleaming frame.
                    if(m_currentGleamTime >= k_gleamCooldown)
                {
                    m_currentGleamTime = 0.0f;
                    m_gleamState = GleamState.GLEAMING;
                }
                }
                break;

            case GleamState.GLEAMING:
                {
                    if(m_currentGleamTime >= k_gleamLifetime)
                    {
                    //reset the gleam count to 0
                    m_currentGleamTime = 0.0f;
                    m_gleamState = GleamState.COOLDOWN;


                    // find a point on this renderer for the gleam to spawn
                    m_gleamCurrentPos.x = Random.Range(m_gleamMinXPercentage, m_gleamMaxXPercentage);
                    m_gleamCurrentPos.y = Random.Range(m_gleamMinYPercentage, m_gleamMaxYPercentage);

                    // Equal anchorMin and anchorMax pin the gleam to one point; for example, (0.5,
                    // 0.5) places it at the centre of this rect.
                    m_gleamTransform.anchorMax = m_gleamCurrentPos;
                    m_gleamTransform.anchorMin = m_gleamCurrentPos;

                }

                //update scale
                float timeInCycle = m_currentGleamTime / k_gleamLifetime;

                // Half a sine wave: 0 at the start, 1 at 0.25s, back to 0 at 0.5s. On the frame
                // the gleam ends, the timer is already 0, which leaves the scale at 0.
                float newScaleVal = Mathf.Sin(timeInCycle*Mathf.PI);

                m_gleamCurrentScale.x = newScaleVal;
                m_gleamCurrentScale.y = newScaleVal;
                m_gleamCurrentScale.z = 1.0f;

                m_gleamTransform.localScale = m_gleamCurrentScale;
            }
            break;
        }

    }

	void OnDestroy()
	{
		if (m_gleamTransform != null)
		{
			// The gleam was instantiated separately, so it is removed here, including when only
			// this component is destroyed.
			Destroy(m_gleamTransform.gameObject);
		}
	}
}
