using UnityEngine;

public static class AudioChannelUtils
{
    /// <summary>
    /// Limits for simultaneous instances, per channel.
    /// </summary>
    private static readonly int[] k_channelLimits = new int[]
    {
        5, //sfx
        2, //dialog
        5, //scene sfx
        5, //gallery
        5, //ui feedback
        5, //menu
        5, //ambient attach channel
        5, //ambient at position channel
        2, //ambient general channel,
        0 //ambient scene
    };

    /// <summary>
    /// Same ordering rule as the limits; ambient scene is silenced at volume 0.
    /// </summary>
    private static readonly float[] k_channelVolumes = new float[]
    {
        1f, //sfx
        1f, //dialog
        1f, //scene sfx
        1f, //gallery
        1f, //ui feedback
        1f, //menu
        1f, //ambient attach channel
        1f, //ambient at position channel
        1f, //ambient general channel,
        0f //ambient scene
    };

    /// <summary>
    /// Get the limit of the channels from our static array of Limits.
    /// </summary>
    /// <param name="in_channel">the channel to get the limit for.</param>
    public static int GetLimit(this AudioChannel in_channel)
    {
        // Passing a value past the last entry throws IndexOutOfRangeException.
        return k_channelLimits[(int)in_channel];
    }

    public static float GetVolume(this AudioChannel in_channel)
    {
        return k_channelVolumes[(int)in_channel];
    }
}
