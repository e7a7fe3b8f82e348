/*
 * Tests that showing the pause UI pauses the game and that closing it resumes play. The
 * constructor provides the pooled audio source prefab and creates the camera, the loading and
 * online systems, and one object for each listed system. It then builds the HUD with its pause
 * button and pause panel. Dispose kills running DOTween tweens before calling the base cleanup.
 */
using UnityEngine;
using Xunit;

/// <summary>Pausing a level: the pause popup stops the game's time and closing it resumes play.</summary>
public class PauseTests : MetaTest, System.IDisposable
{
    /// <summary>
    /// The leading spaces set each object's depth; PauseUI holds the controller, and Panel is the
    /// part that showing and closing turn on and off.
    /// </summary>
    private static readonly string[] k_hud =
    {
        "HUD Canvas", " PauseButtonBackground", "  PauseButton Image Button",
        " PauseUI PauseUIController BlurImageController", "  Blur RawImage", "  Panel HideableObject", "   LevelText TextMeshProUGUI",
        "   AudioButton Image Button", "    AudioImage Image UISpriteSetter", "   GiveUpButton Image Button", "   CloseButton Image Button",
        "   NewsPanel", "    LoadingBackingImage Image",
    };

    private readonly PauseUIController m_pauseUI;
    private readonly PauseSystem m_pause;

    public PauseTests()
    {
        SceneTree.ProvidePrefabs(new System.Collections.Generic.Dictionary<string, string[]>
            { { "Audio/AudioSource", new[] { "AudioSource AudioSource AudioSourceData PooledGameObject" } } });
        // Camera.main finds a camera only through the MainCamera tag.
        Create("MainCamera", typeof(Camera)).tag = "MainCamera";
        Create("SceneLoadSystem", typeof(SceneLoadSystem));
        Create("TaggedResourceLoadSystem", typeof(TaggedResourceLoadSystem));
        CreateOnlineSystems();
        foreach (System.Type type in new[] { typeof(GameEventSystem), typeof(BlurSystem), typeof(MiscellaneousStorage), typeof(LocalisationSystem), typeof(AdsSystem), typeof(WoFDataSystem),
                                             typeof(InputSystem), typeof(PopupManager), typeof(TimeScaleSystem), typeof(PauseSystem), typeof(SceneStateSystem), typeof(PauseState) })
        {
            // One object per type, named after it, created and woken in the list's order.
            Create(type.Name, type);
        }
        AppSingleton<LocalisationSystem>.GetInstance().LoadLocalisedText();
        GameObject hud = SceneTree.Build(k_hud, null);
        // Passing true includes inactive objects, so the audio icon's setter is found even if its
        // parent starts hidden.
        hud.GetComponentInChildren<UISpriteSetter>(true).m_atlasFilePath = "SharedUI/SharedUI";
        m_pauseUI = SceneSingleton<PauseUIController>.GetInstance();
        m_pause = SceneSingleton<PauseSystem>.GetInstance();
        // Two frames of 0.1 s let the built HUD start before each test.
        EngineLoop.RunFrames(2, 0.1f);
    }

    void System.IDisposable.Dispose()
    {
        // Tweens are killed first, before the base Dispose runs.
        DG.Tweening.DOTween.KillAll();
        Dispose();
    }

    [Fact]
    public void PausePopupStopsTheGameAndCloseResumesIt()
    {
        Assert.False(m_pause.IsPaused());
        // After ten frames the panel is showing, timeScale is 0 and PauseState is the scene's
        // active state.
        m_pauseUI.Show();
        EngineLoop.RunFrames(10, 0.1f);
        Assert.True(m_pause.IsPaused());
        Assert.True(m_pauseUI.transform.Find("Panel").gameObject.activeSelf);
        Assert.Equal(0f, UnityEngine.Time.timeScale);
        Assert.Same(SceneSingleton<PauseState>.GetInstance(), SceneSingleton<SceneStateSystem>.GetInstance().GetCurrentActiveState());

        // Closing reverses all three: timeScale returns to 1 and no state is active.
        m_pauseUI.OnClickCloseButton();
        EngineLoop.RunFrames(10, 0.1f);
        Assert.False(m_pause.IsPaused());
        Assert.False(m_pauseUI.transform.Find("Panel").gameObject.activeSelf);
        Assert.Equal(1f, UnityEngine.Time.timeScale);
        Assert.Null(SceneSingleton<SceneStateSystem>.GetInstance().GetCurrentActiveState());
    }
}
