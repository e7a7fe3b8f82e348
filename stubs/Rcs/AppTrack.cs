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

        /// <summary>The last event tracked in this run, if any.</summary>
        public static Event? LastEvent { get; private set; }

        public static void TrackEvent(Event in_event)
        {
            LastEvent = in_event;
        }
    }
}
