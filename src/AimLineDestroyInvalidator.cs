/*
 * Calls Invalidate when Unity destroys this component or its GameObject.
 */
using UnityEngine;

public class AimLineDestroyInvalidator : AimLineInvalidator
{
    void OnDestroy()
    {
        Invalidate();
    }
}
