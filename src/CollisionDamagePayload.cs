/*
 * Holds the damage this object deals when CollisionHealthAffector finds it on the other side of a
 * collision. Awake sets it to DefaultDamage.
 */
using UnityEngine;

public class CollisionDamagePayload : MonoBehaviour
{
    public int DefaultDamage = 1;

    private int m_damage;

    private void Awake()
    {
        SetDefaultDamagePayload();
    }

    public int GetDamagePayload()
    {
        return m_damage;
    }

    public void SetDamagePayload(int in_damage)
    {
        m_damage = in_damage;
    }

    public void SetDefaultDamagePayload()
    {
        m_damage = DefaultDamage;
    }
}
