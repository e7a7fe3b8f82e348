/*
 * Parents game objects under the child named Content and tracks them in a list. AddItem reparents
 * and normalises each object's transform; CreateAndAddItem instantiates a copy first. Clear
 * destroys tracked objects, or returns those carrying a PooledGameObject to their pool.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Class for populating a scroll view
/// </summary>
public class UIScrollPopulator : MonoBehaviour
{
    /// <summary>
    /// Transfrom of the scroll views content gameobject
    /// </summary>
    private Transform m_contentTransform;
    /// <summary>
    /// Only items added through AddItem appear here; GetElements and GetObjects hand out this same
    /// list, not a copy.
    /// </summary>
    private List<GameObject> m_elements = new List<GameObject>();

    private const string k_container = "Content";
	
	#region API
	
	/// <summary>
    /// Initialise
    /// </summary>
    void Awake()
    {
        m_contentTransform = transform.Find( k_container );
    }

    public GameObject AddItem(GameObject in_object)
    {
        in_object.transform.SetParent(m_contentTransform);
        // Keeps the item's x and y but zeroes local z so it sits flat in the content plane.
        in_object.transform.localPosition = new Vector3(in_object.transform.localPosition.x, in_object.transform.localPosition.y, 0);
        in_object.transform.localScale = Vector3.one;
        in_object.transform.localRotation = Quaternion.identity;
        m_elements.Add(in_object);
        return in_object;
    }

	public GameObject CreateAndAddItem( GameObject in_object )
	{
		GameObject item = GameObject.Instantiate( in_object );
		AddItem( item );
		return item;
	}

    /// <summary>
    /// Get element with the specified name
    /// </summary>
    public Maybe<GameObject> GetElement( string in_name )
    {
		// A missing Content object yields None instead of a null dereference.
		Transform found = m_contentTransform != null ? m_contentTransform.FindChild( in_name ) : null;

		if( found != null )
			return Maybe<GameObject>.Some( m_contentTransform.FindChild( in_name ).gameObject );
		else
			return Maybe<GameObject>.None();
    }
	
	/// <summary>
    /// Get all elements
    /// </summary>
    public List<GameObject> GetElements()
    {
        return m_elements;
    }
	
	public List<GameObject> GetObjects()
    {
        return m_elements;
    }
	
	public void Clear()
	{
		// The list is cleared only after every element has been destroyed or pooled.
		int elementCount = m_elements.Count;
		
		for( int i = 0; i < elementCount; ++i )
		{
			PooledGameObject pooledObject = m_elements[i].GetComponent<PooledGameObject>();
			
			if( pooledObject == null )
				Destroy( m_elements[i] );
			else
				pooledObject.ReturnToPool();
		}
		
		m_elements.Clear();
	}
	
	#endregion
}
