public class WarpSoundObserver : RoomBehaviour, IAimLineTravellerObservedCollision
{
    public void OnAimLineTravellerObservedCollision(AimLineTraveller in_traveller, SimpleCollisionData in_data)
    {
        // GetComponentsInChildren returns an array, empty when none are found, so test its
        // length.
        if(in_traveller.GetComponentsInChildren<WarpPowerup>().Length > 0)
        {
            AppSingleton<AudioSystem>.GetInstance().Play("GhostThroughObject");
        }
    }
}
