/*
 * Extension that returns a new colour with the same RGB and the given alpha.
 */
using UnityEngine;

public static class ColorUtils
{
  public static Color SetAlpha(this Color in_color, float in_alpha)
  {
    return new Color(in_color.r, in_color.g, in_color.b, in_alpha);
  }
}
