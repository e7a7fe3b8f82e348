/*
 * Component on each pooled instance that remembers its owning pool and starting layer. Reset
 * returns the instance to an inactive, unscaled, unrotated state under the pool's transform.
 */
using UnityEngine;

public sealed class PooledGameObject : MonoBehaviour
{
    private BasePool m_pool;

    public bool IsLocked
    {
        get            
        {
           return m_isLocked;
        }
        
        set
        {
            m_isLocked = value;
        }
    }
    private bool m_isLocked = false;

    private int m_initLayer = int.MinValue;

    public void Init(BasePool in_pool, int in_index, Vector3 in_idlePosition)
    {
        m_pool = in_pool;
        // Captured here so Reset can undo any layer change made during use; Init must run before
        // Reset or ReturnToPool touch m_pool.
        m_initLayer = gameObject.layer;

        Reset(in_idlePosition);
    }

    public void ReturnToPool()
    {
        m_pool.ReturnToPool(this);
    }

    public void Reset(Vector3 in_resetPosition)
    {
        transform.SetParent(m_pool.transform);
        gameObject.SetActive(false);
        name = "Unused";
        transform.position = in_resetPosition;
        transform.localScale = Vector3.one;
        transform.eulerAngles = Vector3.zero;
        gameObject.layer = m_initLayer;
    }
}
