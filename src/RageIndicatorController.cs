/*
 * Holds the state for a scene-wide rage indicator. This includes the rage store, bird and base
 * transforms, the canvas with its radial fill, label and canvas group, three canvas scales, and
 * four tween handles. The class holds only fields, and none of them is read or written within it.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controls the UI element based on player rage.
/// </summary>
public class RageIndicatorController : SceneSingleton<RageIndicatorController>
{
    /// <summary>
    /// Pulse and fade durations, in seconds.
    /// </summary>
    private const float k_rageReadyPulseDuration = 0.5f;
    private const float k_rageIncreasePulseDuration = 0.25f;
    private const float k_indicatorFadeTime = 0.25f;

    private RageStorage m_rageStorage;
    private Transform m_birdTransform;
    private Transform m_baseTransform;
    private Transform m_canvasTransform;
    private BirdController m_birdController;
    private Image m_radialFill;
    private CanvasGroup m_canvasGroup;
    private TMP_Text m_textLabel;
    private Vector3 m_initialCanvasScale;
    private Vector3 m_canvasReadyScale;
    private Vector3 m_canvasIncreaseScale;

    private bool m_isRageFiring = false;

    private Tweener m_rageDeplete;
    private Tweener m_rageIncreasePulse;
    private Tweener m_rageReadyPulse;
    private Tweener m_fadeIndicator;

    private bool m_isInitialised = false;
    private bool m_fadingIndicatorIn = false;
    private bool m_roomComplete;
}
