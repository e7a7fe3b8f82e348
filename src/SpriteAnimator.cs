/*
 * Steps through an array of sprites on a SpriteRenderer, a UISpriteSetter or both, at a fixed
 * frame rate on a chosen time channel. Play sets an optional start delay, during which the sprite
 * is hidden, along with scale acceleration and a completion callback. Update counts the delay
 * down, then advances frames and applies the play mode when the last frame is passed. Stop hides
 * the sprite, resets the frame and scale, and runs the callback once. Non-pooled objects auto-play
 * from Start; pooled ones are started from OnPoolStart.
 */
using UnityEngine;

public class SpriteAnimator : MonoBehaviour
{
	[Tooltip("Sprite frames that make up the animation")]
	public Sprite[] m_frames;

	[Tooltip("The frames per second of the animation")]
	[Range(1.0f, 60.0f)]
	public float m_fps = 30.0f;

	[Tooltip("Whether the animation plays automatically or not")]
	public bool m_playAutomatically = true;

	[Tooltip("Play mode - whether to loop, play once, etc")]
	public PlayMode m_playMode = PlayMode.ONCE_DESTROY;

	[Tooltip("The type of time channel")]
	public Time.Channel m_timeChannel = Time.Channel.GAME;

	[Tooltip("The delay between iterations of a loop")]
	public float m_loopDelay;

	/// <summary>
	/// Captured in Awake and restored by Stop. It is also the target size that ScaleToWorldSpace
	/// keeps every frame at.
	/// </summary>
	private Vector3 m_initScale = Vector3.one;
	private float m_scaleSpeed = 1.0f;
	private float m_maxScaleSpeed = float.MaxValue;

	private SpriteRenderer m_spriteRenderer;
	private UISpriteSetter m_spriteImageSetter;
	private PooledGameObject m_pooledObject;

	//Sprite Control
	private float m_frameTimer;
	private int m_frameCounter;
	private bool m_isPlaying;

	//Time Control
	private bool m_delayTimerActive;
	private float m_delayTimer;
	private float m_scaleAcceleration;

	//Listener
	private System.Action m_completeAction = ()=>{};

	public bool IsPlaying { get { return m_isPlaying; } }

	void Awake()
	{
		m_spriteRenderer = GetComponent<SpriteRenderer>();
		m_spriteImageSetter = GetComponent<UISpriteSetter>();
		m_initScale = this.transform.localScale;
	}

	void Start()
	{
		Initialise();
		if (m_pooledObject == null && m_playAutomatically)
		{
			Play(0, Vector3.zero, 0);
		}
		else
		{
			Stop();
		}
	}

	void OnPoolStart()
	{
		Initialise();
		if (m_playAutomatically)
		{
			Play(0, Vector3.zero, 0);
		}
		else
		{
			Stop();
		}
	}

	void Initialise()
	{
		m_pooledObject = GetComponent<PooledGameObject>();

		m_frameCounter = 0;
	}

	public void Play(float in_delay, float in_scaleAcceleration = 0, float in_maxScaleSpeed = float.MaxValue, System.Action in_completeAction = null)
	{
		Play (in_delay, Vector3.zero, in_scaleAcceleration, in_maxScaleSpeed, in_completeAction);
	}

	public void Play(float in_delay, Vector3 in_offset, float in_scaleAcceleration = 0, float in_maxScaleSpeed = float.MaxValue, System.Action in_completeAction = null)
	{
		m_scaleSpeed = 1.0f;

		m_scaleAcceleration = in_scaleAcceleration;
		m_maxScaleSpeed = in_maxScaleSpeed;

		m_isPlaying = true;

		// Any nonzero delay takes the hidden path, including a negative one. A negative delay ends
		// on the first Update, because the timer is already at or below zero.
		if (in_delay != 0)
		{
			m_delayTimer = in_delay;
			m_delayTimerActive = true;

			if (m_spriteRenderer != null)
			{
				m_spriteRenderer.enabled = false;
				m_spriteRenderer.sprite = null;
			}

			if (m_spriteImageSetter != null)
			{
				m_spriteImageSetter.ShowSprite(false);
			}
		}
		else
		{
			if (m_spriteRenderer != null)
			{
				m_spriteRenderer.enabled = true;
				m_spriteRenderer.sprite = null;
			}

			if (m_spriteImageSetter != null)
			{
				m_spriteImageSetter.ShowSprite(true);
			}
		}

		m_completeAction = in_completeAction;

		// The offset is added to the local position and never removed, so offsets from repeated
		// Play calls add up.
		transform.localPosition += in_offset;
	}

