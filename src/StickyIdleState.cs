/// <summary>
/// Scene state whose activation and deactivation hooks do nothing.
/// </summary>
public class StickyIdleState : SceneState<StickyIdleState>
{
    public StickyIdleState() : base ()
    {
    }

    protected override void OnActive()
    {
    }

    protected override void OnInactive()
    {
    }
}
