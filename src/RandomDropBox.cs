/*
 * Sets up a breakable box whose spawn and destruction both happen with zero delay, and reacts to
 * health loss by moving it to the ghost layer. At zero health or below it spawns a destroy effect
 * from the current room's impact particle pool at the box's position.
 */
using UnityEngine;

[RequireComponent(typeof(DestroyHealthResponder))]
[RequireComponent(typeof(SpawnerHealthResponder))]
public class RandomDropBox : RoomBehaviour
{
	private const string k_effectPool = "ImpactGenericParticlesPool";

	private const float k_destructionDelay = 0f;

	protected sealed override void OnRoomStart()
	{
		GetComponent<SpawnerHealthResponder>().SetSpawnDelay(0f);
		GetComponent<DestroyHealthResponder>().SetDestructionDelay(k_destructionDelay);
	}

	public void OnHealthDecreased(float in_healthPercentage, HealthAffectorInfo in_payload)
	{
		// Any health loss, even a non-lethal one, moves the box to the ghost layer before the
		// zero-health check.
		base.gameObject.layer = LayerUtils.LayerConstantToLayer(LayerConstant.GHOST);
		if (!(in_healthPercentage <= 0f))
		{
			return;
		}
		Maybe<RoomPoolsManager> currentRoomSystem = SceneSingleton<RoomSystemManager>.GetInstance().GetCurrentRoomSystem<RoomPoolsManager>();
		if (currentRoomSystem.HasValue())
		{
			currentRoomSystem.GetValue().TryGetPool("ImpactGenericParticlesPool").GetValue()
				.GetPooledObject("RandomDropDestroyEffect", base.transform.position, Vector3.zero, Vector3.one);
		}
	}
}
