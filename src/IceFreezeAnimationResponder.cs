/*
 * Freezes every Animator on this object and its children by setting their speed to zero, and
 * always reports a freeze.
 */
using UnityEngine;

public class IceFreezeAnimationResponder : MonoBehaviour, IIceExplosionResponder
{
    public bool OnIceExplosionResponse()
    {        
        Animator[] animator = GetComponentsInChildren<Animator>();

        if(animator != null)
        {
            for(int i = 0; i < animator.Length; ++i)
            {
                animator[i].speed = 0.0f;
            }
        }
        return true;
    }

}
