/*
 * Labels a debug text with the current scene and room segment, and shows the label's parent only
 * while DebugUIToggleSystem allows debug UI. Start assumes segment 1. After that,
 * RoomStreamingSystem's segment-change event replaces the number with the one that system reports.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LevelInformationSetter : MonoBehaviour
{
    Text m_label;

    //----------------------------------------------------
    private void Start()
    {
        // RequireComponent guarantees a Text on this object, so this lookup finds one.
        m_label = GetComponent<Text>();

        m_label.transform.parent.gameObject.SetActive( AppSingleton<DebugUIToggleSystem>.GetInstance().ShouldShowDebugUI() );
        AppSingleton<DebugUIToggleSystem>.GetInstance().OnDebugStatusChanged += OnDebugStatusChanged;

        m_label.text = SceneLoadSystem.GetCurrentSceneName() + " 1";

        SceneSingleton<RoomStreamingSystem>.GetInstance().OnCurrentSegmentChange += OnRoomChanged;
    }

    //----------------------------------------------------
    private void OnRoomChanged(string in_segmentName)
    {
        // The text is built from GetCurrentSegmentNumber rather than from the passed name. For
        // example, scene Level2 at segment 3 gives Level2 3.
        m_label.text = SceneLoadSystem.GetCurrentSceneName() + " " + SceneSingleton<RoomStreamingSystem>.GetInstance().GetCurrentSegmentNumber();
    }

    //----------------------------------------------------
    private void OnDebugStatusChanged()
    {
        m_label.transform.parent.gameObject.SetActive( AppSingleton<DebugUIToggleSystem>.GetInstance().ShouldShowDebugUI() );
    }

    //-----------------------------------------------------
    private void OnDestroy()
    {
        if ( AppSingleton<DebugUIToggleSystem>.GetInstance() != null )
        {
            AppSingleton<DebugUIToggleSystem>.GetInstance().OnDebugStatusChanged -= OnDebugStatusChanged;
        }
    }
}
