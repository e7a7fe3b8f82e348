using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the HighlightControllers by id. While active every controller is stunned except the
/// commanded ids, which are highlighted, also when they register later. Being active is the same
/// as the component being enabled.
/// </summary>
public class HighlightingSystem : SceneSingleton<HighlightingSystem>
{
    public class Command
    {
        public bool     IsActive;
        public string[] Highlight;
    }

    [Tooltip("The pointer placed over the highlighted element; a plain UI object is made when empty")]
    public GameObject m_highlightIndicatorPrefab;

    private Dictionary<string, HighlightController> m_controllers = new Dictionary<string, HighlightController>();
    private List<string> m_highlightedIds = new List<string>();
    private GameObject m_highlightIndicator;

    public override void OnAwake()
    {
        enabled = false;
    }

    public void AddController(HighlightController in_controller)
    {
        if (!m_controllers.ContainsKey(in_controller.GetControllerId()))
        {
            m_controllers.Add(in_controller.GetControllerId(), in_controller);
            if (IsActive())
            {
                ApplyState(in_controller);
            }
        }
    }

    public void RemoveController(HighlightController in_controller)
    {
        HighlightController registered;
        if (m_controllers.TryGetValue(in_controller.GetControllerId(), out registered) && registered == in_controller)
        {
            m_controllers.Remove(in_controller.GetControllerId());
        }
    }

    /// <summary>
    /// Returns false when a commanded id has no controller yet; it is still highlighted once it
    /// registers.
    /// </summary>
    public bool ExecuteCommand(Command in_command)
    {
        m_highlightedIds = new List<string>(in_command.Highlight ?? new string[0]);
        if (!in_command.IsActive)
        {
            ResetCommands();
            return true;
        }

        enabled = true;
        // Stuns go first: a stunned controller hands back the shared indicator, which must not undo
        // a highlight placed by this same command.
        List<HighlightController> controllers = new List<HighlightController>(m_controllers.Values);
        controllers.Sort((in_a, in_b) => IsHighlighted(in_a).CompareTo(IsHighlighted(in_b)));
        foreach (HighlightController controller in controllers)
        {
            ApplyState(controller);
        }
        return m_highlightedIds.TrueForAll(m_controllers.ContainsKey);
    }

    public void ResetCommands()
    {
        if (IsActive())
        {
            enabled = false;
            foreach (HighlightController controller in new List<HighlightController>(m_controllers.Values))
            {
                controller.ResetState();
            }
        }
        m_highlightedIds.Clear();
    }

    public bool IsActive()
    {
        return enabled;
    }

    /// <summary>
    /// One indicator is shared, so the last highlighted controller holds it.
    /// </summary>
    public GameObject GetHighlightIndicator()
    {
        if (m_highlightIndicator == null)
        {
            m_highlightIndicator = (m_highlightIndicatorPrefab != null)
                ? Instantiate(m_highlightIndicatorPrefab)
                : new GameObject("HighlightIndicator", typeof(RectTransform));
        }
        m_highlightIndicator.SetActive(true);
        return m_highlightIndicator;
    }

    public void ReturnHighlightIndicator()
    {
        if (m_highlightIndicator != null)
        {
            m_highlightIndicator.SetActive(false);
            m_highlightIndicator.transform.SetParent(transform, false);
        }
    }

    private bool IsHighlighted(HighlightController in_controller)
    {
        return m_highlightedIds.Contains(in_controller.GetControllerId());
    }

    private void ApplyState(HighlightController in_controller)
    {
        if (IsHighlighted(in_controller))
        {
            in_controller.Highlight();
        }
        else
        {
            in_controller.Stun();
        }
    }
}
