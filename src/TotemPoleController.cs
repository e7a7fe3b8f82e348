/*
 * Runs a stack of breakable totem heads that together act as one level objective. Hits, aim-line
 * contacts and TNT are all passed to the lowest head that is still active. Each head's
 * HealthStorage reports back through a handler set up in InitTotemHeads. That handler scores
 * damage at once, or flags the head for removal on the next ready deferred update. Removing a head
 * plays the drop animations; OnDropAnimEnd then reparents the remaining heads, and when only one
 * is left the egg and pig collect sequence runs before the object is released. OnDeferredAwake
 * must find the stack nodes before OnRoomStart subscribes to health and aligns the heads onto
 * them.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(CapsuleCollider))]
[RequireComponent(typeof(AimLineInvalidator))]
public class TotemPoleController : DeferredResponse, IAimLineTravellerCollision, IIceExplosionResponder, ITNTExplosionResponder
{
	// Interface
	public delegate void TotemDestroyedDelegate();
	/// <summary>
	/// Raised from DestroyTotem after the egg mesh is hidden and before the object is released; the
	/// handler list is not cleared afterwards.
	/// </summary>
	public event TotemDestroyedDelegate OnTotemDestroyed;
	/// <summary>
	/// Raised when a removal leaves a single head active; the handler list is then set to null so
	/// it cannot fire a second time.
	/// </summary>
	public event TotemDestroyedDelegate OnTotemWillDestroy;

	public enum TotemState
	{
		IDLE,
		SPINNING
	}

	// Constants
	const float k_cooldown = 0.3f;
	const float k_hangTime = 0.5f;
	/// <summary>
	/// Health percentage at or below which a head counts as destroyed rather than damaged.
	/// </summary>
	const float k_deadPercentage = 0.0f;
	const float k_dropTime = 0.25f;
	const int k_bottomIndex = 0;
	const int k_explosionDamageValue = 1;
	const float k_dustSpriteScalar = 10.0f;
	const float k_dustSpriteTime = 0.1f;
	const string k_idleAnimName = "Idle";
	const string k_dropAnimName = "Drop";
	const string k_eggCollectAnim = "Collect";
	const string k_onDropAnimEndFunction = "OnDropAnimEnd";
	const string k_dustSpritePool = "ImpactGenericParticlesPool";
	const string k_totemNodePrefix = "TotemStack_";
	const string k_eggName = "PigTotemEgg";
	const string k_pigName = "SmallPig";
	const string k_eggMeshName = "PigTotemEgg/Egg_Pig_Totem/Egg_Pig_Totem_Anim/egg";
	const string k_collectionParticleSystemName = "CollectionParticleSystem";
	const string k_piggyPopParticleSystemName = "PiggyPop";
	const string k_piggyPopParticleSystemNodeName = "Pelvis_AttachmentPoint";

	private Animator m_animator;

	[Header("Totem Heads - Bottom Totem is index 0")]

	[Tooltip("The number of Totem head slots in this totem pole")]
	[Range(1,4)]
	public int m_totemCount = 1;

	[Tooltip("The transforms of each of the heads in the totem pole")]
	public GameObject[] m_totemPrefabs;

	[Tooltip("The score file to read collision scores from")]
	public string m_scoreDataJson;
	/// <summary>
	/// Holds the Damage and Destruction score values, looked up from m_scoreDataJson in
	/// OnRoomStart.
	/// </summary>
	LevelScoreSystem.CollidableScoreData m_scoreData;

	// Data
	[HideInInspector, SerializeField]
	private Transform[] m_nodeParents;

	/// <summary>
	/// Heads in stack order, bottom first; a head's activeSelf flag is what marks it as alive for
	/// every count and lookup below.
	/// </summary>
	[SerializeField, HideInInspector]
	private GameObject[] m_activeTotemHeads;
	
	/// <summary>
	/// One flag per head, set by the health handler when the head reaches zero and consumed by
	/// OnDeferredUpdate.
	/// </summary>
	bool[] m_shouldDestroyTotemHeads;

	// Runtime
	float m_cooldownRemaining;
	AimLineInvalidator m_aimLineInvalidator;
	CapsuleCollider m_capsuleCollider;
	/// <summary>
	/// Full collider height, captured before any resize; ResizeCollider divides it into equal
	/// per-head segments.
	/// </summary>
	float m_maxColliderHeight;

	Animator m_eggAnimator;
	Animator m_pigAnimator;

	SplinterChunkSpawner m_splinterSpawner;
	ObjectiveCeremonyController m_objectiveCeremonyController;

	Transform m_piggyPopEffectsParent;
	ParticleSystem[] m_piggyPopEffects;
	Transform m_piggyPopEffectNode;

	/// <summary>
	/// SPINNING lasts k_cooldown seconds of game time after damage; further damage during that time
	/// does not restart the timer.
	/// </summary>
	TotemState m_totemState = TotemState.IDLE;

	protected sealed override void OnDeferredAwake()
	{
		m_animator = GetComponentInChildren<Animator> ();
		m_objectiveCeremonyController = GetComponent<ObjectiveCeremonyController>();
		m_splinterSpawner = GetComponent<SplinterChunkSpawner>();

		// Uses m_totemCount to find children named TotemStack_0 up to TotemStack_(count-1), which
		// AlignTotemHeadParents later parents heads onto.
		InitNodeParents();

		m_aimLineInvalidator = GetComponent<AimLineInvalidator>();
		m_capsuleCollider = GetComponent<CapsuleCollider>();

		m_piggyPopEffectsParent = GameObjectUtils.FindComponentFromChildObject<Transform>(gameObject, k_piggyPopParticleSystemName).GetValueOrDefault();
		m_piggyPopEffects = m_piggyPopEffectsParent.GetComponentsInChildren<ParticleSystem>();

		// Particles start stopped so the pop burst only appears when PlayPopParticles runs in the
		// collect sequence.
		StopPopParticles();
		m_piggyPopEffectNode = GameObjectUtils.FindChildByName(gameObject, k_piggyPopParticleSystemNodeName)
			.Then(go => go.transform).GetValueOrDefault();
	}

	protected sealed override void OnRoomStart()
	{
		m_eggAnimator = GameObjectUtils.FindChildByName(gameObject, k_eggName).GetValue().GetComponent<Animator>();
		m_pigAnimator = GameObjectUtils.FindChildByName(gameObject, k_pigName).GetValue().GetComponent<Animator>();
	
		m_scoreData = SceneSingleton<LevelScoreSystem>.GetInstance().GetCollidableScoreData(m_scoreDataJson);
		// Captured before AlignTotemHeadParents, which resizes the collider from this value.
		m_maxColliderHeight = m_capsuleCollider.height;
		InitTotemHeads();
		AlignTotemHeadParents();

	}

	public override void InitDeferredResponse()
	{
		SetAffectedRules(AffectedBy.TIME, true);
		SetAffectedRules(AffectedBy.STICKY, true);
	}

	void InitTotemHeads()
	{
		// Reallocates only when the flag array is missing or sized for a different head count.
		if(m_shouldDestroyTotemHeads == null || m_shouldDestroyTotemHeads.Length != GetTotemCount())
		{
			m_shouldDestroyTotemHeads = new bool[GetTotemCount()];
		}

		for (int i = 0; i < GetTotemCount(); ++i)
		{
			// Copies the loop variable so each handler closure keeps its own head index.
			int index = i;

			HealthStorage storage = m_activeTotemHeads[index].GetComponent<HealthStorage>();
			storage.OnHealthChanged += (in_healthPercentage) => 
			{
				// A report of 100 percent or more is ignored. Health above k_deadPercentage, for
				// example 50, is handled at once as damage. A value of 0 or less only sets the
				// flag, so the removal happens in the deferred update.
				if(in_healthPercentage < 100.0f)
				{
					if(in_healthPercentage > k_deadPercentage)
					{
                        OnTotemDamaged(index, in_healthPercentage);
					}
					else
					{
						m_shouldDestroyTotemHeads[index] = true;
					}
				}
			};
		}
	}

	void InitNodeParents()
	{
		m_nodeParents = new Transform[GetTotemCount()];
		for (int i = 0; i < m_nodeParents.Length; i++)
		{
			m_nodeParents[i] = GameObjectUtils.FindChildByName(gameObject, k_totemNodePrefix + i).GetValue().transform;
		}
	}

	void PlayPopParticles()
	{
		for (int i = 0; i < m_piggyPopEffects.Length; i++)
		{
			m_piggyPopEffects[i].Play();
		}
	}

	void StopPopParticles()
	{
		for (int i = 0; i < m_piggyPopEffects.Length; i++)
		{
			m_piggyPopEffects[i].Stop();
		}
	}

	protected sealed override void OnDeferredUpdate()
	{
		// The spin cooldown and pending removals both advance only on frames where
		// IsReadyForExecution is true.
		if (IsReadyForExecution())
		{
			if(m_totemState == TotemState.SPINNING)
			{
				m_cooldownRemaining -= Time.getDeltaTime(Time.Channel.GAME);

				if(m_cooldownRemaining <= 0.0f)
				{
					m_totemState = TotemState.IDLE;
				}
			}

			if(m_shouldDestroyTotemHeads != null)
			{
				for (int i = 0; i < m_shouldDestroyTotemHeads.Length; ++i)
				{
					if(m_shouldDestroyTotemHeads[i])
					{
						// Cleared before OnTotemDamaged runs so the same head is not removed again
						// on a later frame.
						m_shouldDestroyTotemHeads[i] = false;
						OnTotemDamaged(i, 0.0f);
					}
				}
			}
		}
	}

	/// <summary>
	/// Shared by live damage and deferred removal: health of 0 or less removes the head and scores
	/// Destruction, while any higher value scores Damage. Splinters spawn and spinning starts in
	/// both cases.
	/// </summary>
	void OnTotemDamaged(int in_index, float in_healthPercent)
	{
		StartTotemsSpinning();
		//spawn particles
		m_splinterSpawner.Spawn(0);
        if(in_healthPercent <= 0.0f)
        {
            RemoveTotemHead(in_index);
        }
        SceneSingleton<LevelScoreSystem>.GetInstance().AddScore(in_healthPercent > 0.0f ? m_scoreData.Damage : m_scoreData.Destruction, transform.position);            
    }

	void RemoveTotemHead(int in_totemIndex)
	{
		// Takes the dust effect from the current room's pool, placed at the first head's position
		// and scaled by k_dustSpriteScalar.
		Maybe<RoomPoolsManager> roomPoolsManager = SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<RoomPoolsManager>();

		PoolsManagerPool dustSpritePool = roomPoolsManager
			.Then(x => x.TryGetPool(k_dustSpritePool)).GetValueOrDefault();

		dustSpritePool.GetPooledObject("DustEffect", m_activeTotemHeads[0].transform.position, Vector3.zero, Vector3.one * k_dustSpriteScalar);

		// Stops any running tweens on the head before hiding it.
		m_activeTotemHeads[in_totemIndex].transform.DOKill(false);

		m_activeTotemHeads[in_totemIndex].SetActive(false);

		// Counted after the head is hidden, so a result of 1 means only one head remains active.
		int numTotems = GetNumActiveTotems();

		// animate and hide
		m_animator.Play(k_dropAnimName);
		m_eggAnimator.Play(k_dropAnimName);
		m_pigAnimator.Play(k_dropAnimName);
		// Unity's Invoke calls the method by name 0.7666667 seconds later, so
		// k_onDropAnimEndFunction must match OnDropAnimEnd.
		Invoke (k_onDropAnimEndFunction, 0.7666667f);

		// With one head left, the objective counts as destroyed. The collider is disabled and the
		// aim line invalidated so nothing can hit it again. The final-objective sound plays when
		// GetRemainingRoomTargets reports 1.
		if (numTotems == 1)
		{

			if (OnTotemWillDestroy != null)
            {
                OnTotemWillDestroy();
                OnTotemWillDestroy = null;
            }

			m_objectiveCeremonyController.StartDestroyCeremony();
			m_objectiveCeremonyController.StartPlayerCompleteActionCeremony();
			m_capsuleCollider.enabled = false;

            m_aimLineInvalidator.Invalidate();

			if(AppSingleton<ObjectiveSystem>.GetInstance().GetRemainingRoomTargets() == 1)
			{
				AppSingleton<AudioSystem>.GetInstance().Play("FinalObjectiveDestroyed");
			}
			else
			{
				AppSingleton<AudioSystem>.GetInstance().Play("ObjectiveDestroyed");
			}
		}
	}

	/// <summary>
	/// Moves each still-active head to its current parent's parent with zero local offset, counting
	/// them as it goes. One survivor starts the collect sequence; more than one sends all three
	/// animators back to Idle.
	/// </summary>
	void OnDropAnimEnd()
	{
		int numberOfActiveSegments = 0;

		for (int i = 0; i < m_activeTotemHeads.Length; i++) {
			if (!m_activeTotemHeads [i].activeSelf)
				continue;
			
			numberOfActiveSegments++;
			m_activeTotemHeads [i].transform.SetParent (m_activeTotemHeads[i].transform.parent.parent);
			m_activeTotemHeads [i].transform.localPosition = Vector3.zero;
		}

		if (numberOfActiveSegments == 1) {
			// Bottom totem was destroyed.
			m_eggAnimator.speed = 1.0f;
			m_eggAnimator.Play (k_eggCollectAnim);
			m_pigAnimator.speed = 1.0f;
			m_pigAnimator.Play (k_eggCollectAnim);

			Maybe<GameObject> collectParticle = GameObjectUtils.FindChildByName(gameObject, k_collectionParticleSystemName);
			if (collectParticle.HasValue()) {
				var ps = collectParticle.GetValue().GetComponent<ParticleSystem>();
				ps.Play ();
			}

			// DestroyTotem and the scheduled pop run side by side: the pop and pig hiding come at
			// 0.6333334 seconds, and the egg ceremony at 1.833333 seconds.
			StartCoroutine (DestroyTotem ());

			StartCoroutine(CoroutineUtils.Schedule(0.6333334f,
			()=>{

				m_piggyPopEffectsParent.position = m_piggyPopEffectNode.position;
				PlayPopParticles();

				// The small pig is looked up under the last head in the array.
				Transform smallPig = m_activeTotemHeads [m_activeTotemHeads.Length - 1].transform.FindChild (k_pigName);
				if (smallPig != null) {
					smallPig.gameObject.SetActive (false);
				}
			}));
		} else {
			m_animator.Play (k_idleAnimName);
			m_pigAnimator.Play (k_idleAnimName);
			m_eggAnimator.Play (k_idleAnimName);
		}
	}

	IEnumerator DestroyTotem()
	{
		yield return new WaitForSeconds(1.833333f);
		// The egg mesh is searched for under the last head; the ceremony is anchored on the mesh's
		// parent before the mesh is hidden.
		Transform eggchild = m_activeTotemHeads[m_activeTotemHeads.Length - 1].transform.FindChild(k_eggMeshName);
		if (eggchild != null) {
			m_objectiveCeremonyController.StartObjectiveCompleteCeremony(eggchild.transform.parent);
			eggchild.gameObject.SetActive (false);
		}

		if(OnTotemDestroyed != null)
		{
			OnTotemDestroyed();
		}
		// Release waits for the HUD icon fly time, so the object stays alive until that wait has
		// passed.
		yield return new WaitForSeconds(SceneSingleton<UILevelHUDController>.GetInstance().GetIconFlyTime());
		GameObjectUtils.ReleasePooledObjectOrDestory(gameObject);
	}

	/// <summary>
	/// Packs active, non-null heads onto consecutive node parents from index 0, then shrinks the
	/// collider to that many segments. For example, with heads 0 and 2 active they go to
	/// TotemStack_0 and TotemStack_1, and the collider covers two segments.
	/// </summary>
	void AlignTotemHeadParents()
	{
		int index = 0;
		for (int i = 0; i < m_activeTotemHeads.Length; i++)
		{
			if (m_activeTotemHeads[i] == null || m_activeTotemHeads[i].activeSelf == false) 
				continue;
			
			m_activeTotemHeads[i].transform.SetParent(m_nodeParents[index]);
			m_activeTotemHeads[i].transform.localPosition = Vector3.zero;
			m_activeTotemHeads[i].transform.localRotation = Quaternion.identity;
			index++;
		}
		ResizeCollider (index);
	}

	public int GetTotemCount()
	{
		return m_totemCount;
	}

	/// <summary>
	/// Returns the first active head from index 0 upward, or -1 when none is active.
	/// </summary>
	int GetBottomTotemIndex()
	{
		for (int i = 0; i < m_activeTotemHeads.Length; i++)
		{
			if (m_activeTotemHeads [i].activeSelf)
				return i;
		}

		return -1;
	}

	int GetNumActiveTotems()
	{
		int numTotems = 0;
		for (int i = 0; i < m_activeTotemHeads.Length; i++)
		{
			if (!m_activeTotemHeads [i].activeSelf)
				continue;
			numTotems++;
		}

		return numTotems;
	}

	/// <summary>
	/// True when two heads remain and the lowest has exactly 1 health. A loss of
	/// k_explosionDamageValue (1) would take it to 0, and its removal would leave one head.
	/// </summary>
	public bool IsFinalHit()
	{
		HealthStorage bottomStorage = m_activeTotemHeads[GetBottomTotemIndex()].GetComponent<HealthStorage>();
		return GetNumActiveTotems() == 2 && 
				bottomStorage.GetHealth() == 1;
	}

	void OnCollisionEnter(Collision in_collision)
	{
		// Collisions are ignored unless this totem's room is the active one.
		if(SceneSingleton<RoomSystemManager>.GetInstance().IsActiveRoom(RoomIndex) == false)
		{
			return;
		}

		// Characters, warping characters and non-ground world geometry are passed to the bottom
		// head's IExternalCollisionResponder components.
		if(LayerUtils.IsSameLayer(in_collision.gameObject.layer, LayerConstant.CHARACTER) ||
			LayerUtils.IsSameLayer(in_collision.gameObject.layer, LayerConstant.CHARACTER_WARPING) ||
			LayerUtils.IsSameLayer(in_collision.gameObject.layer, LayerConstant.WORLD_GEOMETRY_NO_GROUND))
		{
			int bottomIndex = GetBottomTotemIndex();
			var externalCollisionResponders = m_activeTotemHeads[bottomIndex].GetComponents<IExternalCollisionResponder>();
			foreach(IExternalCollisionResponder collisionResponder in externalCollisionResponders)
			{
				collisionResponder.OnExternalCollisionResponse(in_collision);
			}
		}
	}

	public void OnAimLineTravellerCollision(AimLineTraveller in_traveller, SimpleCollisionData in_data)
	{
		var traveller = in_traveller;
		var data = in_data;
		
		int bottomIndex = GetBottomTotemIndex();
		var aimLineResponders = m_activeTotemHeads[bottomIndex].GetComponents<IAimLineTravellerCollision>();
		foreach(IAimLineTravellerCollision collisionResponder in aimLineResponders)
		{
			collisionResponder.OnAimLineTravellerCollision(traveller, data);
		}
	}

	/// <summary>
	/// Trigger-style counterpart of OnCollisionEnter, limited to the two character layers.
	/// </summary>
	public void DamageBottomOfTotem(Collider in_collider)
	{
		if(LayerUtils.IsSameLayer(in_collider.gameObject.layer, LayerConstant.CHARACTER) ||
			LayerUtils.IsSameLayer(in_collider.gameObject.layer, LayerConstant.CHARACTER_WARPING))
		{
			int bottomIndex = GetBottomTotemIndex();
			var externalCollisionResponders = m_activeTotemHeads[bottomIndex].GetComponents<IExternalCollisionResponder>();

			foreach (IExternalCollisionResponder collisionResponder in externalCollisionResponders)
			{
				collisionResponder.OnExternalTriggerResponse(in_collider);
			}
		}
	}

	void StartTotemsSpinning()
	{
		// Only an idle totem restarts the 0.3 second cooldown.
		if (m_totemState == TotemState.IDLE)
		{
			m_totemState = TotemState.SPINNING;
			m_cooldownRemaining = k_cooldown;
		}
	}

	public void OnTNTExplosionResponse(Vector3 in_explosionPoint, float in_explosionForceScalar, float in_explosionRadius, float in_delay)
	{
		int bottomIndex = GetBottomTotemIndex();
		if (bottomIndex >= 0) 
		{
			//decrease bottomTotem's health
			HealthStorage bottomStorage = m_activeTotemHeads[bottomIndex].GetComponent<HealthStorage>();
			// Lowering health fires the OnHealthChanged handler from InitTotemHeads, which scores
			// the hit or flags the head for removal.
			bottomStorage.DecreaseHealth(k_explosionDamageValue);
		}
	}

	/// <summary>
	/// Height is one segment per active head, and the center sits at half that height. For example,
	/// a max height of 4 with 4 heads and 3 active gives height 3 and center y 1.5.
	/// </summary>
	void ResizeCollider(int in_activeTotemCount)
	{
		float colliderSegmentHeight = m_maxColliderHeight / m_totemCount;
		float newHeight = in_activeTotemCount * colliderSegmentHeight;
		m_capsuleCollider.height = newHeight;
		Vector3 newCenter = m_capsuleCollider.center;
		newCenter.y = (colliderSegmentHeight * in_activeTotemCount) / 2.0f;
		m_capsuleCollider.center = newCenter;
	}

	/// <summary>
	/// Returns the index of the active head nearest the given point, or -1 if none is active; on a
	/// tie the lower index is kept.
	/// </summary>
	int CalculateTotemHit(Vector3 in_colliderPos)
	{
		int closestIndex = -1;
		float closestSoFar = float.MaxValue;
		float distanceToObj = 0.0f;

		for (int i = 0; i < m_activeTotemHeads.Length; ++i)
		{
			if (m_activeTotemHeads[i].activeSelf)
			{
				distanceToObj = Vector3.Distance(in_colliderPos, m_activeTotemHeads[i].transform.position);
				if (distanceToObj < closestSoFar)
				{
					closestSoFar = distanceToObj;
					closestIndex = i;
				}
			}
		}
		return closestIndex;
	}

	public bool OnIceExplosionResponse()
	{
		// Freezes all three animators and returns false; OnDropAnimEnd later sets the egg and pig
		// speeds back to 1 for the collect sequence.
		m_animator.speed = 0;
		m_pigAnimator.speed = 0.0f;
		m_eggAnimator.speed = 0.0f;
		return false;
	}
}
