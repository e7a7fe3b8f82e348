/// <summary>
/// Health-change callbacks that take the new percentage; a decrease also receives a
/// HealthAffectorInfo payload.
/// </summary>
public interface IHealthResponder
{
	void OnHealthIncreased(float in_healthPercentage);

	void OnHealthDecreased(float in_healthPercentage, HealthAffectorInfo in_payload);
}

public enum HealthAffectorType
{
	UNSIMULATED_COLLISION,
	COLLISION,
	EXPLOSION,
	DECAY,
	UNKNOWN
}
