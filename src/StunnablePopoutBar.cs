/// <summary>
/// Popout bar whose press toggles when no map HUD exists, or when the HUD's TryStunButtons
/// succeeds, after which the stun is reset at once.
/// </summary>
public class StunnablePopoutBar : PopoutBar
{
    public override void OnPressed()
    {
        if(SceneSingleton<UIMapHudController>.GetInstance() != null && !SceneSingleton<UIMapHudController>.GetInstance().TryStunButtons())
        {
            return;
        }

        if(SceneSingleton<UIMapHudController>.GetInstance() != null)
        {
            SceneSingleton<UIMapHudController>.GetInstance().ResetButtonStun();
        }
        Toggle();
    }
}
