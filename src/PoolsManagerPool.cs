using UnityEngine;

public class PoolsManagerPool : BasePool
{
	private const float k_expandRatio = 1.25f;

	public enum PoolPolicy
	{
		RECYCLE,	//We recycle the next used
		EXPAND,		//We expand the available size of our pool
		NONE		//We do nothing
	}

	private PoolPolicy m_poolPolicy = PoolPolicy.NONE;

	public void RequestPoolCreation( PoolPolicy in_poolPolicy, int in_poolSize, params GameObject[] in_prefabs )
	{
		m_poolPolicy = in_poolPolicy;

		CreatePool( in_poolSize, in_prefabs );
	}

	protected override Maybe<PooledGameObject> FindFreeItem()
	{
		if ( m_freeObjects.Count == 0 )
		{
			switch ( m_poolPolicy )
			{
				case PoolPolicy.RECYCLE:
				{
					//recycle the top object in use by moving it back to the bottom of the queue.
					PooledGameObject itemToRecycle = m_usedObjects.Dequeue ();
					ReturnToPool (itemToRecycle);
				}
				break;
				case PoolPolicy.EXPAND:
				{
					// Growth is at least one slot: from capacity 4, 4 * 1.25 = 5, and from 1,
					// floor(1.25) = 1, so the +1 wins and gives 2.
					m_pool.Capacity = Mathf.Max( m_pool.Capacity + 1, Mathf.FloorToInt( m_pool.Capacity * k_expandRatio ) );

					// Fills every slot from the current count up to the new capacity, and pushes
					// each new item as free.
					for ( int i = m_pool.Count; i < m_pool.Capacity; ++i )
					{
						PooledGameObject newPool = CreateItem( i );
						m_pool.Add( newPool );
						m_freeObjects.Push( newPool );
					}

					LogUtils.WarningLog( GetType() + "::FindFreeItem: WARNING! " + gameObject.name + " is expanding, the new size is " + m_pool.Capacity );
				}
				break;

				case PoolPolicy.NONE:
				default:
					break;
			}
		}

		PooledGameObject freeItem = null;
		// Under NONE, or when nothing could be freed, this stays null and the caller gets an empty
		// Maybe.
		if( m_freeObjects.Count > 0 )
		{
			freeItem = m_freeObjects.Pop ();
			m_usedObjects.Enqueue (freeItem);
		}

		return MaybeUtils.ToMaybe<PooledGameObject>( freeItem );
	}

	public PoolPolicy GetPolicy()
	{
		return m_poolPolicy;
	}
}
