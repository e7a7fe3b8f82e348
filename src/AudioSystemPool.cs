using UnityEngine;

public class AudioSystemPool : BasePool
{
	public void RequestPoolCreation(int in_poolSize, GameObject[] in_prefabs )
	{
		CreatePool( in_poolSize, in_prefabs );
	}

	// Returns the first free object, if any
	protected override Maybe<PooledGameObject> FindFreeItem()
	{
		// The used queue is only scanned when the free stack is empty; Peek would throw if both
		// were empty.
		if( m_freeObjects.Count == 0 )
		{
			// Optimization for locked objects:
			// The first free item should be as old as possible on the used object queue.
			// It may happen that we encounter locked objects while searching through the used queue
			// because they were queued there so long ago that the pool ran out of free items before they were
			// returned. By temporarily pushing them to the back of the queue (they will be at the first locked
			// item were we started and so they will be encountered last later),
			// we find the oldest non-locked item.
			// Another solution could be to return some locked items to the used queue when encountering a locked one
			// but that would only work well if we can ensure that unlocked items are following locked one
			// in the used queue. Otherwise every time we encounter a locked item, we would need to parse through
			// the entire queue to move locked items after it back to the used queue.

			PooledGameObject result = null;

			// Rotates the used queue until it finds an unlocked item; locked items move to the
			// back. The loop stops once the first peeked item returns to the front, so an
			// all-locked queue yields nothing.
			PooledGameObject firstItem = m_usedObjects.Peek();
			do
			{
				if( m_usedObjects.Peek().IsLocked )
				{
					m_usedObjects.Enqueue( m_usedObjects.Dequeue() );
				}
				else
				{
					result = m_usedObjects.Dequeue();
					// Moving it to the free stack lets the shared pop below hand it out, so it is
					// enqueued as used again as the newest item.
					ReturnToPool( result );
				}
			}
			while( result == null && firstItem != m_usedObjects.Peek() );
		}

		PooledGameObject returnValue = null;

		if( m_freeObjects.Count > 0 )
		{
			returnValue = m_freeObjects.Pop();
			m_usedObjects.Enqueue(returnValue);
		}

		// Null here becomes an empty Maybe when every item is free-less and locked.
		return returnValue.ToMaybe();
	}

	public void ReturnAllItems()
	{
		// Unlocks before returning so no item stays locked across a full reset.
		while( m_usedObjects.Count > 0 )
		{
			PooledGameObject pooledGameObject= m_usedObjects.Dequeue();
			pooledGameObject.IsLocked = false;
			ReturnToPool( pooledGameObject );
		}
	}
}
