// An Audio channel represents a playback device for sounds.



public enum AudioChannel
{
	
	/// <summary>
	/// Values start at 0 and rise by one, so each channel can index an array.
	/// </summary>
	UI = 0,  		// Menu system audio
	AMBIENT, 		// environmental sounds (waterfalls etc)
	NOTIFICATIONS, 	// Pickup notification overrides
	COLLISIONS, 	// impacts
	FOOTSTEPS, 		// Foot impact audio
	POWERUP, 		// Power up collection and activation audio
	TOYS, 			// Mini toys audio
	BIRD, 			// noises from the bird objectives
	MUSIC, 			// The music channel

	/// <summary>
	/// TOTAL equals the number of channels, 9. Add new channels above it.
	/// </summary>
	TOTAL

}
