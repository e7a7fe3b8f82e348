using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>DialogueSystem plays a dialogue file in the additive UIDialog scene, line by line, then ends and tells its listeners.</summary>
public class DialogueTests : MetaTest, System.IDisposable
{
    private static readonly string[] k_dialogScene =
    {
        "UIDialog BlurImageController", " DialogueCamera Camera", "  BlurCanvas Canvas Button", "   Blur RawImage",
        " SpeechBubble Image Button", "  Text TextMeshProUGUI",
    };

    private readonly List<string> m_events = new List<string>();
    private readonly DialogueSystem m_dialogues;
    private int m_started;
    private int m_finished;

    public DialogueTests()
    {
        // The additive dialog scene is built by hand when it is loaded by name; any other name
        // builds nothing.
        EngineLoop.SceneBuilder = in_name =>
        {
            if (in_name == "UIDialog")
            {
                // The scene's controller sits on the root, its canvas camera and bubble set in the inspector.
                GameObject root = SceneTree.Build(k_dialogScene, null);
                // The root is kept inactive while the controller is added and its fields set, so
                // its Awake sees them filled in.
                root.SetActive(false);
                root.transform.Find("DialogueCamera/BlurCanvas").GetComponent<Canvas>().worldCamera = root.transform.Find("DialogueCamera").GetComponent<Camera>();
                DialogUIController ui = root.AddComponent<DialogUIController>();
                ui.m_speechBubble = root.transform.Find("SpeechBubble").GetComponent<UnityEngine.UI.Image>();
                ui.m_text = root.transform.Find("SpeechBubble/Text").GetComponent<TMPro.TMP_Text>();
                root.SetActive(true);
            }
        };
        SceneTree.ProvidePrefabs(new Dictionary<string, string[]> { { "Audio/AudioSource", new[] { "AudioSource AudioSource AudioSourceData PooledGameObject" } } });
        Create("MainCamera", typeof(Camera)).tag = "MainCamera";
        Create("SceneLoadSystem", typeof(SceneLoadSystem));
        CreateOnlineSystems();
        foreach (System.Type type in new[] { typeof(GameEventSystem), typeof(BlurSystem), typeof(LocalisationSystem), typeof(AdsSystem), typeof(DialogueSystem) })
        {
            Create(type.Name, type);
        }
        // Records the name of every event raised.
        AppSingleton<GameEventSystem>.GetInstance().OnEvent += m_events.Add;
        m_dialogues = SceneSingleton<DialogueSystem>.GetInstance();
        m_dialogues.OnDialogueStarted += () => m_started++;
        m_dialogues.OnDialogueFinished += () => m_finished++;
        // Two frames let the systems start before a test runs.
        EngineLoop.RunFrames(2, 0.1f);
    }

    void System.IDisposable.Dispose()
    {
        // DOTween.KillAll stops any tweens still running, so none outlive this test's objects.
        DG.Tweening.DOTween.KillAll();
        Dispose();
    }

    private static string ShownText()
    {
        GameObject ui = GameObject.Find("UIDialog");
        // Gives null once the dialog scene has been unloaded.
        return ui == null ? null : ui.transform.Find("SpeechBubble/Text").GetComponent<TMPro.TMP_Text>().text;
    }

    [Fact]
    public void ADialoguePlaysItsLinesInTheDialogSceneAndEndsWithItsCallback()
    {
        Assert.True(m_dialogues.TryShowDialogue("TestDialogue"));
        EngineLoop.RunFrames(10, 0.1f);
        Assert.Equal(1, m_started);
        Assert.Equal(DialogueSystem.SystemState.ACTIVE, m_dialogues.GetState());
        Assert.Equal("TEST_DIALOGUE_LINE_1", ShownText());

        m_dialogues.AdvanceDialogue();
        EngineLoop.RunFrames(5, 0.1f);
        Assert.Equal("TEST_DIALOGUE_LINE_2", ShownText());
        Assert.Equal(0, m_finished);

        m_dialogues.AdvanceDialogue();
        EngineLoop.RunFrames(10, 0.1f);
        Assert.Equal(1, m_finished);
        Assert.Contains("DialogueDismissed", m_events);
        Assert.Equal(DialogueSystem.SystemState.READY, m_dialogues.GetState());
        Assert.False(m_dialogues.IsDialogueShowing());
        // The dialog scene is unloaded when the dialogue ends.
        Assert.Null(GameObject.Find("UIDialog"));
    }

    /// <summary>Advances through the test dialogue's two lines to its end.</summary>
    private void PlayToTheEnd()
    {
        EngineLoop.RunFrames(10, 0.1f);
        m_dialogues.AdvanceDialogue();
        EngineLoop.RunFrames(5, 0.1f);
        m_dialogues.AdvanceDialogue();
        EngineLoop.RunFrames(10, 0.1f);
    }

    [Fact]
    public void ATriggerEventShowsADialogueOncePerUserWhileACommandForcesItAndQueuesItBehindTheActiveOne()
    {
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("TestDialogueEvent");
        EngineLoop.RunFrames(10, 0.1f);
        Assert.Equal(1, m_started);

        // A command while one is active waits for it; an event's dialogue is not queued.
        m_dialogues.ExecuteCommand(new DialogueSystem.Command { DialogueToShow = "TestDialogue" });
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("TestDialogueEvent");
        PlayToTheEnd();
        Assert.Equal((2, 1), (m_started, m_finished));
        Assert.Equal("TEST_DIALOGUE_LINE_1", ShownText());
        // The dialogue queued by the command plays next, after the active one ends.
        PlayToTheEnd();
        Assert.Equal((2, 2), (m_started, m_finished));

        // Seen: neither the event nor a plain request shows it again.
        AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("TestDialogueEvent");
        // Once the dialogue has been seen, a plain request returns false.
        Assert.False(m_dialogues.TryShowDialogue("TestDialogue"));
        EngineLoop.RunFrames(10, 0.1f);
        Assert.Equal(2, m_started);
        Assert.Equal(DialogueSystem.SystemState.READY, m_dialogues.GetState());
    }

    [Fact]
    public void ASkipWhileTheDialogSceneLoadsEndsTheDialogueWithoutStartingIt()
    {
        Assert.True(m_dialogues.TryShowDialogue("TestDialogue"));
        // Skipping before the scene is up counts a finish without a start.
        m_dialogues.SkipDialogue();
        EngineLoop.RunFrames(10, 0.1f);
        Assert.Equal((0, 1), (m_started, m_finished));
        Assert.Equal(DialogueSystem.SystemState.READY, m_dialogues.GetState());
        Assert.Null(GameObject.Find("UIDialog"));
    }
}
