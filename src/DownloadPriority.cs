/*
 * Holds shared static float priorities for background downloads and for deletions, one per content
 * kind; they are mutable static fields, not constants, so any code can change them.
 */
using UnityEngine;

public class DownloadPriority
{
    public static float k_immediateDownloadPriority = 1.0f;

    public static float k_sagaMapLevelBackgroundDownloadPriority = 2.0f;
    public static float k_socialChallengeLevelBackgroundDownloadPriority = 3.0f;
    public static float k_movieTrailerBackgroundDownloadPriority = 10.0f;

    public static float k_immediateDeletionPriority = 1.0f;
    public static float k_socialChallengeLevelDeletionPriority = 2.0f;
    public static float k_sagaMapLevelDeletionPriority = 3.0f;
}
