/*
 * Scales an indicator between hidden (scale 0) and shown (scale 2) over a quarter second with
 * DOTween, deactivating the object once hidden. Every Show or Hide kills the running tween first,
 * so a pending Hide's completion cannot deactivate an indicator that was just shown again.
 */
using UnityEngine;

using DG.Tweening;

public class PowerupIndicatorController : MonoBehaviour
{
    const float k_hideScale = 0f;
    const float k_showScale = 2f;
    const float k_scaleTimer = 0.25f;
    Tweener m_scaleTween;

    void OnDestroy()
    {
        KillScaleTween();
    }

    void KillScaleTween()
    {
        if (m_scaleTween != null)
        {
            m_scaleTween.Kill();
        }
    }

    public void Hide( bool in_immediate = false )
    {
        KillScaleTween();
        if (in_immediate)
        {
            // An immediate hide skips the tween and deactivates at once.
            transform.localScale = Vector3.one * k_hideScale;
            gameObject.SetActive(false);
        }
        else
        {
            m_scaleTween = DOTween.To( (float x) => { transform.localScale = Vector3.one * x; }, k_showScale, k_hideScale, k_scaleTimer ).SetEase(Ease.InBack).OnComplete( () => { gameObject.SetActive(false); } );
        }
    }

    public void Show( bool in_immediate = false )
    {
        KillScaleTween();
        // Activated before scaling so the grow tween is visible from its first frame.
        gameObject.SetActive(true);

        if (in_immediate)
        {
            transform.localScale = Vector3.one * k_showScale;
        }
        else
        {
            m_scaleTween = DOTween.To( (float x) => { transform.localScale = Vector3.one * x; }, k_hideScale, k_showScale, k_scaleTimer ).SetEase(Ease.InBack);
        }
    }
}
