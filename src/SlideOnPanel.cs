using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Notification panel that slides in from the left, pulses or does a jagged scale while ON, then
/// slides out to the right; it only moves once ShowPanel is called, as it starts in OFF.
/// </summary>
public class SlideOnPanel:MonoBehaviour
{
	[HideInInspector]
	public const float k_totalAnimTime = 1.0f + 0.85f;							// Total animation time
	[HideInInspector]
	public const float k_totalJaggedAnimTime = 1.1f;						// Total jagged animation time

	const string k_panelFGName = "FGPanel";
	const string k_birdImageName = "IntermediateTransform/FGPanel/Bird";
	
	const float k_pulseTime = 1.25f;											// Pulse Time -> Pulse Frequency
	const float k_transitionTime = 0.3f;										// Transition Time
	const float k_maxScale = 1.3f;												// Max Pulse scaling
	const float k_minScale = 1.0f;												// Min Pulse Scaling
	const float k_jaggedScaleTime = 0.8f;										// Time for Jagged pulse
	/// <summary>
	/// With an 0.8 s jagged time, about 0.62 s is spent wobbling and growing and the remaining 0.18
	/// s shrinking.
	/// </summary>
	const float k_jaggedOutRatio = 0.773f;										// Ratio of JaggedScale time spent Scaling up and down. 
	const float k_jaggedOutInitScale = 1.8f;									// Scale of FG beforing scaling out

	private enum States
	{	TRANSITION_IN=0,
		ON,
		TRANSITION_OUT,
		OFF
	}
	
	public bool	m_autoDismiss = true;							// Automatically Dismiss
	public bool m_showPulse = true;								// Show pulse, or show static image
	public bool m_jaggedScale = false;								// Show jagged scale animation

	private readonly Color		k_visibleColour = Color.white;	// Color of our images when on screen
	private readonly Color		k_invisibleColour = new Color(1.0f,1.0f,1.0f,0.0f);	// Color of our images when off screen
	
	private float				m_lerpTime			= 1.0f;			// Timer
	private States 				m_state				= States.OFF;

	private Image				m_imageFG					= null;			
	private Image				m_birdIcon					= null;			

	
	private Vector3 			m_transitionStartPos;					// Start position, used to set a nice ease in animation.
	private Vector3 			m_transitionEndPos;						// End position
	private Vector3				m_translationVec;						// translation vector for animation

	private float				m_yOffsetFrac		= 0.0f;
	private RectTransform		m_rectTransform		= null;			// RectTransform component of the panel we are looking after.

	private void Start()
	{

		// Get some useful components and variables
		m_rectTransform  = transform as RectTransform;
		// Start assumes the FGPanel child exists; the other methods use m_imageFG without a null
		// check.
		Maybe<Image> fgMaybe = GameObjectUtils.FindComponentFromChildObject<Image>(gameObject, k_panelFGName);
		m_imageFG = fgMaybe.GetValue();
		
		var bird = gameObject.transform.FindChild(k_birdImageName);
		if (bird != null) {
			m_birdIcon = (Image)bird.GetComponent (typeof(Image)); 
		}
		
		float width = m_rectTransform.rect.width;
		float height = m_rectTransform.rect.height * m_yOffsetFrac;


		// Park the foreground just past the right edge (half the panel width plus half its own
		// width) so it begins hidden.
		m_imageFG.transform.localPosition = new Vector3( width / 2.0f + m_imageFG.rectTransform.rect.width / 2.0f	// Set the FG Panel image off the bottom of the screen
													   , height										// Center over the shadow
													   , 0.0f
													   );
	}

