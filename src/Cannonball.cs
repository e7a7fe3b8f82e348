/*
 * Marks a Launchable as a cannonball, which both cannon triggers look for.
 */
using UnityEngine;

public class Cannonball : Launchable
{
    
}
