using UnityEngine;

/// <summary>
/// The values must match the layer indices set in the Unity project. Layers 1, 2 and 7 are not
/// named here.
/// </summary>
public enum LayerConstant
{
	DEFAULT,	// 0
	UNAIMABLE = 3,	// 3
	/// <summary>
	/// Values after an explicit number count up from it, so UI is 5 and GROUND is 9.
	/// </summary>
	WATER = 4,	// 4
	UI,			// 5
	WORLD_GEOMETRY_PASS_THROUGH = 6, // 6
	EDITOR_ONLY = 8,// 8
	GROUND,		// 9
	WORLD_GEOMETRY, // 10
	WORLD_COLLISION_ONLY, // 11
	CHARACTER, // 12			
	COLLECTABLE_TRIGGER, // 13
	NPC_WARPABLE,// 14
	VALID_DROP_LOCATION, // 15
	GHOST, // 16
	SELECTABLE, // 17
	SLOPE, // 18
	CHARACTER_WARPING, // 19
	WORLD_GEOMETRY_DESTRUCTIBLE, // 20
	DECAL_PROJECTION, // 21
	ARENA_BOUNDS, // 22
	TERENCE_RAGE, // 23
	DIALOGUE, //24
	POST_PROCESS_CAMERA, //25
	ROAMER_DETECTION, // 26
	WORLD_GEOMETRY_NO_GROUND, // 27
	REFLECTION_CAMERA,// 28
	/// <summary>
	/// Unity allows layers 0 to 31; 30 and 31 hold the bird layers, so only 7 is left free.
	/// </summary>
	CHARACTER_NO_GROUND,// 29
	BIRD, // 30
	ADDITIONAL_BIRD_SLOT, // 31
}
