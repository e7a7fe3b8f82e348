/*
 * Wraps the fruit's animator triggers, its grow sound and the renderer that is hidden on
 * destruction and shown again by the grow state.
 */
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(Animator))]
public class FruitViewController : RoomBehaviour
{
    private const string k_hitStateTrigger = "ToHit";
    private const string k_growStateTrigger = "ToGrow";

    [Tooltip("Renderer to turn on and off when the fruit is destroyed and regrown")]
    public Renderer m_fruitRenderer;

    private Animator m_animator;

    protected sealed override void OnRoomStart()
    {
        m_animator = GetComponent<Animator>();
    }

    public void ShowHit()
    {
        m_animator.SetTrigger(k_hitStateTrigger);
    }

    public void ShowDestroy()
    {
        m_fruitRenderer.enabled = false;
    }

    public void ShowGrow()
    {
        // The renderer stays off here; FruitGrowStateMecanimBehaviour shows it on entering the
        // grow state.
        m_animator.SetTrigger(k_growStateTrigger);

        AppSingleton<AudioSystem>.GetInstance().Play("FruitGrow", 0, 0);
    }

    public void ShowFruit()
    {
        m_fruitRenderer.enabled = true;
    }

    public Bounds GetRendererBounds()
    {
        // World-space bounds, which FruitController uses to size the capsule and the free area.
        return m_fruitRenderer.bounds;
    }

    public bool IsRendererEnable()
    {
        return m_fruitRenderer.enabled;
    }
}
