/*
 * Animates a reward item with DOTween. Awake finds the meshes parent, particle trail and god-beam
 * billboard among the children and hides them. InitSpawn picks the mesh child named after the item
 * type and must run before either animation. The spawn animation scales that mesh in, moves the
 * item to its end point, then grows the beam, while the mesh bobs and the particles follow it. The
 * collection animation speeds the rotator, moves the item forward in z, then pops and shrinks the
 * mesh and beam before hiding the particles and releasing the object to its pool.
 */
using DG.Tweening;
using UnityEngine;

public class RoomRewardItemController : MonoBehaviour
{
	private const string k_meshesParent = "Meshes";

	private const string k_particlesGOName = "AwardParticleTrail";

	private const string k_godBeamName = "Billboard";

	private const float k_hiddenScale = 0f;

	private const float k_shownScale = 1.5f;

	private const float k_heightOffset = 1.5f;

	private const float k_collectionHeightOffset = 3f;

	private const float k_ascentionDuration = 0.1f;

	private const float k_scaleTime = 0.2f;

	private const float k_moveDuration = 1f;

	private const float k_collectionDelayDuration = 1.4f;

	private const float k_collectFallback = 15f;

	private const float k_idleRotationSpeed = 300f;

	private const float k_collectionRotationSpeed = 600f;

	private RoomRotator m_rotator;

	private Transform m_meshesParent;

	private GameObject m_particlesGO;

	private Transform m_godBeamTranform;

	private Vector3 m_godBeamStartPos = Vector3.zero;

	private Transform m_activeChild;

	private void Awake()
	{
		this.m_rotator = base.GetComponent<RoomRotator>();
		this.m_meshesParent = GameObjectUtils.FindComponentFromChildObject<Transform>(base.gameObject, "Meshes").GetValueOrDefault(null);
		this.m_particlesGO = GameObjectUtils.FindChildByName(base.gameObject, "AwardParticleTrail").GetValueOrDefault(null);
		this.m_godBeamTranform = GameObjectUtils.FindComponentFromChildObject<Transform>(base.gameObject, "Billboard").GetValueOrDefault(null);
		this.m_godBeamStartPos = this.m_godBeamTranform.localPosition;
		this.PerformReset();
	}

	/// <summary>
	/// Zeroes every mesh child, so only the one later scaled up by the spawn animation becomes
	/// visible.
	/// </summary>
	private void PerformReset()
	{
		int childCount = this.m_meshesParent.childCount;
		for (int i = 0; i < childCount; i++)
		{
			this.m_meshesParent.GetChild(i).localScale = Vector3.zero;
		}
		this.m_godBeamTranform.localScale = Vector3.zero;
		this.ShowParticles(false);
	}

	public void InitSpawn(InventoryItemType in_itemType)
	{
		// The child name must equal the enum name exactly; otherwise m_activeChild is null.
		this.m_activeChild = this.m_meshesParent.FindChild(in_itemType.ToString());
	}

	public void PlaySpawnAnimation(Vector3 in_startPos, Vector3 in_endPos)
	{
		// Kills tweens from an earlier play, so a reused instance starts from a known state.
		base.transform.DOKill(false);
		this.m_activeChild.DOKill(false);
		this.m_activeChild.localPosition = Vector3.zero;
		// The collection animation moves the beam onto the mesh, so it is put back here.
		this.m_godBeamTranform.localPosition = this.m_godBeamStartPos;
		this.ShowParticles(true);
		this.m_activeChild.DOScale(1.5f, 0.2f).SetEase(Ease.OutCubic);
		base.transform.position = in_startPos;
		base.transform.DOMove(in_endPos, 1f, false).SetEase(Ease.InOutCubic).OnComplete(delegate
		{
			this.m_godBeamTranform.DOScale(1.5f, 0.2f).SetEase(Ease.OutCubic);
		});
		// Rises 1.5 over 0.5 s, and the two yoyo loops bring it back down. The total of 1 s
		// matches the move.
		this.m_activeChild.DOLocalMoveY(1.5f, 0.5f, false).SetEase(Ease.InOutCubic).SetLoops(2, LoopType.Yoyo).OnUpdate(delegate
		{
			this.m_particlesGO.transform.position = this.m_activeChild.transform.position;
		});
	}

	public void PlayCollectionAnim()
	{
		bool spinFaster = false;
		this.m_rotator.SetRotationSpeed(600f);
		// The forward move starts after 1.4 s and lasts 1 s.
		base.transform.DOMoveZ(base.transform.position.z + 15f, 1f, false).SetDelay(1.4f).SetEase(Ease.InOutCubic);
		// 1.4 + 0.5: the pop starts halfway through the forward move.
		float popDelay = 1.9f;
		float endValue = this.m_activeChild.localPosition.y + 3f;
		this.m_activeChild.DOLocalMoveY(endValue, 0.1f, false).SetEase(Ease.OutCubic).SetDelay(popDelay).OnUpdate(delegate
		{
			this.m_godBeamTranform.position = this.m_activeChild.position;
			// spinFaster limits the repeated speed call to the first tween update.
			if (!spinFaster)
			{
				spinFaster = true;
				this.m_rotator.SetRotationSpeed(600f);
			}
		});
		// This shares its delay and duration with the beam shrink, so both finish at 2.0 s, when
		// the object is released.
		this.m_activeChild.DOScale(0f, 0.1f).SetEase(Ease.OutCubic).SetDelay(popDelay).OnComplete(delegate
		{
			this.ShowParticles(false);
			GameObjectUtils.ReleasePooledObjectOrDestory(base.gameObject, 0f);
		});
		this.m_godBeamTranform.DOScale(0f, 0.1f).SetEase(Ease.OutCubic).SetDelay(popDelay);
	}

	private void ShowParticles(bool in_show)
	{
		this.m_particlesGO.SetActive(in_show);
	}
}