	private void Update()
	{
		switch(m_state)
		{
		case States.TRANSITION_IN :

			// Animate in. Increment timer and perform lerp
			m_lerpTime += Time.getDeltaTime(Time.Channel.APP);
			// The timer is clamped so the easing never overshoots its end time, and the test below
			// reaches exactly k_transitionTime.
			m_lerpTime = Mathf.Min( m_lerpTime, k_transitionTime);

			// Setup movement vector
			m_translationVec.x = EasingUtils.BackEaseOut( m_transitionStartPos.x, m_transitionEndPos.x, m_lerpTime, k_transitionTime, 1.70158f );
			m_translationVec.y = EasingUtils.BackEaseOut( m_transitionStartPos.y, m_transitionEndPos.y, m_lerpTime, k_transitionTime, 1.70158f );							;
			m_translationVec.z = EasingUtils.BackEaseOut( m_transitionStartPos.z, m_transitionEndPos.z, m_lerpTime, k_transitionTime, 1.70158f );

			// Animate it
			m_imageFG.transform.localPosition =  m_translationVec;

			// Check if the transition is complete
			if (m_lerpTime >= k_transitionTime)
			{
				ChangeState(States.ON);
			}

			break;
			
		case States.TRANSITION_OUT :

			// Animate out. Increment timer and perform lerp
			m_lerpTime += Time.getDeltaTime(Time.Channel.APP);
			m_lerpTime = Mathf.Min( m_lerpTime, k_transitionTime);
			
			// Setup movement vector
			m_translationVec.x = EasingUtils.BackEaseIn( m_transitionStartPos.x, m_transitionEndPos.x, m_lerpTime, k_transitionTime, 1.70158f );
			m_translationVec.y = EasingUtils.BackEaseIn( m_transitionStartPos.y, m_transitionEndPos.y, m_lerpTime, k_transitionTime, 1.70158f );							;
			m_translationVec.z = EasingUtils.BackEaseIn( m_transitionStartPos.z, m_transitionEndPos.z, m_lerpTime, k_transitionTime, 1.70158f );
			
			// Animate it
			m_imageFG.transform.localPosition =  m_translationVec;

			if (m_lerpTime >= k_transitionTime)
			{
				ChangeState(States.OFF);
			}
		
			break;

		case States.ON :

			// Animate the foreground
			AnimateMoveBacking();

			// The ON hold lasts as long as the active animation: 0.8 s for the jagged scale,
			// otherwise the 1.25 s pulse time.
			float waitTime = m_jaggedScale? k_jaggedScaleTime : k_pulseTime;
			// Increment timer
			m_lerpTime += Time.getDeltaTime(Time.Channel.APP);
			m_lerpTime = Mathf.Min( m_lerpTime, waitTime);
			
			// See if the pulse is complete 
			if (m_lerpTime >= waitTime && m_autoDismiss)
			{
				ChangeState(States.TRANSITION_OUT);
			}

			break;
			
		case States.OFF :
			break;
		}
	}
	
	// Animate the foreground, Scale up and down
	private void AnimateMoveBacking()
	{
		if(m_showPulse)
		{
			// Three half-waves over the pulse time; negative sine values push Lerp below zero,
			// which Unity clamps to the minimum scale.
			float sin = Mathf.Sin( (m_lerpTime/ k_pulseTime) * Mathf.PI*3.0f);	// This defines how frequently the thing pulses
			float lerp = Mathf.Lerp(k_minScale, k_maxScale, sin);				// Calculate the sinic position.
			m_imageFG.rectTransform.localScale = Vector3.one * lerp;			// Animate it.
		}
		else if(m_jaggedScale)
		{
			// Scale up animation
			float animRatio = m_lerpTime / k_jaggedScaleTime;
			if(animRatio>1)
				animRatio = 1;
			
			float curScale = 0;
			if(animRatio <  k_jaggedOutRatio)
			{
				// Eight full wobbles across the whole cycle, the amplitude squeezed to 0.75..1.0
				// and then raised by up to 0.5 as the ratio grows.
				curScale = Mathf.Sin( (animRatio) * Mathf.PI*2.0f*8) * 0.5f + 1;	// Sin wave
				curScale = curScale*0.25f + 0.75f;									// Scale bounds
				curScale += animRatio*0.5f;											// Scale increasing animation
			}
			else
			{
				// Scale out animation
				float curAnimRatio = (animRatio - k_jaggedOutRatio) /  (1-k_jaggedOutRatio);
				// Holding the shrink back by k_transitionTime of normalised progress delays the
				// start of the scale-out.
				curAnimRatio = Mathf.Max(curAnimRatio - k_transitionTime, 0);		// Shrink slower
				curScale = k_jaggedOutInitScale - (curAnimRatio * k_jaggedOutInitScale);									// Scale decreasing animation
				
				// At the end the scale is forced to zero, so no leftover size remains once the
				// cycle finishes.
				if(curScale < 0 || animRatio == 1)
					curScale = 0;
			}
			m_imageFG.rectTransform.localScale = Vector3.one * curScale;			// Animate it.
		}
	}

