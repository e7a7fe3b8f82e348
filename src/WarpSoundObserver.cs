public class WarpSoundObserver : RoomBehaviour, IAimLineTravellerObservedCollision
{
    public void OnAimLineTravellerObservedCollision(AimLineTraveller in_traveller, SimpleCollisionData in_data)
    {
        // GetComponentsInChildren returns an array, empty when none are found, so this test always
        // passes.
        if(in_traveller.GetComponentsInChildren<WarpPowerup>() != null)
        {
            AppSingleton<AudioSystem>.GetInstance().Play("GhostThroughObject");
        }
    }
}
