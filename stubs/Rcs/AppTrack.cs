// Stand-in for the Rcs SDK's install-tracking events (AppTrack): an event is accepted and nothing is sent or
// recorded outside the process.
namespace Rcs
{
    public static class AppTrack
    {
        public enum Event
        {
            TutorialPassed,
            PlayerProgress1,
            PlayerProgress2,
            PlayerProgress3,
            PlayerProgress4,
            PlayerProgress5
        }

        public static void TrackEvent(Event in_event)
        {
        }
    }
}
