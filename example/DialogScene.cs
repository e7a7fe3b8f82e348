// The UIDialog scene's part of the start: the additive scene that DialogueSystem loads to show a dialogue, its
// objects, its inspector settings (the bubble and the backing advance the dialogue) and the button the player presses, in the table form that Program.cs reads.
using UnityEngine;

public static class DialogScene
{
    /// <summary>The scene's objects: its root, named after the scene, holds the controller that DialogueSystem finds.</summary>
    public static readonly string[] k_objects =
    {
        "UIDialog BlurImageController DialogUIController", " DialogueCamera Camera", "  BlurCanvas Canvas Button", "   Blur RawImage",
        " SpeechBubble Image Button", "  Text TextMeshProUGUI",
    };

    /// <summary>The button that the player presses once shown: the bubble, to read on.</summary>
    public static readonly string[] k_presses = { "SpeechBubble" };

    /// <summary>The settings that the scene gives these components in the inspector.</summary>
    public static void Inspect(Component in_component)
    {
        DialogUIController ui = in_component.transform.root.GetComponent<DialogUIController>();
        if (ui == null)
        {
            return;
        }
        switch (in_component)
        {
            case Canvas canvas:
                canvas.worldCamera = canvas.transform.parent.GetComponent<Camera>();
                break;
            case UnityEngine.UI.Button button:
                button.onClick.AddListener(ui.OnAdvanceInput);
                break;
            case UnityEngine.UI.Image bubble when bubble.name == "SpeechBubble":
                ui.m_speechBubble = bubble;
                break;
            case TMPro.TMP_Text text:
                ui.m_text = text;
                break;
        }
    }
}
