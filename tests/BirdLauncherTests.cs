/*
 * Exercises the launcher with hand-built objects. The constructor builds the launcher point,
 * magazine, aiming system, scene state system and launcher system, runs a frame and sets up the
 * room launcher. Bird builds a bird the way its prefab holds it. The tests hand the bird to the
 * launcher, begin aiming and drive it through coming to rest, exhaustion and revival. They check
 * the bird's state, its turns and the launcher's spent list, and the last test checks the turns
 * counter on its own.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The launcher and the bird on it: the room's launcher set up from the level's data, a bird handed over as the
/// magazine would create it, its aiming, its turns, coming to rest, exhaustion and revival.
/// </summary>
public class BirdLauncherTests : LevelTest
{
    private readonly LauncherSystem m_launcher;
    private readonly GameObject m_launcherPoint;
    private readonly LauncherMagazine m_magazine;
    private readonly SceneStateSystem m_states;

    public BirdLauncherTests()
    {
        // The launcher point is moved to (2, 0, 3) so the bird's position can be compared with it
        // after loading.
        m_launcherPoint = InRoom("Launcher", typeof(LauncherConfig));
        m_launcherPoint.transform.position = new Vector3(2, 0, 3);
        GameObject magazine = new GameObject("LauncherMagazine");
        magazine.transform.SetParent(m_roomSystems.transform);
        m_magazine = magazine.AddComponent<LauncherMagazine>();
        GameObject aiming = new GameObject("AimingSystem");
        // The aiming object stays inactive while the Guide child and its three components are
        // added; under Unity's rules none of them wakes until all are in place.
        aiming.SetActive(false);
        new GameObject("Guide").transform.SetParent(aiming.transform);
        aiming.AddComponent<AimLine>();
        aiming.AddComponent<AimLineRenderer>();
        aiming.AddComponent<AimingSystem>();
        aiming.SetActive(true);
        m_states = new GameObject("SceneStateSystem").AddComponent<SceneStateSystem>();
        m_launcher = new GameObject("LauncherSystem").AddComponent<LauncherSystem>();
        // One frame runs so the new systems have started before the room launcher is set up from
        // the level's data.
        EngineLoop.Tick(0.02f);
        m_launcher.SetupRoomLauncher();
    }

    /// <summary>A bird as its prefab holds it, named for its type as the magazine names it.</summary>
    private static BirdController Bird(int in_turns)
    {
        GameObject bird = new GameObject("Red");
        // Like the aiming object, the bird is built inactive, and its initial turns are set before
        // it activates.
        bird.SetActive(false);
        bird.AddComponent<Rigidbody>();
        bird.AddComponent<SphereCollider>().radius = 0.5f;
        bird.AddComponent<ExhaustedEvent>();
        BirdController controller = bird.AddComponent<BirdController>();
        bird.GetComponent<SpeedData>().m_turnsInitial = in_turns;
        bird.SetActive(true);
        return controller;
    }

    [Fact]
    public void TheLauncherPutsAHandedOverBirdOnItsPointAndTheBirdWaitsForAim()
    {
        // The room's magazine holds the level's birds for room 1; a shot limit stops it before its list runs out.
        Assert.Equal(2, m_magazine.GetTotalRemaining());
        Assert.Equal(1, m_magazine.GetRemainingBirds()[BirdTypes.Birds.CHUCK]);
        m_magazine.SetNumberShots(0);
        // With zero shots allowed, PopNextBird returns no bird even though two are still in the
        // magazine.
        Assert.False(m_magazine.PopNextBird().HasValue());
        BirdController bird = Bird(3);
        m_launcher.LoadLaunchable(bird.gameObject);
        m_launcher.BeginAiming();

        // Loading places the bird on the launcher point; aiming leaves it in AIMING with its full
        // three turns and not yet launched.
        Assert.Equal(m_launcherPoint.transform.position, bird.transform.position);
        Assert.Equal(BirdController.State.AIMING, bird.GetCurrentState());
        Assert.Equal(3, bird.GetComponent<TurnsController>().GetTurnsLeft());
        Assert.False(bird.HasBeenLaunched());

        // Unloading takes it off the launcher: aiming stops and the bird goes.
        m_launcher.UnloadCurrentLaunchable();
        Assert.Equal(BirdController.State.IDLE, bird.GetCurrentState());
        // Destruction completes within the frame, and Unity's == on a destroyed object compares
        // equal to null.
        EngineLoop.Tick(0.02f);
        Assert.True(bird == null);
        // Unloading also forgets the bird, so the launcher reports no last used launchable.
        Assert.False(m_launcher.GetLastUsedLaunchable().HasValue());
    }

    [Fact]
    public void AStoppedBirdIsAimedAgainWhileTurnsLastThenExhaustedSpentAndRevived()
    {
        BirdController bird = Bird(1);
        TurnsController turns = bird.GetComponent<TurnsController>();
        LauncherAimingState aimingState = new GameObject("LauncherAimingState").AddComponent<LauncherAimingState>();
        m_launcher.LoadLaunchable(bird.gameObject);
        m_launcher.BeginAiming();
        // The aiming state is made active here so the exhaustion below can be seen to clear it.
        m_states.SetActiveState(aimingState);

        // With a turn left, coming to rest only marks the bird stuck; it stays in AIMING for
        // another shot.
        bird.StartStuck();
        Assert.True(bird.IsInStuckState());
        Assert.Equal(BirdController.State.AIMING, bird.GetCurrentState());

        // With its last turn spent, coming to rest exhausts the bird and the launcher moves on to the next bird.
        turns.DecrementTurns();
        bird.StartStuck();
        Assert.Equal(BirdController.State.EXHAUSTED, bird.GetCurrentState());
        Assert.Same(bird.gameObject, Assert.Single(m_launcher.GetSpentLaunchables()));
        Assert.False(m_launcher.GetCurrentLaunchable().HasValue());
        // Exhaustion also clears the active scene state, here the aiming state.
        Assert.Null(m_states.GetCurrentActiveState());

        bool revived = false;
        // The handler is added before Revive, since the event fires during that call.
        bird.GetComponent<ExhaustedEvent>().OnRevived += in_bird => revived = true;
        bird.Revive();
        Assert.True(revived);
        // Revival refills the turns to m_turnsRevived rather than the initial count, and puts the
        // bird back in AIMING.
        Assert.Equal(bird.GetComponent<SpeedData>().m_turnsRevived, turns.GetTurnsLeft());
        Assert.Equal(BirdController.State.AIMING, bird.GetCurrentState());
    }

    [Fact]
    public void DuringACeremonyASpentBirdLeavesTheGameStateAlone()
    {
        BirdController bird = Bird(1);
        LauncherAimingState aimingState = new GameObject("LauncherAimingState").AddComponent<LauncherAimingState>();
        m_launcher.LoadLaunchable(bird.gameObject);
        m_launcher.BeginAiming();
        m_states.SetActiveState(aimingState);
        // The ceremony flag is set before the bird is spent; the spent list still gets the bird,
        // but the aiming state stays active.
        m_launcher.SetCeremonyInProgress();

        bird.GetComponent<TurnsController>().DecrementTurns();
        bird.StartStuck();
        Assert.Single(m_launcher.GetSpentLaunchables());
        Assert.Same(aimingState, m_states.GetCurrentActiveState());
    }

    [Fact]
    public void TurnsRunOutWhenSpentButNotWhileBlocked()
    {
        BirdController bird = Bird(2);
        TurnsController turns = bird.GetComponent<TurnsController>();
        // After PerformReset the counter is on its first turn with both of its 2 turns left, which
        // is 100%.
        turns.PerformReset();
        int outOfTurns = 0;
        turns.OnOutOfTurns += () => outOfTurns++;

        // With decrementing blocked, a decrement leaves the counter untouched: it is still the
        // first turn at 100%.
        turns.SetCanDecrement(false);
        turns.DecrementTurns();
        Assert.True(turns.IsFirstTurn());
        Assert.Equal(100f, turns.GetTurnsLeftAsPercentage());

        turns.SetCanDecrement(true);
        turns.DecrementTurns();
        Assert.False(turns.IsFirstTurn());
        // One of two turns gone gives 50%, and OnOutOfTurns has not fired yet; the second
        // decrement fires it exactly once.
        Assert.Equal(50f, turns.GetTurnsLeftAsPercentage());
        Assert.Equal(0, outOfTurns);
        turns.DecrementTurns();
        Assert.Equal(1, outOfTurns);
    }
}
