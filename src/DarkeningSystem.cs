/*
 * Scene-wide coordinator for the darkening effect, with controllers registered under their id.
 * Activate fades a shared tint colour from white to grey, turns off map scrolling, optionally
 * blocks input, darkens the registered controllers and raises OnActivation. Deactivation undoes
 * each step and resets the controllers. ExecuteCommand applies the input-blocking choice, switches
 * the effect on or off and highlights named controllers. It queues those not yet registered, so
 * AddController can highlight them when they arrive. Whether the effect is active is the
 * component's own enabled flag.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DarkeningSystem : SceneSingleton<DarkeningSystem>
{
    public const string         k_levelMarkerPrefix             = "LevelMarker_";

    /// <summary>
    /// Initialised with empty handlers so they can be raised without a null check.
    /// </summary>
    public                      event                           Action                              OnActivation                    = () => { };
    public                      event                           Action                              OnDeactivation                  = () => { };

    /// <summary>
    /// Read each frame by PostProcessController as the tint colour; the fades in Activate move it
    /// between white and m_darkeningColour.
    /// </summary>
    public                      Color                           CurrentDarkeningColour          { get { return m_currentDarkeningColour; } }

    public const float                  k_darkeningColourFadeTime       = 0.3f;

    /// <summary>
    /// Scrolling state saved on activation and put back on deactivation.
    /// </summary>
    private bool                                m_sagaMapCanScrollState         = false;
    private Dictionary<string, DarkeningController>              m_controllers                   = new Dictionary<string, DarkeningController>();

    private List<Command.Controller>            m_deferredCommands              = new List<Command.Controller>();

    private Color                               m_currentDarkeningColour        = Color.white;
    /// <summary>
    /// 120/255 is about 0.47 on each colour channel.
    /// </summary>
    private readonly Color                      m_darkeningColour               = new Color(120.0f / 255.0f, 120.0f / 255.0f, 120.0f / 255.0f, 1.0f);

    /// <summary>
    /// Desired blocking, set by commands; m_inputBlocked tracks whether the subscription is
    /// actually in place.
    /// </summary>
    private bool                                m_shouldBlockInput              = true;
    private bool                                m_inputBlocked                  = false;

    public override void OnAwake()
    {
        // Starts inactive, since IsActive reads enabled.
        enabled = false;
    }

    /// <summary>
    /// A controller whose id is already present is ignored, and the first one stays registered. A
    /// controller joining while the effect is active is darkened at once to match the rest, and
    /// then any deferred highlight for its id runs.
    /// </summary>
    public void AddController(DarkeningController in_controller)
    {
        if (!m_controllers.ContainsKey(in_controller.GetControllerId()))
        {
            m_controllers.Add(in_controller.GetControllerId(), in_controller);
            if(IsActive())
            {
                in_controller.Darken();
            }

            CheckDeferredCommands(in_controller);
        }
    }

    public void RemoveController(DarkeningController in_controller)
    {
        // Removes whatever is stored under the controller's id.
        m_controllers.Remove(in_controller.GetControllerId());
    }

    public void Activate(bool in_enable)
    {
        if (in_enable && !IsActive())
        {
            // Set before the rest so IsActive already reports true while controllers are darkened
            // and OnActivation runs.
            enabled = true;

            // SetUpdate(true) runs the 0.3 second fade on unscaled time, so it finishes even with
            // Time.timeScale at zero.
            DOTween.To(
                () => m_currentDarkeningColour,
                (colour) => m_currentDarkeningColour = colour,
                m_darkeningColour,
                k_darkeningColourFadeTime).SetUpdate(true);
            
            MapStreamingSystem mapStreamingSystem = SceneSingleton<MapStreamingSystem>.GetInstance();
            if(mapStreamingSystem != null)
            {
                m_sagaMapCanScrollState = mapStreamingSystem.IsScrollingEnabled();
                mapStreamingSystem.EnableScrolling(false);
            }

            SetBlockInputEnabled(m_shouldBlockInput);
            DarkenEverything();
            OnActivation();
        }
        else if (!in_enable && IsActive())
        {
            DOTween.To(
                () => m_currentDarkeningColour,
                (colour) => m_currentDarkeningColour = colour,
                Color.white,
                k_darkeningColourFadeTime).SetUpdate(true);

            MapStreamingSystem mapStreamingSystem = SceneSingleton<MapStreamingSystem>.GetInstance();
            if (mapStreamingSystem != null)
            {
                mapStreamingSystem.EnableScrolling(m_sagaMapCanScrollState);
                m_sagaMapCanScrollState = false;
            }

            SetBlockInputEnabled(false);
            // Deferred highlights are dropped here, so they do not carry over into a later
            // activation.
            ClearDeferredCommands();
            ResetEverything();
            OnDeactivation();

            // Cleared last, so OnDeactivation handlers still see IsActive true.
            enabled = false;
        }
    }

    private void DarkenEverything()
    {
        List<string> allControllerKeys = new List<string>(m_controllers.Keys);
        for (int i = 0; i < allControllerKeys.Count; i++)
        {
            m_controllers[allControllerKeys[i]].Darken();
        }
    }

    private void ResetEverything()
    {
        List<string> allControllerKeys = new List<string>(m_controllers.Keys);
        for (int i = 0; i < allControllerKeys.Count; i++)
        {
            m_controllers[allControllerKeys[i]].ResetState();
        }
    }

    /// <summary>
    /// Returns false and logs a warning when no controller has the id.
    /// </summary>
    public bool HighlightController(string in_controllerId, bool in_refreshComponents)
    {
        DarkeningController controller = null;
        bool wasHightlighted = m_controllers.TryGetValue(in_controllerId, out controller);
        if (wasHightlighted)
        {
            controller.Highlight(in_refreshComponents);
        }
        else
        {
            LogUtils.WarningLog(GetType() + "::HighlightController can't find controller with identifier: " + in_controllerId);
        }

        return wasHightlighted;
    }

    /// <summary>
    /// Subscribes or unsubscribes the darkening input key only when the request differs from the
    /// current state, which keeps subscribe and unsubscribe paired.
    /// </summary>
    public void SetBlockInputEnabled(bool in_block)
    {
        if(in_block != m_inputBlocked)
        {
            if(in_block)
            {
                SceneSingleton<InputSystem>.GetInstance().Subscribe(InputSubscribers.k_darkening, null, null, null);
            }
            else
            {
                SceneSingleton<InputSystem>.GetInstance().Unsubscribe(InputSubscribers.k_darkening);
            }

            m_inputBlocked = in_block;
        }
    }

    public bool IsActive()
    {
        return enabled;
    }

    /// <summary>
    /// Describes a darkening request. Deferrable queues a highlight whose controller is not
    /// registered yet. Retain keeps the entry queued after it fires, so it fires again for each
    /// later registration with that id until deactivation.
    /// </summary>
    public class Command
    {
        public class Controller
        {
            public string   ControllerId        = string.Empty;
            public bool     RefreshComponents;
            public bool     Deferrable;
            public bool     Retain;
        }

        public bool         IsActive;
        public Controller[] Highlight;
        public bool         BlockInput          = true;
    }

    /// <summary>
    /// Returns false if any non-deferrable target was missing. When the command deactivates,
    /// highlights are skipped and the result is true. If the effect is already on, a changed
    /// BlockInput is applied at once; otherwise Activate applies it. Example: IsActive true with
    /// one registered target and one missing Deferrable target highlights the first, queues the
    /// second and returns true.
    /// </summary>
    public bool ExecuteCommand(Command in_command)
    {
        bool ret = true;

        if(m_shouldBlockInput != in_command.BlockInput)
        {
            m_shouldBlockInput = in_command.BlockInput;
            if (IsActive())
            {
                SetBlockInputEnabled(m_shouldBlockInput);
            }
        }
        m_shouldBlockInput = in_command.BlockInput;


        Activate(in_command.IsActive);

        if (IsActive())
        {
            if(in_command.Highlight != null)
            {
                for (int i = 0; i < in_command.Highlight.Length; i++)
                {
                    if (!HighlightController(in_command.Highlight[i].ControllerId, in_command.Highlight[i].RefreshComponents))
                    {
                        if (in_command.Highlight[i].Deferrable)
                        {
                            m_deferredCommands.Add(in_command.Highlight[i]);
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                }
            }
        }

        return ret;
    }

    private void CheckDeferredCommands(DarkeningController in_controller)
    {
        // Walks from the end and stops at the first match, so only the most recently queued entry
        // for the id runs per registration.
        for (int i = m_deferredCommands.Count - 1; i >= 0; i--)
        {
            if (m_deferredCommands[i].ControllerId == in_controller.m_controllerId)
            {
                HighlightController(m_deferredCommands[i].ControllerId, m_deferredCommands[i].RefreshComponents);
                if (!m_deferredCommands[i].Retain)
                {
                    m_deferredCommands.RemoveAt(i);
                }
                break;
            }
        }
    }

    private void ClearDeferredCommands()
    {
        m_deferredCommands.Clear();
    }

    /// <summary>
    /// Also puts input blocking back to its default for the next command.
    /// </summary>
    public void ResetCommands()
    {
        Activate(false);
        m_shouldBlockInput = true;
    }
}
