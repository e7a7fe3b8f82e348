/*
 * Gets the current room's pools manager, takes the impact pool from it and places a named pooled
 * effect at the given point, then starts its particles; if the room system, the pool, the pooled
 * object or its particle system is missing, the call ends without effect.
 */
using UnityEngine;

/// <summary>
/// Plays an impact effect from the room's pool where something struck this object.
/// </summary>
public class ImpactView : RoomBehaviour
{
	private const string k_impactPoolName = "ImpactGenericParticlesPool";
	private const string k_impactEffectName = "ImpactEffect";

	public void PlayImpactEffect(Vector3 in_position)
	{
		Maybe<RoomPoolsManager> poolsManager = SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<RoomPoolsManager>();
		if (!poolsManager.HasValue())
		{
			return;
		}

		Maybe<PoolsManagerPool> pool = poolsManager.GetValue().TryGetPool(k_impactPoolName);
		if (!pool.HasValue())
		{
			return;
		}

		Maybe<PooledGameObject> effect = pool.GetValue().GetPooledObject(k_impactEffectName, in_position, Vector3.zero, Vector3.one);
		if (effect.HasValue())
		{
			// GetComponentInChildren also checks the pooled object itself, so the particle system
			// may sit on the object itself or on any child.
			ParticleSystem particles = effect.GetValue().GetComponentInChildren<ParticleSystem>();
			if (particles != null)
			{
				particles.Play();
			}
		}
	}
}
