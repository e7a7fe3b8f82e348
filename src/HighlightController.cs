/*
 * Marks a UI object as highlighted or stunned on request. It places a shared indicator above the
 * object, can pulse its scale, and switches the buttons beneath it on and off. Awake collects the
 * buttons in its subtree and stops at children that carry their own controller. Stun saves each
 * button's interactable flag before disabling it, and a later Highlight or ResetState puts it
 * back. The object registers with the scene's HighlightingSystem by id when the id is non-empty,
 * and that system also lends out and takes back the indicator object.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class HighlightController : MonoBehaviour
{
    /// <summary>
    /// The pulse grows the object to 105% of its sampled original scale, and each half of the yoyo
    /// takes k_scaleTime seconds.
    /// </summary>
    private static readonly float k_scaleRatio = 1.05f;
    private static readonly float k_scaleTime = 1f;

    [Tooltip("Whether play an 'highlight' animation or not")]
    public bool m_playHighlightAnimation;

    [Tooltip("Unique ID of the controller. If the field is left empty the controller is never added to the HighlightSystem until it is changed through the setter")]
    public string m_controllerId = string.Empty;
    [Tooltip("Whether it should take control of the input interaction")]
    public bool m_controlInteraction = true;

    /// <summary>
    /// Buttons are keyed by instance id, and each keeps the interactable flag it had when the last
    /// stun began.
    /// </summary>
    private Dictionary<int, ButtonState> m_UIButtons = new Dictionary<int, ButtonState>();
    /// <summary>
    /// Int32.MinValue means no layer is saved. Any other value is the layer to restore when the
    /// stun ends.
    /// </summary>
    private int m_oldLayer = Int32.MinValue;

    public string GetControllerId()
    {
        return m_controllerId;
    }

    /// <summary>
    /// The controller is removed under the old id before the id changes, so the system never holds
    /// it under a stale id. A null or empty new id leaves it unregistered.
    /// </summary>
    public void SetControllerId(string in_controllerId)
    {
        // Remove old controller
        if (!String.IsNullOrEmpty(m_controllerId))
        {
            SceneSingleton<HighlightingSystem>.GetInstance().RemoveController(this);
        }

        m_controllerId = in_controllerId;

        if (!String.IsNullOrEmpty(m_controllerId))
        {
            SceneSingleton<HighlightingSystem>.GetInstance().AddController(this);
        }
    }

    private bool m_initialised;
    private bool m_stunned;
    private Vector3 m_originalScale;
    private GameObject m_highlightIndicator;

    private void Awake()
    {
        // Buttons are gathered once here, so buttons added to the hierarchy later are never
        // stunned or restored.
        RetrieveRecursivelyReferences(transform, ref m_UIButtons);

        m_stunned = false;

        EnableHighlighting(false);
    }
    private void Start()
    {
        // Unity runs OnEnable before Start. The first OnEnable skips registration because
        // m_initialised is still false, so this call does the first registration.
        Subscribe(true);
    }
    private void Subscribe(bool in_enable)
    {
        // The scale is sampled on every enable and disable while no pulse is running, so an
        // enlarged mid-pulse scale is never captured as the original.
        if (!DOTween.IsTweening(transform))
        {
            m_originalScale = transform.localScale;
        }

        // This is false only during the first OnEnable. Later enables and disables add and remove
        // the controller directly.
        if (m_initialised)
        {
            if (!String.IsNullOrEmpty(m_controllerId))
            {
                HighlightingSystem highlightingSystem = SceneSingleton<HighlightingSystem>.GetInstance();
                if (highlightingSystem != null)
                {
                    if (in_enable)
                    {
                        highlightingSystem.AddController(this);
                    }
                    else
                    {
                        highlightingSystem.RemoveController(this);
                    }
                }
            }
        }
    }

    void OnEnable()
    {
        Subscribe(true);
        m_initialised = true;
    }
    void OnDisable()
    {
        Subscribe(false);
    }
    /// <summary>
    /// Input is disabled before m_stunned is set, because EnableInput only saves and disables
    /// buttons while not yet stunned. DOKill(false) stops the pulse without completing it, and the
    /// scale is then snapped back.
    /// </summary>
    public void Stun()
    {
        EnableInput(false);
        EnableHighlighting(false);

        this.transform.DOKill(false);
        this.transform.localScale = m_originalScale;
        m_stunned = true;
    }
    /// <summary>
    /// EnableInput(true) restores buttons only if a stun preceded it. m_stunned is cleared
    /// afterwards so that check still sees the stun.
    /// </summary>
    public void Highlight()
    {
        EnableInput(true);
        EnableHighlighting(true);

        if (m_playHighlightAnimation)
        {
            // A loop count of -1 repeats the yoyo until DOKill in Stun or ResetState. For example,
            // a scale of (1,1,1) swings to (1.05,1.05,1.05) over one second and back over the
            // next.
            this.transform.DOScale(m_originalScale * k_scaleRatio, k_scaleTime).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo);
        }

        m_stunned = false;
    }

    /// <summary>
    /// This works like Stun but leaves input enabled, hides the indicator and clears the stunned
    /// state.
    /// </summary>
    public void ResetState()
    {
        EnableInput(true);
        EnableHighlighting(false);

        this.transform.DOKill(false);
        this.transform.localScale = m_originalScale;
        m_stunned = false;
    }

    private void EnableInput(bool in_enable)
    {
        if (m_controlInteraction)
        {
            if (in_enable && m_stunned)
            {
                List<int> keys = new List<int>(m_UIButtons.Keys);
                for (int i = 0; i < keys.Count; ++i)
                {
                    ButtonState state = m_UIButtons[keys[i]];
                    // This restores the flag saved at stun time, so a button that was already
                    // disabled before the stun stays disabled.
                    state.m_button.interactable = state.m_isInteractable;
                }

                // Set back highlight.
                if (m_oldLayer != Int32.MinValue)
                {
                    this.gameObject.layer = m_oldLayer;
                    m_oldLayer = Int32.MinValue;
                }
            }
            else if (!in_enable && !m_stunned)
            {
                List<int> keys = new List<int>(m_UIButtons.Keys);
                for (int i = 0; i < keys.Count; ++i)
                {
                    ButtonState state = m_UIButtons[keys[i]];
                    // The current flag is saved before it is forced false.
                    state.m_isInteractable = state.m_button.interactable;
                    state.m_button.interactable = false;
                }

                //Disable highlight..
                if (LayerUtils.IsSameLayer(this.gameObject.layer, LayerConstant.SELECTABLE))
                {
                    // Only objects on the selectable layer are moved. The saved layer is put back
                    // in the restore branch above.
                    m_oldLayer = this.gameObject.layer;
                    this.gameObject.layer = LayerUtils.LayerConstantToLayer(LayerConstant.DEFAULT);
                }
            }
        }
    }

    /// <summary>
    /// The indicator is borrowed from the system and parented under the nearest canvas. It is then
    /// placed at the object's pivot, raised by half the rect height. Multiplying by the matrix
    /// turns the Vector3 into a Vector4 with w zero, so only the canvas rotation and scale apply.
    /// For example, a height of 100 under a canvas scaled 0.5 raises the indicator by 25 world
    /// units.
    /// </summary>
    private void EnableHighlighting(bool in_enable)
    {
        if (in_enable)
        {
            // Get highlight indicator
            m_highlightIndicator = SceneSingleton<HighlightingSystem>.GetInstance().GetHighlightIndicator();

            // Place the highlight indicator on the item
            Transform canvasTransform = TryGetCanvasTransform().GetValueOrDefault(null);
            RectTransform parentRectTransform = this.transform as RectTransform;
            RectTransform indicatorRectTransform = m_highlightIndicator.transform as RectTransform;

            // Re-parent it under the canvas
            m_highlightIndicator.transform.SetParent(canvasTransform);
            // Reparenting keeps the world scale, so the local scale is reset to one explicitly.
            indicatorRectTransform.localScale = Vector3.one;
            indicatorRectTransform.rotation = parentRectTransform.rotation;

            // Position it above the button
            Vector3 localPosition = new Vector3(0, parentRectTransform.rect.height / 2.0f, 0);
            indicatorRectTransform.position = parentRectTransform.position + (Vector3)(canvasTransform.localToWorldMatrix * localPosition);
        }
        else if (!in_enable && m_highlightIndicator != null)
        {
            // The indicator goes back to the system, and the null reference marks it as no longer
            // held.
            SceneSingleton<HighlightingSystem>.GetInstance().ReturnHighlightIndicator();
            m_highlightIndicator = null;
        }
    }

    /// <summary>
    /// This walks up from this transform, itself included, and returns the first one that has a
    /// Canvas, so it finds the nearest canvas. It returns None when the root is passed without
    /// finding one.
    /// </summary>
    private Maybe<Transform> TryGetCanvasTransform()
    {
        bool foundCanvasTransform = false;
        // top level canvas
        Transform topCanvasTransform = transform;

        while (!foundCanvasTransform && topCanvasTransform != null)
        {
            Canvas canvas = topCanvasTransform.GetComponent<Canvas>();

            if (canvas != null)
            {
                foundCanvasTransform = true;
            }
            else
            {
                topCanvasTransform = topCanvasTransform.parent;
            }
        }

        // Something is most likely horribly wrong if we do not find a canvas recursively
        if (!foundCanvasTransform || topCanvasTransform == null)
        {
            return Maybe<Transform>.None();
        }

        return Maybe<Transform>.Some(topCanvasTransform);
    }

    /// <summary>
    /// Children with their own HighlightController are skipped together with their whole subtree,
    /// so nested controllers manage their own buttons. When interaction control is off, the walk
    /// still recurses but records nothing. The instance-id check stops any button being recorded
    /// twice.
    /// </summary>
    private void RetrieveRecursivelyReferences(
        Transform in_parentNode,
        ref Dictionary<int, ButtonState> inout_UIButtons)
    {
        // If the controller is set to control interaction we need to check if this node has a button
        if (m_controlInteraction)
        {
            Button[] buttonComponents = in_parentNode.GetComponents<Button>();
            if (buttonComponents != null)
            {
                for (int i = 0; i < buttonComponents.Length; ++i)
                {
                    if (!inout_UIButtons.ContainsKey(buttonComponents[i].GetInstanceID()))
                    {
                        ColorBlock buttonColor = buttonComponents[i].colors;
                        // A white disabled color means buttons switched off by a stun are not
                        // tinted.
                        buttonColor.disabledColor = Color.white;
                        buttonComponents[i].colors = buttonColor;

                        inout_UIButtons.Add(buttonComponents[i].GetInstanceID(),
                            new ButtonState(buttonComponents[i], buttonComponents[i].interactable));
                    }
                }
            }
        }

        // Check children nodes in the hierarchy
        for (int i = 0; i < in_parentNode.childCount; ++i)
        {
            Transform child = in_parentNode.GetChild(i);

            if (child.GetComponent<HighlightController>() == null)
            {
                RetrieveRecursivelyReferences(child, ref inout_UIButtons);
            }
        }
    }

    /// <summary>
    /// A borrowed indicator is handed back if the system still exists.
    /// </summary>
    void OnDestroy()
    {
        if (m_highlightIndicator != null && SceneSingleton<HighlightingSystem>.GetInstance() != null)
        {
            SceneSingleton<HighlightingSystem>.GetInstance().ReturnHighlightIndicator();
            m_highlightIndicator = null;
        }
    }

    /// <summary>
    /// ButtonState is a reference type, so assigning a field through a dictionary lookup updates
    /// the stored entry.
    /// </summary>
    private class ButtonState
    {
        public Button m_button;
        public bool m_isInteractable = true;

        public ButtonState(Button in_button, bool in_isInteractable)
        {
            m_button = in_button;
            m_isInteractable = in_isInteractable;
        }
    }
}
