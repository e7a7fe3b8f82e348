/*
 * Drives groups of SpriteAnimators as a single effect. Initialise passes this component's time
 * channel and auto-play flag to every animator, stops them all, turns ONCE_DESTROY into ONCE, and
 * records whether any animator loops. Play gives each animator a shared delay, plus its group's
 * start delay, a random stagger and a random position offset. Once Play has run, Update releases
 * or destroys this object when no animator is playing. That only happens if destroy-on-finish is
 * requested and nothing loops. Pooled objects are set up from OnPoolStart and others from Start.
 */
using UnityEngine;

public class SpriteGroupsAnimator : MonoBehaviour
{
	[Tooltip("Destroy the object at the end of all animations")]
	public bool m_requestDestroyOnFinish;

	[Tooltip("The list of controlled animator groups")]
	public SpriteGroup[] m_spriteGroups = new SpriteGroup[]{};

	[Tooltip("Whether the animation plays automatically or not")]
	public bool m_playAutomatically = true;

	[Tooltip("Whether time is scaled or unscaled")]
	public Time.Channel m_timeChannel = Time.Channel.GAME;

	private PooledGameObject m_pooledObject;

	/// <summary>
	/// Cleared when any group holds a LOOPING animator. Such an animator never calls Stop on its
	/// own, so it would keep the object alive forever.
	/// </summary>
	private bool m_canDestroyOnFinish = true;

	/// <summary>
	/// Keeps Update from releasing the object before the first Play, while every animator is still
	/// stopped from Initialise.
	/// </summary>
	private bool m_hasPlayed;

	void Start()
	{
		// A pooled object's first OnPoolStart comes before Start and has already initialised and
		// played it; initialising again would stop its animators before they ever play.
		if (m_pooledObject != null)
		{
			return;
		}
		Initialise();
        // Initialise has just looked up PooledGameObject. An object that has that component
        // therefore does not auto-play here.
        if (m_pooledObject == null && m_playAutomatically)
		{
			Play();
		}
	}

	void OnPoolStart()
	{
		Initialise();
		if (m_playAutomatically)
		{
			Play();
		}
	}

	void Initialise()
	{
		m_canDestroyOnFinish = true;
		m_hasPlayed = false;

		for (int spriteGroup = 0; spriteGroup < m_spriteGroups.Length; ++spriteGroup)
		{
			if (m_spriteGroups[spriteGroup] != null)
			{
				m_spriteGroups[spriteGroup].Initialise(m_timeChannel, m_playAutomatically);

				// The &= carries across groups, so one group with a looping animator keeps the
				// flag false for the whole object.
				m_canDestroyOnFinish &= !m_spriteGroups[spriteGroup].ContainsLoopedAnimations();
			}
		}

		// Set last; this is the value that Start's early return tests.
		m_pooledObject = GetComponent<PooledGameObject>();
	}

	public void Play(float in_delay = 0)
	{
		m_hasPlayed = true;
		for (int spriteGroup = 0; spriteGroup < m_spriteGroups.Length; ++spriteGroup)
		{
			if (m_spriteGroups[spriteGroup] != null)
			{
				m_spriteGroups[spriteGroup].Play(in_delay);
			}
		}
	}

	public void Pause()
	{
		for (int spriteGroup = 0; spriteGroup < m_spriteGroups.Length; ++spriteGroup)
		{
			if (m_spriteGroups[spriteGroup] != null)
			{
				m_spriteGroups[spriteGroup].Pause();
			}
		}
	}

	public void Stop()
	{
		for (int spriteGroup = 0; spriteGroup < m_spriteGroups.Length; ++spriteGroup)
		{
			if (m_spriteGroups[spriteGroup] != null)
			{
				m_spriteGroups[spriteGroup].Stop();
			}
		}
	}

	void Update()
	{
		// Checked every frame once Play has been called, and the object is released as soon as
		// no animator in any group reports playing.
		if (m_requestDestroyOnFinish && m_canDestroyOnFinish && m_hasPlayed)
		{
			bool stillPlaying = false;
			for (int spriteGroup = 0; spriteGroup < m_spriteGroups.Length; ++spriteGroup)
			{
				if (m_spriteGroups[spriteGroup] != null)
				{
					// The |= covers all groups, so one playing animator anywhere keeps the object
					// alive. Empty groups count as finished.
					stillPlaying |= m_spriteGroups[spriteGroup].IsPlaying();
				}
			}

			if (!stillPlaying)
			{
				GameObjectUtils.ReleasePooledObjectOrDestory(this.gameObject);
			}
		}
	}

