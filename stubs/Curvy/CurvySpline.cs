// Stand-in for the Curvy spline package: CurvySpline, a Catmull-Rom spline through the world positions
// of its control points (the CurvySplineSegment children of its object, in sibling order), with
// Curvy's TF (0..1, an equal share per segment) and distance measures. Curvy's enums (CurvyClamping,
// ...) are the game's own, in src/CurvySplineEnums.cs, which this project cannot see: MoveBy takes the
// clamping as a System.Enum and reads its value (0 Clamp, 1 Loop, 2 PingPong, as that enum has them).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Curvy
{
    /// <summary>Catmull-Rom evaluation shared by the Curvy stand-in; the game's `using Curvy;` names this namespace.</summary>
    internal static class CurvySplineMath
    {
        internal static Vector3 CatmullRom(Vector3 in_p0, Vector3 in_p1, Vector3 in_p2, Vector3 in_p3, float in_u)
        {
            float u2 = in_u * in_u;
            float u3 = u2 * in_u;
            return 0.5f * (2f * in_p1 + (in_p2 - in_p0) * in_u + (2f * in_p0 - 5f * in_p1 + 4f * in_p2 - in_p3) * u2 + (3f * in_p1 - in_p0 - 3f * in_p2 + in_p3) * u3);
        }
    }
}

/// <summary>A control point of a CurvySpline: a child of the spline's object.</summary>
public class CurvySplineSegment : MonoBehaviour
{
}

public class CurvySpline : MonoBehaviour
{
    private const int k_samplesPerSegment = 20;

    /// <summary>A closed spline also runs from its last control point back to its first.</summary>
    public bool Closed;

    private Vector3[] m_points = new Vector3[0];
    private float[] m_distances = new float[1];
    private int m_segmentCount;
    private bool m_builtClosed;

    public bool IsInitialized
    {
        get
        {
            Refresh();
            return m_segmentCount > 0;
        }
    }

    public float Length
    {
        get
        {
            Refresh();
            return m_distances[m_distances.Length - 1];
        }
    }

    /// <summary>World position at in_tf (0..1).</summary>
    public Vector3 Interpolate(float in_tf)
    {
        Refresh();
        if (m_segmentCount == 0)
        {
            return m_points.Length > 0 ? m_points[0] : transform.position;
        }
        float x = Mathf.Clamp01(in_tf) * m_segmentCount;
        int segment = Math.Min(m_segmentCount - 1, (int)x);
        return PointOnSegment(segment, x - segment);
    }

    public float TFToDistance(float in_tf)
    {
        Refresh();
        float x = Mathf.Clamp01(in_tf) * (m_distances.Length - 1);
        int i = Math.Min(m_distances.Length - 2, (int)x);
        if (i < 0)
        {
            return 0f;
        }
        return m_distances[i] + (m_distances[i + 1] - m_distances[i]) * (x - i);
    }

    public float DistanceToTF(float in_distance)
    {
        Refresh();
        int last = m_distances.Length - 1;
        if (last < 1 || m_distances[last] <= 0f)
        {
            return 0f;
        }
        float distance = Mathf.Clamp(in_distance, 0f, m_distances[last]);
        int index = Array.BinarySearch(m_distances, distance);
        if (index >= 0)
        {
            return (float)index / last;
        }
        int i = Math.Max(0, (~index) - 1);
        if (i >= last)
        {
            return 1f;
        }
        float span = m_distances[i + 1] - m_distances[i];
        return (i + (span > 0f ? (distance - m_distances[i]) / span : 0f)) / last;
    }

    /// <summary>Moves in_tf by in_distance along the spline in in_direction (1 or -1), handling the ends
    /// by in_clamping (PingPong turns the direction round), and returns the new world position.</summary>
    public Vector3 MoveBy(ref float in_tf, ref int in_direction, float in_distance, Enum in_clamping)
    {
        const int k_loop = 1;
        const int k_pingPong = 2;
        int clamping = Convert.ToInt32(in_clamping);
        float length = Length;
        float distance = TFToDistance(in_tf) + in_distance * Math.Sign(in_direction == 0 ? 1 : in_direction);
        if (length <= 0f)
        {
            distance = 0f;
        }
        else if (clamping == k_loop)
        {
            distance %= length;
            if (distance < 0f)
            {
                distance += length;
            }
        }
        else if (clamping == k_pingPong)
        {
            while (distance < 0f || distance > length)
            {
                distance = distance < 0f ? -distance : 2f * length - distance;
                in_direction = -in_direction;
            }
        }
        else
        {
            distance = Mathf.Clamp(distance, 0f, length);
        }
        in_tf = DistanceToTF(distance);
        return Interpolate(in_tf);
    }

    /// <summary>Rotation looking along the spline's tangent at in_tf, world up as up.</summary>
    public Quaternion GetOrientationFast(float in_tf)
    {
        const float k_step = 0.001f;
        Vector3 tangent = Interpolate(Mathf.Min(1f, in_tf + k_step)) - Interpolate(Mathf.Max(0f, in_tf - k_step));
        if (tangent.sqrMagnitude < 1e-10f)
        {
            return Quaternion.identity;
        }
        Vector3 up = Mathf.Abs(Vector3.Dot(tangent.normalized, Vector3.up)) > 0.999f ? Vector3.forward : Vector3.up;
        return Quaternion.LookRotation(tangent, up);
    }

    private Vector3 PointOnSegment(int in_segment, float in_u)
    {
        int count = m_points.Length;
        Vector3 p0 = m_points[Closed ? (in_segment - 1 + count) % count : Math.Max(0, in_segment - 1)];
        Vector3 p1 = m_points[in_segment];
        Vector3 p2 = m_points[(in_segment + 1) % count];
        Vector3 p3 = m_points[Closed ? (in_segment + 2) % count : Math.Min(count - 1, in_segment + 2)];
        return Curvy.CurvySplineMath.CatmullRom(p0, p1, p2, p3, in_u);
    }

    /// <summary>Re-reads the control points and rebuilds the distance table when any of them moved.
    /// The cache is only ever replaced, never changed in place, as a shallow-copied clone shares it.</summary>
    private void Refresh()
    {
        List<Vector3> points = new List<Vector3>();
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.GetComponent<CurvySplineSegment>() != null)
            {
                points.Add(child.position);
            }
        }
        bool same = points.Count == m_points.Length;
        for (int i = 0; same && i < points.Count; i++)
        {
            same = points[i] == m_points[i];
        }
        if (same && m_builtClosed == Closed)
        {
            return;
        }
        m_points = points.ToArray();
        m_builtClosed = Closed;
        m_segmentCount = points.Count < 2 ? 0 : (Closed ? points.Count : points.Count - 1);
        m_distances = new float[m_segmentCount * k_samplesPerSegment + 1];
        Vector3 previous = m_segmentCount > 0 ? m_points[0] : Vector3.zero;
        for (int s = 1; s < m_distances.Length; s++)
        {
            int segment = (s - 1) / k_samplesPerSegment;
            Vector3 point = PointOnSegment(segment, (float)(s - segment * k_samplesPerSegment) / k_samplesPerSegment);
            m_distances[s] = m_distances[s - 1] + Vector3.Distance(previous, point);
            previous = point;
        }
    }
}
