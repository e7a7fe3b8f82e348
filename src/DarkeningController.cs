/*
 * Marks a hierarchy of 3D renderers and UI images for the darkening effect and switches it between
 * darkened, highlighted and neutral states. Awake gives each found renderer an extra copy of a
 * stencil-writing material and each found Image a copy of a UI stencil material. Because the
 * copies belong to this controller, one stencil value set on them retags its whole hierarchy at
 * once. The controller registers itself with DarkeningSystem under its id. That system then calls
 * Darken, Highlight or ResetState, which also toggle button interactability, the object's layer
 * and an optional pulsing scale tween.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DarkeningController : MonoBehaviour
{
    private static readonly string k_material3DPath = "PostProcess/PostProcessStencilWriter";
    private static readonly string k_materialUIPath = "PostProcess/PostProcessUIStencilWriter";
    private static readonly float k_scaleRatio = 1.05f;
    private static readonly float k_scaleTime = 1f;

    [Tooltip("Unique ID of the controller. If the field is left empty the controller is never added to the HighlightSystem until it is changed through the setter")]
    public string m_controllerId = string.Empty;
    [Tooltip("Whether it should take control of all child mesh renderers")]
    public bool m_controlMeshRenderers = true;
    [Tooltip("Whether it should take control of all child UI renderers")]
    public bool m_controlUIRenderers = true;
    [Tooltip("Whether it should take control of the input interaction")]
    public bool m_controlInteraction = true;
    [Tooltip("Whether play an 'highlight' animation or not")]
    public bool m_playHighlightAnimation = false;

    /// <summary>
    /// Remembers a button's own interactable value so it can be given back after darkening forces
    /// it off.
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

    /// <summary>
    /// Stays false until the first OnEnable has finished, so that first OnEnable does not register
    /// the controller; the first registration then happens in Start.
    /// </summary>
    private bool m_initialised;
    /// <summary>
    /// Keyed by button instance ID, so repeated searches do not add the same button twice.
    /// </summary>
    private Dictionary<int, ButtonState> m_UIButtons = new Dictionary<int, ButtonState>();
    /// <summary>
    /// int.MinValue means no layer is saved; any other value is the layer to restore when input is
    /// given back.
    /// </summary>
    private int m_oldLayer = int.MinValue;

    /// <summary>
    /// True between Darken and the next Highlight or ResetState; EnableInput reads it to capture
    /// input state once and to restore it only if it was captured.
    /// </summary>
    private bool m_darkenActive;
    private Material m_darkening3DMaterial;
    private Material m_darkeningUIMaterial;
    /// <summary>
    /// Scale the highlight tween pulses around, and the scale that Darken and ResetState snap back
    /// to.
    /// </summary>
    private Vector3 m_originalScale;

    public string GetControllerId()
    {
        return m_controllerId;
    }

    /// <summary>
    /// The system's dictionary is keyed by id, so the controller is removed under the old id before
    /// the id changes and added under the new one. A null or empty id on either side skips that
    /// step. The add happens whether or not the component is enabled.
    /// </summary>
    public void SetControllerId(string in_controllerId)
    {
        if(!string.IsNullOrEmpty(m_controllerId))
        {
            SceneSingleton<DarkeningSystem>.GetInstance().RemoveController(this);
        }

        m_controllerId = in_controllerId;

        if(!string.IsNullOrEmpty(m_controllerId))
        {
            SceneSingleton<DarkeningSystem>.GetInstance().AddController(this);
        }
    }

    private void Awake()
    {
        Material stencilMaterial = AssetBundleLoaderSystem.LoadResource<Material>(k_material3DPath, ".mat");
        // Per-controller copy, so the stencil value set on it affects only this hierarchy.
        m_darkening3DMaterial = Instantiate(stencilMaterial);
        // Instantiate appends "(Clone)" to the name; copying the original name back lets
        // ComponenentsSearch recognise an already attached copy by name.
        m_darkening3DMaterial.name = stencilMaterial.name;

        Material stencilUIMaterial = AssetBundleLoaderSystem.LoadResource<Material>(k_materialUIPath, ".mat");
        m_darkeningUIMaterial = Instantiate(stencilUIMaterial);
        m_darkeningUIMaterial.name = stencilUIMaterial.name;

        ComponenentsSearch();
        m_darkenActive = false;
        // Starts with the darken stencil value written.
        EnableHighlighting(false);
    }

    /// <summary>
    /// Collects the hierarchy's renderers, images and buttons, then attaches the stencil materials.
    /// Matching is by material name, so a renderer that already carries a material of that name is
    /// left alone, and running the search again (Highlight with refresh) adds nothing twice.
    /// </summary>
    private void ComponenentsSearch()
    {
        List<Renderer> renderers = new List<Renderer>();
        List<Image> UIImages = new List<Image>();
        RetrieveRecursivelyReferences(gameObject.transform, ref renderers, ref UIImages, ref m_UIButtons);
        if (renderers.Count > 0)
        {
            for (int i = 0; i < renderers.Count; i++)
            {
                List<Material> materialsList = new List<Material>(renderers[i].sharedMaterials);
                bool hasStencil = false;
                for (int x = 0; x < materialsList.Count; x++)
                {
                    if (materialsList[x] != null && materialsList[x].name == m_darkening3DMaterial.name)
                    {
                        hasStencil = true;
                        break;
                    }
                }

                if (!hasStencil)
                {
                    // Appending to sharedMaterials adds the stencil writer as an extra material
                    // after the renderer's existing ones.
                    materialsList.Add(m_darkening3DMaterial);
                    renderers[i].sharedMaterials = materialsList.ToArray();
                }
            }
        }

        if(UIImages.Count > 0)
        {
            for(int i = 0; i < UIImages.Count; i++)
            {
                if (UIImages[i].material == null || UIImages[i].material.name != m_darkeningUIMaterial.name)
                {
                    // The image's previous material is replaced outright.
                    UIImages[i].material = m_darkeningUIMaterial;
                }
            }
        }
    }

    /// <summary>
    /// Runs after the first OnEnable has set m_initialised, so this is where the controller first
    /// registers.
    /// </summary>
    private void Start()
    {
        Activate(true);
    }

    /// <summary>
    /// in_enable true adds the controller to DarkeningSystem and false removes it; nothing is
    /// registered while the id is empty or before the first OnEnable has finished.
    /// </summary>
    private void Activate(in bool in_enable)
    {
        // While a scale tween runs, the current scale is mid-pulse, so the stored original is
        // refreshed only when no tween is active on the transform.
        if (!DOTween.IsTweening(transform))
        {
            m_originalScale = transform.localScale;
        }

        if (m_initialised && !string.IsNullOrEmpty(m_controllerId))
        {
            DarkeningSystem darkeningSystem = SceneSingleton<DarkeningSystem>.GetInstance();
            if(darkeningSystem != null)
            {
                if(in_enable)
                {
                    darkeningSystem.AddController(this);
                }
                else
                {
                    darkeningSystem.RemoveController(this);
                }
            }
        }
    }

    private void OnEnable()
    {
        // Called before m_initialised is set, so the very first enable only records the scale and
        // leaves registration to Start; later re-enables register here.
        Activate(true);
        m_initialised = true;
    }

    private void OnDisable()
    {
        Activate(false);
    }

    public void Darken()
    {
        // Runs while m_darkenActive is still false, so buttons and layer are captured. Setting the
        // flag afterwards stops a second Darken from capturing the already disabled buttons as
        // their originals.
        EnableInput(false);
        EnableHighlighting(false);
        transform.DOKill();
        transform.localScale = m_originalScale;

        m_darkenActive = true;
    }

    /// <summary>
    /// EnableInput(true) restores input only if Darken had captured it. With
    /// m_playHighlightAnimation set and an original scale of (2, 2, 2), the object pulses between 2
    /// and 2.1 (1.05 times) over one second each way, looping without end (-1 loops) until DOKill
    /// stops it.
    /// </summary>
    public void Highlight(bool in_refreshComponents)
    {
        if(in_refreshComponents)
        {
            ComponenentsSearch();
        }

        EnableInput(true);
        EnableHighlighting(true);

        if(m_playHighlightAnimation)
        {
            transform.DOScale(m_originalScale * k_scaleRatio, k_scaleTime).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
        }

        m_darkenActive = false;
    }

    /// <summary>
    /// Returns to the neutral look: input restored if it was captured, stencil set back to the
    /// darken value, tween stopped and scale reset.
    /// </summary>
    public void ResetState()
    {
        EnableInput(true);
        EnableHighlighting(false);
        transform.DOKill();
        transform.localScale = m_originalScale;

        m_darkenActive = false;
    }

    /// <summary>
    /// Acts only on a state change. Disabling while not yet darkened saves each button's
    /// interactable value, turns it off, and moves the object from the selectable layer to the
    /// default one. Enabling while darkened puts both back. Other combinations do nothing.
    /// </summary>
    private void EnableInput(in bool in_enable)
    {
        if(m_controlInteraction)
        {
            if(in_enable && m_darkenActive)
            {
                List<int> allButtonKeys = new List<int>(m_UIButtons.Keys);
                for (int i = 0; i < allButtonKeys.Count; i++)
                {
                    ButtonState buttonState = m_UIButtons[allButtonKeys[i]];
                    buttonState.m_button.interactable = buttonState.m_isInteractable;
                }

                if(m_oldLayer != int.MinValue)
                {
                    gameObject.layer = m_oldLayer;
                    m_oldLayer = int.MinValue;
                }
            }
            else if(!in_enable && !m_darkenActive)
            {
                List<int> allButtonKeys = new List<int>(m_UIButtons.Keys);
                for (int i = 0; i < allButtonKeys.Count; i++)
                {
                    ButtonState buttonState = m_UIButtons[allButtonKeys[i]];
                    buttonState.m_isInteractable = buttonState.m_button.interactable;
                    buttonState.m_button.interactable = false;
                }

                // The layer is saved and swapped only when the object is on the selectable layer.
                if(LayerUtils.IsSameLayer(gameObject.layer, LayerConstant.SELECTABLE))
                {
                    m_oldLayer = gameObject.layer;
                    gameObject.layer = LayerUtils.LayerConstantToLayer(LayerConstant.DEFAULT);
                }
            }
        }
    }

    private void EnableHighlighting(in bool in_enable)
    {
        // Both materials write with mask 128, so only the top stencil bit changes: 255 sets it for
        // highlight and 0 clears it for darken. PostProcessController reads the same bit with the
        // same mask.
        float stencilValue = in_enable ? PostProcessController.k_highlightStencilID : PostProcessController.k_darkenStencilID;
        if (m_darkening3DMaterial != null)
        {
            m_darkening3DMaterial.SetFloat("_Stencil", stencilValue);
            m_darkening3DMaterial.SetFloat("_StencilWriteMask", PostProcessController.k_stencilMask);
        }
        if(m_darkeningUIMaterial != null)
        {
            m_darkeningUIMaterial.SetFloat("_ExtraStencil", stencilValue);
            m_darkeningUIMaterial.SetFloat("_ExtraStencilWriteMask", PostProcessController.k_stencilMask);
        }
    }

    /// <summary>
    /// Walks the hierarchy depth-first from in_parentNode, appending into the caller's collections.
    /// </summary>
    private void RetrieveRecursivelyReferences(
        in Transform in_parentNode,
        ref List<Renderer> inout_renderers,
        ref List<Image> inout_UIImages,
        ref Dictionary<int, ButtonState> inout_UIButtons
        )
    {
        if (m_controlMeshRenderers)
        {
            Renderer[] renderer = in_parentNode.GetComponents<Renderer>();
            if(renderer != null && renderer.Length > 0)
            {
                foreach(Renderer r in renderer)
                {
                    // Exact type check, so particle system renderers get no stencil material.
                    if(r.GetType() != typeof(ParticleSystemRenderer))
                    {
                        inout_renderers.Add(r);
                    }
                }
            }
        }

        if(m_controlUIRenderers)
        {
            Image[] UIImage = in_parentNode.GetComponents<Image>();
            if(UIImage != null && UIImage.Length > 0)
            {
                inout_UIImages.AddRange(UIImage);
            }
        }

        if(m_controlInteraction)
        {
            Button[] UIButton = in_parentNode.GetComponents<Button>();
            if(UIButton != null)
            {
                for(int i = 0; i < UIButton.Length; i++)
                {
                    if(!inout_UIButtons.ContainsKey(UIButton[i].GetInstanceID()))
                    {
                        // White as the disabled colour means a button made non-interactable while
                        // darkened keeps its normal colours instead of taking a disabled tint.
                        ColorBlock colours = UIButton[i].colors;
                        colours.disabledColor = Color.white;
                        UIButton[i].colors = colours;
                        inout_UIButtons.Add(UIButton[i].GetInstanceID(), new ButtonState(UIButton[i], UIButton[i].interactable));
                    }
                }
            }
        }

        for (int i = 0; i < in_parentNode.childCount; i++)
        {
            Transform child = in_parentNode.GetChild(i);
            // A child holding its own DarkeningController is skipped together with its whole
            // subtree, leaving those objects to that controller.
            if (child.GetComponent<DarkeningController>() == null)
            {
                RetrieveRecursivelyReferences(child, ref inout_renderers, ref inout_UIImages, ref inout_UIButtons);
            }
        }
    }
}
