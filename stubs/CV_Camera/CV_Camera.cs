// Stand-in for the collider-view debug camera component (CV_Camera): it keeps which collider kinds and
// drawing options are set; nothing is drawn.
using System;
using UnityEngine;

public class CV_Camera : MonoBehaviour
{
    [Flags]
    public enum Flags
    {
        Boxes = 1 << 0,
        Spheres = 1 << 1,
        Capsules = 1 << 2,
        Meshes = 1 << 3,
        NoDepth = 1 << 4,
        NoGUI = 1 << 5,
        NoFaces = 1 << 6,
        NoTriggers = 1 << 7,
        NoLines = 1 << 8
    }

    private Flags m_flags;

    public void Set(Flags in_flags)
    {
        m_flags |= in_flags;
    }

    public void Clear(Flags in_flags)
    {
        m_flags &= ~in_flags;
    }
}
