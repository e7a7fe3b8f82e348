using DG.Tweening;

public class InitialiseSystem : AppSingleton<InitialiseSystem>
{
    /// <summary>
    /// Called from Unity when the app is loaded!
    /// </summary>
    public override void OnAwake()
    {
        // Needs to be called in app singleton system for ios AOT to work with tweens and not to create them from scratch every scene load
        DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
        // Layer lookups are set up once at app load, before any room code checks layer masks.
        LayerUtils.Initialise();
    }
}
