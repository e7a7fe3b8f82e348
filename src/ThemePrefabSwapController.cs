/*
 * Builds themed prefab paths. Any known theme suffix is first stripped back to ".prefab", and then
 * the requested theme's name, as given by ThemeTypes.GetThemeName, is inserted before ".prefab".
 */
using System;
using UnityEngine;

public class ThemePrefabSwapController : ThemeController
{
    public override void ChangeTheme(ThemeTypes.Theme in_theme)
    {
    }

    /// <summary>
    /// A path with no theme suffix simply gains the new name, so X.prefab becomes X, then the theme
    /// name, then .prefab.
    /// </summary>
    private string SwapPrefabPathToTheme(string in_prefabPath, ThemeTypes.Theme in_theme)
    {
        RemoveThemeFromPath(ref in_prefabPath);

        return in_prefabPath.Replace(".prefab", ThemeTypes.GetThemeName(in_theme) + ".prefab");
    }

    /// <summary>
    /// Tries theme values in enum order and stops at the first one whose name plus ".prefab" occurs
    /// in the path, so only one theme's suffix is ever removed.
    /// </summary>
    private bool RemoveThemeFromPath(ref string out_path)
    {
        bool result = false;
        Array values = Enum.GetValues(typeof(ThemeTypes.Theme));
        for (int i = 0; i < values.Length && !result; i++)
        {
            string themeSuffix = ThemeTypes.GetThemeName((ThemeTypes.Theme)values.GetValue(i)) + ".prefab";
            result |= RemoveThemeFromPath(themeSuffix, ref out_path);
        }

        return result;
    }

    /// <summary>
    /// Replace swaps every occurrence of the suffix, not only the one at the end of the path.
    /// </summary>
    private bool RemoveThemeFromPath(string in_themeSuffix, ref string out_path)
    {
        if (out_path.Contains(in_themeSuffix))
        {
            out_path = out_path.Replace(in_themeSuffix, ".prefab");
            return true;
        }

        return false;
    }

    private void DoCustomTheming(GameObject in_replacementMeshRoot, Transform in_swapNode)
    {
    }
}
