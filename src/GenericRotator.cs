/*
 * Forwards Unity's Start and Update callbacks, which also run in edit mode, to a serialized
 * Rotator bound to this object's transform.
 */
using UnityEngine;
 
[ExecuteInEditMode]
public class GenericRotator : MonoBehaviour
{
    public Rotator m_rotator = new Rotator();

    void Start()
    {
        m_rotator.RotatorStart( transform );
    }
 
    void Update ()
    {
        m_rotator.RotatorUpdate();
    }

    public bool ShouldBeTweenBased()
    {
        return m_rotator.ShouldBeTweenBased();
    }
}
