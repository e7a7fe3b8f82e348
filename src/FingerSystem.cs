/*
 * Shows a tutorial finger on a UI canvas that slides onto the current launchable and then either
 * drags away from the aim target with a sliding arrow, or stays put with pulsing circles as a tap
 * hint. The public ShowAimGuide records world-space source and destination positions and arms a
 * one-second timer. Update counts that timer down and, when it runs out, starts a chain of DOTween
 * tweens in which each step is created in the previous step's OnComplete. While the guide is
 * showing, Update also animates the circles or arrow every frame whenever the effects object is
 * active. At the end of a cycle the timer is re-armed for another repeat, or HideAimGuide kills
 * the tweens and hides the root. Named disable demands block new guides while any remain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// A scene-level singleton that handles displaying an aiming finger for tutorials.
/// DO NOT ATTACH TO ANY OBJECTS IN A PREFAB, please.
/// </summary>
public class FingerSystem : SceneSingleton<FingerSystem>
{
    /// <summary>
    /// Exact scene object names looked up with GameObject.Find in Start; if a name here does not
    /// match the scene, Find returns null and Start throws when it dereferences the result.
    /// </summary>
    const string k_canvasName = "FingerCanvas";
    const string k_rootName = "TutorialFinger";
    const string k_fingerEffects = "FingerEffects";
    const string k_fingerName = "Finger";
    const string k_circleName = "Circle";
    const string k_arrowContainerName = "ArrowContainer";
    const string k_arrowName = "Arrow";

    // Animation constants
    const int k_numCircles = 2;
    const int k_NumCirclesDrag = 1;
    const float k_circleStartScale = 0.0f;
    const float k_circleEndScale = 2.0f;
    const float k_circleAnimationPeriod = 1.0f;
    /// <summary>
    /// Fraction of the canvas-space distance between source and destination that the finger drags,
    /// moving away from the destination.
    /// </summary>
    const float k_dragDist = 0.35f;
    const float k_arrowStartPosition = 0.0f;
    /// <summary>
    /// Arrow slide length as a fraction of canvas height; on a 1920-high canvas the arrow travels
    /// from 0 to 288 units each period.
    /// </summary>
    const float k_arrowEndPosition = 0.15f;
    const float k_arrowAnimationPeriod = 1.0f;
    readonly Vector3 k_bigFingerScale = new Vector3(1.5f, 1.5f, 0);
    readonly Vector3 k_regularFingerScale = Vector3.one;
    const float k_aimGuideInitialDelay = 1.0f;
    const float k_fadeInTime = 0.5f;
    const float k_scaleUpTime = 1.0f;
    const float k_moveTime = 1.0f;
    const float k_dragTime = 1.0f;
    const float k_waitToDragTime = 0.5f;
    const float k_scaleDownTime = 0.25f;
    const float k_waitTime = 3.0f;
    const float k_fadeOutTime = 0.5f;
    /// <summary>
    /// Fraction of canvas height added to the source's y to get the finger's starting y; 0.2 of
    /// 1920 is 384 units.
    /// </summary>
    const float k_fingerYRelativeOffset = 0.2f;
    /// <summary>
    /// Seconds from the end of a repeating cycle's fade-out to the start of the next one, counted
    /// down by Update on the same timer as the initial delay.
    /// </summary>
    const float k_aimGuidePeriod = 10.0f;

    // Scene geometry
    private GameObject m_root;
    private Canvas m_canvas;
    private Vector2 m_canvasSize;
    private GameObject m_finger;
    private GameObject m_fingerEffects;
    private GameObject m_arrow;
    private Image m_arrowImage;
    private RectTransform m_arrowRectTransform;
    private RectTransform m_arrowContainerRectTransform;
    /// <summary>
    /// Index i holds the object named Circle{i}; the three arrays share this indexing and all have
    /// length k_numCircles.
    /// </summary>
    private GameObject[] m_circles = new GameObject[k_numCircles];
    private Image[] m_circleImages = new Image[k_numCircles];
    private RectTransform[] m_circleRectTransforms = new RectTransform[k_numCircles];

    // Animation
    private float m_circleAnimationTimer;
    private float m_arrowAnimationTimer;
    private Tweener m_fingerFadeInTween;
    private Tweener m_fingerPositionTween;
    private Tweener m_fingerScaleUpTween;
    private Tweener m_fingerScaleDownTween;
    private Tweener m_fingerWaitTween;
    private Tweener m_fingerDragTween;
    private Tweener m_fingerFadeOutTween;

    // State
    private bool m_showingAimGuide;
    private float m_aimGuideTimer;
    private Vector3 m_aimGuideSource;
    private Vector3 m_aimGuideDestination;
    /// <summary>
    /// HideAimGuide does not clear this, so IsRepeating keeps returning the last requested value
    /// after the guide is hidden.
    /// </summary>
    private bool m_repeat;
    /// <summary>
    /// Read by Update to choose the tap or aim view, and read every frame by UpdateView to choose
    /// circles or arrow.
    /// </summary>
    private bool m_isTap;

    // m_disable holds a string that is a key denoting why the demand to not show the finger is queued
    // i.e. the loser screen or the pause screen
    private HashSet<string> m_disable = new HashSet<string>();

    private void Start()
    {
        // GameObject.Find only returns active objects, so every lookup must run while the finger
        // hierarchy is still active, before m_root is deactivated at the end of Start.
        m_root = GameObject.Find(k_rootName).gameObject;
        m_canvas = GameObject.Find(k_canvasName).GetComponent<Canvas>();
        // The canvas size is captured once, so offsets derived from it later do not follow a
        // resized canvas.
        m_canvasSize = m_canvas.GetComponent<RectTransform>().sizeDelta;
        m_finger = GameObject.Find(k_fingerName).gameObject;
        m_fingerEffects = GameObject.Find(k_fingerEffects).gameObject;

        // Acquire circle GameObjects
        for (int i = 0; i < k_numCircles; ++i)
        {
            // Builds the names Circle0, Circle1 and so on, up to k_numCircles - 1.
            string circleObjectName = k_circleName + i.ToString();
            m_circles[i] = GameObject.Find(circleObjectName).gameObject;
            m_circleImages[i] = m_circles[i].GetComponent<Image>();
            m_circleRectTransforms[i] = m_circles[i].GetComponent<RectTransform>();
        }

        // Acquire arrow & container GameObjects
        GameObject arrowContainer = GameObject.Find(k_arrowContainerName).gameObject;
        m_arrowContainerRectTransform = arrowContainer.GetComponent<RectTransform>();
        m_arrow = GameObject.Find(k_arrowName).gameObject;
        m_arrowImage = m_arrow.GetComponent<Image>();
        m_arrowRectTransform = m_arrowImage.GetComponent<RectTransform>();

        // Hide finger
        m_root.SetActive(false);
    }

    private void Update()
    {
        if (m_showingAimGuide)
        {
            if (m_aimGuideTimer > 0.0f)
            {
                m_aimGuideTimer -= Time.getDeltaTime(Time.Channel.GAME_UNSCALED);
                // Fires only on the frame the timer crosses zero. The view methods leave it
                // non-positive, so a cycle starts once and does not start again until its fade-out
                // re-arms the timer.
                if (m_aimGuideTimer <= 0.0f)
                {
                    if (m_isTap)
                    {
                        ShowTapGuideView();
                    }
                    else
                    {
                        ShowAimGuideView();
                    }
                }
            }
            // Runs every frame while a guide is showing, including the wait between cycles; it
            // draws effects only when m_fingerEffects is active.
            UpdateView();
        }
    }

    private void UpdateCircles()
    {
        m_circleAnimationTimer += Time.getDeltaTime(Time.Channel.GAME_UNSCALED);
        float timer = m_circleAnimationTimer;
        for (int i = 0; i < k_numCircles; ++i)
        {
            // Note: We don't care about higher bits of the floating point.
            float cycledTime = timer - (int)((timer) / k_circleAnimationPeriod);
            // Because the period is 1.0, cycledTime is the fractional part of the timer, and Lerp
            // clamps it to 0..1. At a timer of 2.3 the scale is 0.6 and the alpha is 0.7.
            float scale = Mathf.Lerp(k_circleStartScale, k_circleEndScale, cycledTime);
            m_circleRectTransforms[i].localScale = new Vector3(scale, scale, scale);

            Color color = Color.white;
            color.a -= cycledTime;
            m_circleImages[i].color = color;

            // Each following circle runs half a period ahead. At a timer of 2.3 the second circle
            // uses 2.8, giving scale 1.6 and alpha 0.2, so the two pulses alternate.
            timer += k_circleAnimationPeriod * 0.5f;
        }
    }

    /// <summary>
    /// Only zeroes the alpha; the scale stays as it was until the next UpdateCircles call.
    /// </summary>
    private void HideCircles()
    {
        for (int i = 0; i < k_numCircles; ++i)
        {
            Color color = Color.white;
            color.a = 0.0f;
            m_circleImages[i].color = color;
        }
    }

    private void HideArrow()
    {
        Color color = Color.white;
        color.a = 0.0f;
        m_arrowImage.color = color;
    }

    private void UpdateArrow()
    {
        m_arrowAnimationTimer += Time.getDeltaTime(Time.Channel.GAME_UNSCALED);

        // Note: We don't care about higher bits of the floating point.
        float cycledTime = m_arrowAnimationTimer - (int)((m_arrowAnimationTimer) / k_arrowAnimationPeriod);
        // Moves the arrow along its container's local y from 0 to 15% of canvas height. Since the
        // container is rotated toward the drag direction, the arrow slides the way the finger will
        // drag, fading from alpha 1 to 0 as it goes.
        float offset = Mathf.Lerp(k_arrowStartPosition, k_arrowEndPosition * m_canvasSize.y, cycledTime);
        m_arrowRectTransform.anchoredPosition = new Vector3(0.0f, offset);

        Color color = Color.white;
        color.a -= cycledTime;
        m_arrowImage.color = color;
    }

    private void UpdateView()
    {
        // The effects object is active only from the end of the scale-down until the wait tween
        // completes, so the circles and arrow animate only in that window.
        if (m_fingerEffects.activeSelf)
        {
            if (m_isTap)
            {
                UpdateCircles();
                // Hiding the other effect every frame stops a stale arrow or circle from showing
                // if m_isTap changes while a guide is on screen.
                HideArrow();
            }
            else
            {
                UpdateArrow();
                HideCircles();
            }
        }
    }

    private void ShowFinger()
    {
        m_root.SetActive(true);
    }

    private void HideFinger()
    {
        m_root.SetActive(false);
    }

    private void ShowAimGuide(Vector3 in_source, Vector3 in_destination, bool in_repeat = true)
    {
        // Requests made while a guide is already showing are ignored, and the first source,
        // destination and repeat flag are kept until HideAimGuide.
        if (!m_showingAimGuide)
        {
            m_showingAimGuide = true;
            m_aimGuideTimer = k_aimGuideInitialDelay;
            m_aimGuideSource = in_source;
            m_aimGuideDestination = in_destination;
            m_repeat = in_repeat;
        }
    }

    /// <summary>
    /// We use this to early-exit DOTween callbacks so that our finger animations don't
    /// "play through" if we call HideAimGuide in the middle of an animation process.
    /// </summary>
    public bool IsRepeating() { return m_repeat; }

    /// <summary>
    /// Display an animated it on the screen, guiding the user to aim.
    /// </summary>
    /// <param name="in_repeat">True to repeat the aim guide indefinitely.</param>
    /// <param name="in_isTap">True to show tap shape.</param>
    public void ShowAimGuide(bool in_repeat = true, bool in_isTap = false)
    {
        // Any outstanding disable key blocks new guides; a guide that was already showing was
        // hidden when the key was added.
        if (IsDisabledByDemand())
        {
            return;
        }
        // This is set before the private overload checks whether a guide is already showing, so it
        // also switches the effects of a guide in progress.
        m_isTap = in_isTap;
        AimingSystem aimingSystem = AimingSystem.GetInstance();
        // With no aiming system instance, nothing is shown and no warning is logged.
        if (aimingSystem != null)
        {
            Maybe<GameObject> maybeLaunchable = LauncherSystem.GetInstance().GetCurrentLaunchable();
            if (!maybeLaunchable.HasValue())
            {
                LogUtils.WarningLog(string.Format("{0}::ShowAimGuide - Could not find current launchable, bailing on showing aim guide", GetType()));
                return;
            }

            Vector3 source = maybeLaunchable.GetValue().transform.position;
            Vector3 destination = aimingSystem.GetActiveGuideTransformPosition();
            // A zero destination is replaced by a point one world unit further along z from the
            // launchable, so source and destination differ.
            if (destination == Vector3.zero)
            {
                // In case we're at the first turn
                destination = source;
                destination.z += 1;
            }

            ShowAimGuide(source, destination, in_repeat);
        }
    }

    /// <summary>
    /// Hide the aim guide controls.
    /// </summary>
    public void HideAimGuide()
    {
        // Only acts on a showing guide, so further calls have no effect.
        if (m_showingAimGuide)
        {
            m_showingAimGuide = false;

            // Each later animation step is created in the previous tween's OnComplete. Killing the
            // running tweens stops that chain, so no further steps start after hiding.
            if (m_fingerFadeInTween != null)
            {
                m_fingerFadeInTween.Kill();
            }

            if (m_fingerPositionTween != null)
            {
                m_fingerPositionTween.Kill();
            }

            if (m_fingerScaleUpTween != null)
            {
                m_fingerScaleUpTween.Kill();
            }

            if (m_fingerScaleDownTween != null)
            {
                m_fingerScaleDownTween.Kill();
            }

            if (m_fingerFadeOutTween != null)
            {
                m_fingerFadeOutTween.Kill();
            }

            if (m_fingerWaitTween != null)
            {
                m_fingerWaitTween.Kill();
            }

            if (m_fingerDragTween != null)
            {
                m_fingerDragTween.Kill();
            }

            // Deactivates the root only. The view methods reset the colour and position before the
            // next cycle, while the scale tweens up from whatever value it was left at.
            HideFinger();
        }
    }

    /// <summary>
    /// One aim cycle lasts about 3.25 s: move for 1 s, scale down for 0.25 s, show effects for 0.5
    /// s, drag for 1 s and fade out for 0.5 s.
    /// </summary>
    private void ShowAimGuideView()
    {
        // Convert source & destination to canvas space
        Vector2 source = UIUtils.WorldToCanvas(m_canvas, m_aimGuideSource);
        Vector2 destination = UIUtils.WorldToCanvas(m_canvas, m_aimGuideDestination);
        // direction points from the destination back to the source in canvas space; for example,
        // source (100, 200) and destination (100, 500) give (0, -300).
        Vector2 direction = new Vector2(
            source.x - destination.x,
            source.y - destination.y);
        // Animation sequence:
        RectTransform rootRectTransform = m_root.GetComponent<RectTransform>();

        // 1. Make the finger visible, hide the other effects.
        ShowFinger();
        m_fingerEffects.SetActive(false);

        // 2. Rotate the arrow in the direction we aim.
        float dirAngle = Mathf.Atan2(-direction.x, direction.y);
        // The z and w parts are the sine and cosine of half the angle, a rotation about z.
        m_arrowContainerRectTransform.rotation = new Quaternion(0, 0,
            Mathf.Sin(dirAngle * 0.5f),
            Mathf.Cos(dirAngle * 0.5f));

        Image fingerImage = m_finger.GetComponent<Image>();
        // Starts fully transparent so the fade-in runs alpha from 0 to 1; the setter forces RGB to
        // white.
        fingerImage.color = Color.clear;
        // Fade-in, scale-up and the move below all start in this same frame and run in parallel;
        // only the move's completion continues the sequence.
        m_fingerFadeInTween = DOTween.To(
            () => fingerImage.color.a,
            x => fingerImage.color = new Color(1.0f, 1.0f, 1.0f, x),
            1.0f,
            k_fadeInTime);

        // 3. Position the finger at a predefined offset:
        float aimOffset = m_canvasSize.y * k_fingerYRelativeOffset;

        // 4. Scale up the finger.
        m_fingerScaleUpTween = DOTween.To(
              () => rootRectTransform.localScale,
              x => rootRectTransform.localScale = x,
              k_bigFingerScale,
              k_scaleUpTime);

        // The finger starts at half the canvas width and aimOffset past the source's y, for
        // example (540, source.y + 384) on a 1080 by 1920 canvas, and then moves to the source.
        Vector2 outsideLocation = new Vector2(
            m_canvasSize.x * 0.5f,
            source.y + aimOffset);
        rootRectTransform.anchoredPosition = outsideLocation;

        // 5. Move the finger.
        m_fingerPositionTween = DOTween.To(
            () => rootRectTransform.anchoredPosition,
            x => rootRectTransform.anchoredPosition = x,
            source,
            k_moveTime)
            .OnComplete(delegate (/*TweenCallback*/)
            {
                // Runs after the one-second move: the finger shrinks back to regular scale in 0.25
                // s, and then the effects are switched on.
                m_fingerScaleDownTween = DOTween.To(
                    () => rootRectTransform.localScale,
                    x => rootRectTransform.localScale = x,
                    k_regularFingerScale,
                    k_scaleDownTime)
                    .OnComplete(delegate (/*TweenCallback*/)
                    {
                        m_fingerEffects.SetActive(true);

                        // Serves only as a delay of k_waitToDragTime; its completion hides the
                        // effects and starts the drag.
                        m_fingerWaitTween = DOTween.To(
                            (x) => { }, // No setter technically
                            0.0f,
                            0.0f,
                            k_waitToDragTime)
                            .OnComplete(delegate (/*TweenCallback*/)
                            {
                                m_fingerEffects.SetActive(false);

                                // Drags away from the destination by 35% of the separation; with
                                // direction (0, -300), the finger goes from (100, 200) to (100,
                                // 95).
                                Vector2 finalDestination = source + direction * k_dragDist;
                                m_fingerDragTween = DOTween.To(
                                    () => rootRectTransform.anchoredPosition,
                                    x => rootRectTransform.anchoredPosition = x,
                                    finalDestination,
                                    k_dragTime)
                                    .OnComplete(delegate (/*TweenCallback*/)
                                    {
                                        m_fingerFadeOutTween = DOTween.To(
                                            () => fingerImage.color.a,
                                            x => fingerImage.color = new Color(1.0f, 1.0f, 1.0f, x),
                                            0.0f,
                                            k_fadeOutTime)
                                            .OnComplete(delegate (/*TweenCallback*/)
                                            {
                                                // Checked when the fade-out finishes: repeating
                                                // re-arms Update's timer for another cycle ten
                                                // seconds later; otherwise the guide hides itself.
                                                if (m_repeat)
                                                {
                                                    m_aimGuideTimer = k_aimGuidePeriod;
                                                }
                                                else
                                                {
                                                    HideAimGuide();
                                                }
                                            });
                                    });
                            });
                    });
            });
    }

    /// <summary>
    /// Same opening as the aim view, but after the scale-down the effects stay on for k_waitTime
    /// and there is no drag, so the finger stays on the source and a cycle lasts about 4.75 s.
    /// </summary>
    private void ShowTapGuideView()
    {
        // Convert source & destination to canvas space
        Vector2 source = UIUtils.WorldToCanvas(m_canvas, m_aimGuideSource);
        Vector2 destination = UIUtils.WorldToCanvas(m_canvas, m_aimGuideDestination);
        Vector2 direction = new Vector2(
            source.x - destination.x,
            source.y - destination.y);
        // Animation sequence:
        RectTransform rootRectTransform = m_root.GetComponent<RectTransform>();

        // 1. Make the finger visible, hide the other effects.
        ShowFinger();
        m_fingerEffects.SetActive(false);

        // 2. Rotate the arrow in the direction we aim.
        float dirAngle = Mathf.Atan2(-direction.x, direction.y);
        // The arrow container is rotated here too, although in tap mode UpdateView keeps the arrow
        // hidden.
        m_arrowContainerRectTransform.rotation = new Quaternion(0, 0,
            Mathf.Sin(dirAngle * 0.5f),
            Mathf.Cos(dirAngle * 0.5f));

        Image fingerImage = m_finger.GetComponent<Image>();
        fingerImage.color = Color.clear;
        m_fingerFadeInTween = DOTween.To(
            () => fingerImage.color.a,
            x => fingerImage.color = new Color(1.0f, 1.0f, 1.0f, x),
            1.0f,
            k_fadeInTime);

        // 3. Position the finger at a predefined offset:
        float aimOffset = m_canvasSize.y * k_fingerYRelativeOffset;

        // 4. Scale up the finger.
        m_fingerScaleUpTween = DOTween.To(
              () => rootRectTransform.localScale,
              x => rootRectTransform.localScale = x,
              k_bigFingerScale,
              k_scaleUpTime);

        Vector2 outsideLocation = new Vector2(
            m_canvasSize.x * 0.5f,
            source.y + aimOffset);
        rootRectTransform.anchoredPosition = outsideLocation;

        // 5. Move the finger.
        m_fingerPositionTween = DOTween.To(
            () => rootRectTransform.anchoredPosition,
            x => rootRectTransform.anchoredPosition = x,
            source,
            k_moveTime)
            .OnComplete(delegate (/*TweenCallback*/)
            {
                m_fingerScaleDownTween = DOTween.To(
                    () => rootRectTransform.localScale,
                    x => rootRectTransform.localScale = x,
                    k_regularFingerScale,
                    k_scaleDownTime)
                    .OnComplete(delegate (/*TweenCallback*/)
                    {
                        m_fingerEffects.SetActive(true);

                        m_fingerWaitTween = DOTween.To(
                            (x) => { }, // No setter technically
                            0.0f,
                            0.0f,
                            k_waitTime)
                            .OnComplete(delegate (/*TweenCallback*/)
                            {
                                m_fingerEffects.SetActive(false);
                                m_fingerFadeOutTween = DOTween.To(
                                    () => fingerImage.color.a,
                                    x => fingerImage.color = new Color(1.0f, 1.0f, 1.0f, x),
                                    0.0f,
                                    k_fadeOutTime)
                                    .OnComplete(delegate (/*TweenCallback*/)
                                    {
                                        if (m_repeat)
                                        {
                                            m_aimGuideTimer = k_aimGuidePeriod;
                                        }
                                        else
                                        {
                                            HideAimGuide();
                                        }
                                    });
                            });
                    });
            });
    }

    /// <summary>
    /// add a demand to disable the finger visual presence by keeping track of the string that lives in m_disable
    /// </summary>
    /// <param name="in_key"> caller object </param>
    public void AddDisableDemand(string in_key)
    {
        // A HashSet ignores a repeated key, so one RemoveDisableDemand clears it however many
        // times it was added; any showing guide is hidden at once.
        m_disable.Add(in_key);
        HideAimGuide();
    }

    /// <summary>
    /// remove a demand to disable the finger visual presence by keeping track of the string that lives in m_disable
    /// </summary>
    /// <param name="in_key"> caller object </param>
    public void RemoveDisableDemand(string in_key)
    {
        // Removing the last key does not re-show the guide, so ShowAimGuide must be called again;
        // removing an absent key does nothing.
        m_disable.Remove(in_key);
    }

    /// <summary>
    ///checks if the visual finger is disabled based on a demand to disable
    /// </summary>
    /// <returns>true if some system wants to not show the finger, false otherwise</returns>
    public bool IsDisabledByDemand()
    {
        return m_disable.Count > 0;
    }
 }