	// Handle any Transitioning between the various states.
	private void ChangeState(States in_state)
	{
		switch(in_state)
		{
		case States.TRANSITION_IN :
			// Use a cool ease in to smoothly set everything up.
			
			// Setup vectors for animation.
			float width = m_rectTransform.rect.width;
			float height = m_rectTransform.rect.height * m_yOffsetFrac;

			// Entry starts just past the left edge; exit in TRANSITION_OUT goes to the right edge,
			// so the panel crosses the screen.
			m_transitionStartPos = new Vector3( -width/ 2.0f - m_imageFG.rectTransform.rect.width / 2.0f			// Set the FG Panel image off the bottom of the screen
												  ,height										// Center over the shadow
												  , 0.0f);
			m_transitionEndPos = Vector3.up *height;											// Middle bottom of FG.
			m_imageFG.transform.localPosition = m_transitionStartPos;				// Set it to the animation start pos.

			if(m_showPulse)
				m_imageFG.transform.localScale = Vector3.one;						// Set the initial pulsing scale.
			else if(m_jaggedScale)
				m_imageFG.transform.localScale = Vector3.one;

			// The jagged variant hides both images during the slides and shows them only while ON.
			if(m_jaggedScale && m_birdIcon != null){
				m_birdIcon.color = k_invisibleColour;
				m_imageFG.color = k_invisibleColour;
			}
			break;
			
		case States.ON :
			if(m_jaggedScale && m_birdIcon != null){
				m_birdIcon.color = k_visibleColour;
				m_imageFG.color = k_visibleColour;
			}
			break;
		case States.TRANSITION_OUT :
			width = m_rectTransform.rect.width;
			height = m_rectTransform.rect.height * m_yOffsetFrac;
			// Remember the last position
			m_transitionStartPos = m_imageFG.transform.localPosition ;
			m_transitionEndPos = new Vector3( width / 2.0f + m_imageFG.rectTransform.rect.width / 2.0f	// Set the FG Panel image off the bottom of the screen
											, height										// Center over the shadow
											, 0.0f
											);					
			
			if(m_jaggedScale && m_birdIcon != null){
				m_birdIcon.color = k_invisibleColour;
				m_imageFG.color = k_invisibleColour;
			}
			break;

		case States.OFF :

			width = m_rectTransform.rect.width;
			height = m_rectTransform.rect.height * m_yOffsetFrac;

			// Move off the FG panel off the screen
			m_imageFG.transform.localPosition = new Vector3( width / 2.0f + m_imageFG.rectTransform.rect.width / 2.0f	// Set the FG Panel image off the bottom of the screen
															, height										// Center over the shadow
															, 0.0f
															);					
			break;
	
		}

		// Setup variables for animation
		m_lerpTime = 0.0f;
		m_state = in_state;
	}

	/// <summary>
	/// in_yOffsetFrac is a fraction of the panel height, e.g. 0.25 on a 400-unit-high panel gives a
	/// y of 100.
	/// </summary>
	public void ShowPanel(float in_yOffsetFrac)
	{
		m_yOffsetFrac = in_yOffsetFrac;
		ChangeState(States.TRANSITION_IN);

		// Reset the angle after the location changes, as rotating the phone breaks it.
		m_imageFG.transform.localEulerAngles = Vector3.zero;
	}

	public void HidePanel()
	{
		ChangeState(States.TRANSITION_OUT);

		// Reset the angle after the location changes, as rotating the phone breaks it.
		m_imageFG.transform.localEulerAngles = Vector3.zero;
	}
		
}
