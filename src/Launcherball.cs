/*
 * Declares a Launchable subtype that adds no members of its own.
 */
using UnityEngine;

public class Launcherball : Launchable
{
}
