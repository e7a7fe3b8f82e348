/*
 * A pool whose items are never reused: each request pops a fresh item, and returning one destroys
 * it. When the free stack runs empty, a batch of new items is created from the starting size.
 */
using UnityEngine;

public class SingleUseObjectPool : BasePool
{
	private const float k_refillRatio = 0.5f;
	private int m_startingSize;

	public void RequestPoolCreation( int in_poolSize, GameObject[] in_prefabs )
	{
		m_startingSize = in_poolSize;
		CreatePool( in_poolSize, in_prefabs );
	}

	protected override Maybe<PooledGameObject> FindFreeItem()
	{
		if( m_freeObjects.Count == 0 )
		{
			// A starting size of 10 gives a batch of 5, and a starting size of 1 floors to 0, so
			// the minimum of 1 still creates one item.
			int fillSize = Mathf.Max( 1, Mathf.FloorToInt( m_startingSize * k_refillRatio ) );
			FillPool( fillSize );

			LogUtils.WarningLog( string.Format( "{0}::FindFreeItem: WARNING! {1} is creating new items (count={2})", GetType(), gameObject.name, fillSize ) );
		}

		PooledGameObject freeItem = null;
		if( m_freeObjects.Count > 0 )
		{
			freeItem = m_freeObjects.Pop();
		}

		return MaybeUtils.ToMaybe<PooledGameObject>( freeItem );
	}

	public override void ReturnToPool( PooledGameObject in_itemToReturn )
	{
		Destroy( in_itemToReturn.gameObject );
	}

	protected override void FillPool( int in_poolSize )
	{
		for (int i = 0; i < in_poolSize; ++i)
		{
			PooledGameObject newPool = CreateItem( i );
			m_freeObjects.Push( newPool );
		}
	}
}