	public void Pause()
	{
		m_isPlaying = false;
	}

	public void Stop()
	{
		if (m_spriteRenderer != null)
		{
			m_spriteRenderer.enabled = false;
		}

		if (m_spriteImageSetter != null)
		{
			m_spriteImageSetter.ShowSprite(false);
		}

		m_frameCounter = 0;
		m_isPlaying = false;
		m_scaleSpeed = 1.0f;
		this.transform.localScale = m_initScale;

		if (m_completeAction != null)
		{
			// The field is cleared before the call. A callback that calls Stop therefore does not
			// run twice, and one that calls Play keeps the new callback that Play stores.
			System.Action completeAction = m_completeAction;
			m_completeAction = null;
			completeAction();
		}
	}

	void Update()
	{
		if (!m_isPlaying)
		{
			return;
		}

		if (m_delayTimerActive)
		{
			m_delayTimer -= Time.getDeltaTime(m_timeChannel);

			if (m_delayTimer <= 0)
			{
				m_delayTimer = 0;
				m_delayTimerActive = false;

				if (m_spriteRenderer != null)
				{
					m_spriteRenderer.enabled = true;
				}

				if (m_spriteImageSetter != null)
				{
					m_spriteImageSetter.ShowSprite(true);
				}
			}
		}
		else
		{
			m_frameTimer += Time.getDeltaTime(m_timeChannel);
			// 1/m_fps is the frame period, about 0.033 s at 30 fps. The timer resets to 0 instead
			// of subtracting, so leftover time is dropped and at most one frame advances per
			// Update.
			if (m_frameTimer >= (1/m_fps))
			{
				m_frameTimer = 0;
				m_frameCounter++;

				// On wrap the counter returns to 0 before the play mode is handled. A LOOPING
				// animator with no loop delay simply carries on at frame 0.
				if (m_frameCounter >= m_frames.Length)
				{
					m_frameCounter = 0;

					switch (m_playMode)
					{
					case PlayMode.ONCE:
						Stop();
						break;
					case PlayMode.ONCE_DESTROY:
						Stop();
						GameObjectUtils.ReleasePooledObjectOrDestory(this.gameObject);
						break;
					case PlayMode.LOOPING:
						if (m_loopDelay > 0)
						{
							m_delayTimer = m_loopDelay;
							m_delayTimerActive = true;

							if (m_spriteRenderer != null)
							{
								m_spriteRenderer.enabled = false;
							}

							if (m_spriteImageSetter != null)
							{
								m_spriteImageSetter.ShowSprite(false);
							}
						}
						break;
					}
				}

				if (m_spriteImageSetter != null)
				{
					m_spriteImageSetter.SetSprite(m_frames[m_frameCounter].name);
				}

				if (m_spriteRenderer != null)
				{
					m_spriteRenderer.sprite = m_frames[m_frameCounter];
					ScaleToWorldSpace(m_initScale, m_spriteRenderer.sprite);
				}

				// The speed grows by the acceleration on each frame, up to m_maxScaleSpeed; for
				// example, 0.1 gives 1.1, then 1.2. With a SpriteRenderer the scale is rebuilt
				// from m_initScale before this multiply, so it equals the base times the speed.
				// Without a renderer the multiply compounds on the previous scale.
				m_scaleSpeed += m_scaleAcceleration;
				m_scaleSpeed = Mathf.Min(m_scaleSpeed, m_maxScaleSpeed);
				this.transform.localScale *= m_scaleSpeed;
			}
		}
	}

	void ScaleToWorldSpace(Vector3 in_scale, Sprite in_sprite)
	{
		// Dividing the wanted scale by the sprite's bounds keeps the drawn size constant across
		// frames of different sizes. For example, bounds 2 by 4 with a scale of 1 give 0.5 by
		// 0.25.
		Vector3 sizeVect = in_sprite.bounds.size;
		this.transform.localScale = new Vector3(in_scale.x*(1.0f/sizeVect.x), in_scale.y*(1.0f/sizeVect.y), in_scale.z*(1.0f/sizeVect.z));
	}

	public enum PlayMode { ONCE, ONCE_DESTROY, LOOPING };
}
