/*
 * Scrolls a renderer's main texture offset each frame by speed times delta time, on either the
 * shared material or a per-renderer instance. The scroll type chooses the motion. LOOP wraps
 * forever, OSCILLATE reverses direction every period, LOOP_WITH_DELAY runs for the animation
 * length and then resets and waits, and ONCE stops when an axis reaches ±1. The running offset
 * starts from zero and is reduced modulo 1 before being written. Stop, Play and destruction write
 * the offset that was saved in Awake back to the material.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ScrollUVs : MonoBehaviour
{
    public enum MaterialType
    {
        /// <summary>
        /// renderer.material gives this renderer its own instance, so only this object scrolls.
        /// </summary>
        CLONE,
        /// <summary>
        /// The shared material is the asset every renderer using it draws with, so they all scroll
        /// together.
        /// </summary>
        SHARED
    }
    [Tooltip("Whether we use the shared material or clone a new material instance")]
    public MaterialType m_materialType = MaterialType.SHARED;
    [Tooltip("Scroll speed of material UVs (U, V)")]
    public Vector2 m_scrollSpeed;
    [Tooltip("Oscillation period in seconds")]
    public float m_oscillationTime;
    [Tooltip("Delay period in seconds")]
    public float m_delayTime;
    [Tooltip("Animation period in seconds")]
    public float m_animLength;

    [Tooltip("How the UVs scroll. LOOP - Wraps back around to start, OSCILLATE - Scrolls in one direction for a time and then reverses, FULLCYCLE_AND_WAIT - calling firecycle sends through one cycle then pauses")]
    public ScrollType m_scrollType;
    public enum ScrollType
    {
        LOOP,
        OSCILLATE,
        LOOP_WITH_DELAY,
        ONCE
    }

    private Vector2 m_uvOffsets;
    private Vector2 m_originalUVOffsets;
    private Material m_material;
    private float m_oscillationTimer;
    private float m_delayTimer;
    private float m_animTimer;
    private float dt;
    /// <summary>
    /// The direction is +1 or -1 and only OSCILLATE flips it.
    /// </summary>
    private float m_direction = 1.0f;
    bool m_stopped;

    private void Awake()
    {
        var renderer = GetComponent<Renderer>();

        switch (m_materialType)
        {
            case MaterialType.CLONE:
                m_material = renderer.material;
                break;

            case MaterialType.SHARED:
                m_material = renderer.sharedMaterial;
                break;
        }

        // This offset is the one that Stop, Play and OnDestroy restore.
        m_originalUVOffsets = m_material.mainTextureOffset;
    }
    private void Update()
    {
        if (m_stopped)
        {
            return;
        }

        dt = Time.getDeltaTime(Time.Channel.APP);

        switch (m_scrollType)
        {
            case ScrollType.OSCILLATE:
                {
                    m_oscillationTimer += dt;

                    // For example, with a period of 2 and a speed of (0.5,0), the offset rises for
                    // just over 2 seconds, then the timer resets and the offset falls.
                    if (m_oscillationTimer > m_oscillationTime)
                    {
                        m_oscillationTimer = 0f;
                        m_direction *= -1f;
                    }
                    break;
                }
            case ScrollType.LOOP_WITH_DELAY:
                {
                    // The delay timer starts at zero, so the first cycle runs at once. While it is
                    // positive the frame returns early and the offset holds.
                    if (m_delayTimer > 0f)
                    {
                        m_delayTimer -= dt;
                        return;
                    }
                    m_animTimer += dt;
                    // When a cycle ends, the offset resets to the original and the delay is armed.
                    // The rest of this frame still adds one step.
                    if (m_animTimer > m_animLength)
                    {
                        m_animTimer = 0.0f;
                        m_delayTimer = m_delayTime;
                        m_uvOffsets = m_originalUVOffsets;
                    }
                    break;
                }
            default:
                {
                    break;
                }
        }

        var uvOffsetX = m_uvOffsets.x + (dt * m_scrollSpeed.x * m_direction);
        var uvOffsetY = m_uvOffsets.y + (dt * m_scrollSpeed.y * m_direction);

        if (m_scrollType == ScrollType.ONCE)
        {
            // For example, at a speed of 0.5 per second the offset reaches 1 after about 2
            // seconds. Stop then restores the original, and the write below is skipped.
            if (uvOffsetX >= 1.0f || uvOffsetX <= -1.0f || uvOffsetY >= 1.0f || uvOffsetY <= -1.0f)
            {
                Stop();
            }
        }
        // C# % keeps the sign, so 1.2 becomes 0.2 and -1.2 becomes -0.2.
        m_uvOffsets.x = uvOffsetX % 1.0f;
        m_uvOffsets.y = uvOffsetY % 1.0f;

        if (!m_stopped)
        {
            m_material.mainTextureOffset = m_uvOffsets;
        }
    }

    /// <summary>
    /// Restoring here means a shared material is not left offset for other renderers.
    /// </summary>
    void OnDestroy()
    {
        if (m_material != null)
        {
            m_material.mainTextureOffset = m_originalUVOffsets;
        }
    }

    /// <summary>
    /// This resets the running offset to zero, not to the original offset saved in Awake.
    /// </summary>
    public void ResetOffset()
    {
        m_uvOffsets = Vector2.zero;
        if (m_material != null)
        {
            m_material.mainTextureOffset = m_uvOffsets;
        }
    }

    private void Stop()
    {
        m_material.mainTextureOffset = m_originalUVOffsets;
        m_stopped = true;
    }

    /// <summary>
    /// The running offset is not reset here, so scrolling resumes from its last wrapped value.
    /// </summary>
    public void Play()
    {
        if (m_material)
        {
            m_material.mainTextureOffset = m_originalUVOffsets;
        }
        m_stopped = false;
    }
}