	[System.Serializable]
	public class SpriteGroup
	{
		[Tooltip("Starting delay since the play of all groups")]
		public float m_startDelay;
		[Tooltip("If greater than zero sprites are played between 'Start Time' and 'Start Time + Range' otherwise all animators are played at 'Start Time'")]
		public float m_randomStartRange;
		[Tooltip("If greater than zero sprite's positions are randomized within this value")]
		public float m_randomPositionRange;

		private bool m_isInitialised;

		[Tooltip("The list of the controlled sprite animators")]
		public SpriteAnimator[] m_spriteAnimators = new SpriteAnimator[]{};

		public void Initialise(Time.Channel in_timeChannel, bool in_playAutomatically)
		{
			// A negative range is clamped to 0, so Random.Range in Play never gets a reversed
			// range.
			m_randomStartRange = Mathf.Clamp(m_randomStartRange, 0, float.MaxValue);
			
			for (int spriteAnimator = 0; spriteAnimator < m_spriteAnimators.Length; ++spriteAnimator)
			{
				if (m_spriteAnimators[spriteAnimator] != null)
				{
					m_spriteAnimators[spriteAnimator].m_timeChannel = in_timeChannel;
					m_spriteAnimators[spriteAnimator].m_playAutomatically = in_playAutomatically;
					// Stop resets the animator's frame, scale and visibility, and runs any
					// completion callback still pending on it.
					m_spriteAnimators[spriteAnimator].Stop();

					if (m_spriteAnimators[spriteAnimator].m_playMode == SpriteAnimator.PlayMode.ONCE_DESTROY)
					{
						// A ONCE_DESTROY animator would release its own object when it finishes;
						// as ONCE, release is left to this component. The change stays on the
						// animator's field.
						m_spriteAnimators[spriteAnimator].m_playMode = SpriteAnimator.PlayMode.ONCE;
					}
				}
			}

			m_isInitialised = true;
		}

		public void Play(float in_generalDelay = 0)
		{
			bool isFirstAnimator = true;
			for (int spriteAnimator = 0; spriteAnimator < m_spriteAnimators.Length; ++spriteAnimator)
			{
				if (m_spriteAnimators[spriteAnimator] != null)
				{
					// Each axis is drawn from the range minus r to plus r, so a range of 0 gives
					// no offset. The animator adds this to its local position, so repeated plays
					// drift.
					Vector3 randomOffset 	= new Vector3 	(Random.Range(-m_randomPositionRange, m_randomPositionRange),
															 Random.Range(-m_randomPositionRange, m_randomPositionRange),
															 Random.Range(-m_randomPositionRange, m_randomPositionRange));
					// The first non-null animator gets no stagger, so the group starts exactly on
					// its delay. For example, general delay 0.2, start delay 0.5 and range 1 put
					// the first animator at 0.7 and the others between 0.7 and 1.7.
					float startDelay = isFirstAnimator ? 0 : Random.Range(0, m_randomStartRange);
					m_spriteAnimators[spriteAnimator].Play(in_generalDelay + m_startDelay + startDelay, randomOffset);
					isFirstAnimator = false;
				}
			}
		}

		public void Pause()
		{
			for (int spriteAnimator = 0; spriteAnimator < m_spriteAnimators.Length; ++spriteAnimator)
			{
				if (m_spriteAnimators[spriteAnimator] != null)
				{
					m_spriteAnimators[spriteAnimator].Pause();
				}
			}
		}

		public void Stop()
		{
			for (int spriteAnimator = 0; spriteAnimator < m_spriteAnimators.Length; ++spriteAnimator)
			{
				if (m_spriteAnimators[spriteAnimator] != null)
				{
					m_spriteAnimators[spriteAnimator].Stop();
				}
			}
		}

		public bool ContainsLoopedAnimations()
		{
			for (int spriteAnimator = 0; spriteAnimator < m_spriteAnimators.Length; ++spriteAnimator)
			{
				if (m_spriteAnimators[spriteAnimator] != null &&
					m_spriteAnimators[spriteAnimator].m_playMode == SpriteAnimator.PlayMode.LOOPING)
				{
					return true;
				}
			}

			return false;
		}

		public bool IsPlaying()
		{
			for (int spriteAnimator = 0; spriteAnimator < m_spriteAnimators.Length; ++spriteAnimator)
			{
				if (m_spriteAnimators[spriteAnimator] != null &&
					m_spriteAnimators[spriteAnimator].IsPlaying)
				{
					return true;
				}
			}

			return false;
		}
	}
}
