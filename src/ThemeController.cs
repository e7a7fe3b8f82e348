/*
 * Base component for objects that can switch their look to a given theme.
 */
using UnityEngine;

public abstract class ThemeController : MonoBehaviour
{
	public abstract void ChangeTheme(ThemeTypes.Theme in_theme);
}
