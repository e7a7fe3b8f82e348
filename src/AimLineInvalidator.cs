/*
 * Broadcasts an invalidation to subscribers: Invalidate raises OnInvalid with this component and
 * does nothing when no handler is attached; Awake forwards to the overridable OnAwake.
 */
using UnityEngine;
 
 
public class AimLineInvalidator : MonoBehaviour
{
    public delegate void AimLineInvalidEvent( AimLineInvalidator in_invalidator );

    public event AimLineInvalidEvent OnInvalid;

    private void Awake()
    {
        OnAwake();
    }

    public virtual void OnAwake() {} // In case derived class want to override.

    public void Invalidate()
    {
        if( OnInvalid != null )
        {
            OnInvalid( this );
        }
    }
}
