/// <summary>
/// Layer masks shared by the collision responders, built from LayerConstant.
/// </summary>
public static class LayerMaskConstants
{
	/// <summary>
	/// The floor: ground and slopes.
	/// </summary>
	public static readonly int k_groundLayerMask = LayerUtils.LayersListToMask(LayerConstant.GROUND, LayerConstant.SLOPE);

	/// <summary>
	/// Static level geometry, which deals no damage unless a health affector opts in.
	/// </summary>
	public static readonly int k_healthCollisionIgnore = LayerUtils.AddLayersToMask(k_groundLayerMask, LayerConstant.WORLD_GEOMETRY, LayerConstant.WORLD_GEOMETRY_NO_GROUND, LayerConstant.WORLD_GEOMETRY_PASS_THROUGH, LayerConstant.WORLD_COLLISION_ONLY, LayerConstant.ARENA_BOUNDS);

	/// <summary>
	/// Layers with nothing solid to hit: triggers, detection volumes, drop spots and ghosted drops.
	/// They add no rage and set off no rage effect.
	/// </summary>
	public static readonly int k_rageCollisionIgnore = LayerUtils.LayersListToMask(LayerConstant.COLLECTABLE_TRIGGER, LayerConstant.VALID_DROP_LOCATION, LayerConstant.ROAMER_DETECTION, LayerConstant.GHOST, LayerConstant.WORLD_GEOMETRY_PASS_THROUGH);

	/// <summary>
	/// The ice wand spends no bounce and applies no ice on the floor or on non-solid layers.
	/// </summary>
	public static readonly int k_iceWandCollisionIgnore = k_groundLayerMask | k_rageCollisionIgnore;

	/// <summary>
	/// Static geometry and non-solid layers give no collision score.
	/// </summary>
	public static readonly int k_scoreCollisionIgnore = k_healthCollisionIgnore | k_rageCollisionIgnore;

	/// <summary>
	/// Unsimulated objects report no collisions with static geometry or non-solid layers.
	/// </summary>
	public static readonly int k_unsimulatedCollisionIgnore = k_healthCollisionIgnore | k_rageCollisionIgnore;

	/// <summary>
	/// Solid things other than the floor that a rolling pig braces against: birds, characters,
	/// toys and world geometry.
	/// </summary>
	public static readonly int k_braceForImpactMask = LayerUtils.LayersListToMask(LayerConstant.CHARACTER, LayerConstant.CHARACTER_WARPING, LayerConstant.CHARACTER_NO_GROUND, LayerConstant.TERENCE_RAGE, LayerConstant.BIRD, LayerConstant.ADDITIONAL_BIRD_SLOT, LayerConstant.NPC_WARPABLE, LayerConstant.WORLD_GEOMETRY, LayerConstant.WORLD_GEOMETRY_DESTRUCTIBLE, LayerConstant.WORLD_GEOMETRY_NO_GROUND);

	/// <summary>
	/// What stuns a roamer when it hits: birds and walls. CentrePodTrigger adds ROAMER_DETECTION to
	/// it for its wall check.
	/// </summary>
	public static readonly int k_roamerCollisionWhitelist = LayerUtils.LayersListToMask(LayerConstant.CHARACTER, LayerConstant.CHARACTER_WARPING, LayerConstant.CHARACTER_NO_GROUND, LayerConstant.TERENCE_RAGE, LayerConstant.BIRD, LayerConstant.ADDITIONAL_BIRD_SLOT, LayerConstant.WORLD_GEOMETRY, LayerConstant.WORLD_GEOMETRY_DESTRUCTIBLE, LayerConstant.WORLD_GEOMETRY_NO_GROUND, LayerConstant.ARENA_BOUNDS);
}
