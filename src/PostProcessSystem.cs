/*
 * Owns the post-process camera, created from a prefab at awake, and keeps it on while at least one
 * user needs it. DarkeningSystem activation and a DialogueSystem dialogue start each count as a
 * user. On switching on, the camera is parented under the main camera at zero local offset and
 * rotation; it is unparented when the count returns to zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class PostProcessSystem : SceneSingleton<PostProcessSystem>
{
    private const string k_postProcessCameraPrefabPath = "PostProcess/PostProcessCamera";

    private PostProcessController m_postProcessController;

    private int usersCount = 0;

    public override void OnAwake()
    {
        GameObject postProcessCameraPrefab = AssetBundleLoaderSystem.LoadResource<GameObject>(k_postProcessCameraPrefabPath, ".prefab");
        GameObject go = Instantiate(postProcessCameraPrefab);
        go.name = postProcessCameraPrefab.name;
        m_postProcessController = go.GetComponent<PostProcessController>();
    }

    private void Start()
    {
        SceneSingleton<DarkeningSystem>.GetInstance().OnActivation += OnServiceUserActivation;
        SceneSingleton<DarkeningSystem>.GetInstance().OnDeactivation += OnServiceUserDeactivation;

        // DialogueSystem may be absent from the scene, in which case only darkening drives the
        // effect.
        if(SceneSingleton<DialogueSystem>.GetInstance())
        {
            SceneSingleton<DialogueSystem>.GetInstance().OnDialogueStarted += OnServiceUserActivation;
            SceneSingleton<DialogueSystem>.GetInstance().OnDialogueFinished += OnServiceUserDeactivation;
        }
    }

    public override void OnRelease()
    {
        if(SceneSingleton<DarkeningSystem>.GetInstance() != null)
        {
            SceneSingleton<DarkeningSystem>.GetInstance().OnActivation -= OnServiceUserActivation;
            SceneSingleton<DarkeningSystem>.GetInstance().OnDeactivation -= OnServiceUserDeactivation;
        }

        if(SceneSingleton<DialogueSystem>.GetInstance() != null)
        {
            SceneSingleton<DialogueSystem>.GetInstance().OnDialogueStarted -= OnServiceUserActivation;
            SceneSingleton<DialogueSystem>.GetInstance().OnDialogueFinished -= OnServiceUserDeactivation;
        }
    }

    /// <summary>
    /// Parenting happens only on the off-to-on change, but the controller's Activate runs on every
    /// call, so each new user re-scans the cameras.
    /// </summary>
    public void Activate(bool in_enable)
    {
        if (in_enable && !IsActive())
        {
            m_postProcessController.transform.SetParent(Camera.main.transform);
            m_postProcessController.transform.localPosition = Vector3.zero;
            m_postProcessController.transform.localRotation = Quaternion.identity;
        }
        else if(!in_enable && IsActive())
        {
            m_postProcessController.transform.SetParent(null);
        }

        m_postProcessController.Activate(in_enable);
    }

    public bool IsActive()
    {
        return m_postProcessController.IsActive();
    }

    /// <summary>
    /// Example: darkening starts (count 1), a dialogue starts (2), darkening ends (1) and the
    /// effect stays on; the dialogue ending brings the count to 0 and turns it off.
    /// </summary>
    private void OnServiceUserActivation()
    {
        usersCount++;
        Activate(true);
    }

    private void OnServiceUserDeactivation()
    {
        usersCount--;
        if(usersCount <= 0)
        {
            // Clamped at zero, so an extra deactivation leaves no negative count to hold off the
            // next shutdown.
            usersCount = 0;
            Activate(false);
        }
    }
}
