/*
 * Shows the build version from a bundled JSON asset in a label, and shows the label's parent only
 * while DebugUIToggleSystem allows debug UI. Start sets the initial visibility, subscribes to the
 * status-change event and fills in the text. OnDebugStatusChanged repeats the visibility check,
 * and OnDestroy removes the subscription.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildVersionSetter : MonoBehaviour
{
    [Tooltip("Text UI label that shows the current build version")]
    public Text m_versionLabel;

    /// <summary>
    /// Holds only the version string read from the JSON asset, and serves as the parse target in
    /// Start.
    /// </summary>
    private struct BuildVersionMetaData
    {
        private string m_version;

        //----------------------------------------------------
        public string Version {
            get { return m_version; }
            set { m_version = value; }
        }
    }

    //----------------------------------------------------
    private void Start()
    {
        m_versionLabel.transform.parent.gameObject.SetActive( AppSingleton<DebugUIToggleSystem>.GetInstance().ShouldShowDebugUI() );
        AppSingleton<DebugUIToggleSystem>.GetInstance().OnDebugStatusChanged += OnDebugStatusChanged;
        
        // If the asset can't be read into this struct, the Maybe is empty and the label keeps the
        // text it was given in the scene.
        Maybe<BuildVersionMetaData> buildMetadata = JsonUtils.ParseJsonFileFromAssetBundle<BuildVersionMetaData>("BuildVersion", JsonUtils.LoadType.LOCAL);
        if ( buildMetadata.HasValue() )
        {
            m_versionLabel.text = "Version: " + buildMetadata.GetValue().Version;
        }
    }

    //----------------------------------------------------
    private void OnDebugStatusChanged()
    {
        m_versionLabel.transform.parent.gameObject.SetActive( AppSingleton<DebugUIToggleSystem>.GetInstance().ShouldShowDebugUI() );
    }

    //-----------------------------------------------------
    private void OnDestroy()
    {
        // There was a crash around here in a late build stating the the debug system was already destroyed.
        if ( AppSingleton<DebugUIToggleSystem>.GetInstance() != null )
        {
            AppSingleton<DebugUIToggleSystem>.GetInstance().OnDebugStatusChanged -= OnDebugStatusChanged;
        }
    }
}
