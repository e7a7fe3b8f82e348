/*
 * Streams a level's segments as additively loaded scenes around a current 1-based segment number.
 * It keeps a window of back and forward neighbours loaded and unloads the rest. Names are indexed
 * from the list given to SetSegmentNames. StartStreaming then finds the SegmentContainer object
 * and queues the first segment with its neighbours. The owner must call UpdateSegmentLoading
 * repeatedly to drain the queue, one load at a time. Each loaded scene must contain a root named
 * after the segment plus _Container; FinishLoad reparents that root under the container, where all
 * later lookups and unloads search. Events report loads, unloads and changes of the current
 * segment.
 */
using UnityEngine;
using System.Linq;

using System.Collections;
using System.Collections.Generic;

public class SegmentStreamer
{
  public delegate void LoadedDelegate(string in_segmentName);
  /// <summary>
  /// Each event starts with an empty handler, so it can be raised without a null check.
  /// </summary>
  public event LoadedDelegate OnLoadedEarly = ((string a) => {});
  public event LoadedDelegate OnLoadedLate = ((string a) => {});
  public event LoadedDelegate OnCurrentSegmentChange = ((string a) => {});
  public event LoadedDelegate OnUnloaded = ((string a) => {});

  public enum LoadingTypes
  {
    ASYNC,
    SYNC
  }

  private enum TriggerDirection
  {
    NONE,
    NEXT,
    PREVIOUS
  }

  private const string k_segmentContainerName = "SegmentContainer";
  public const string k_segmentContainerPostFix = "_Container";
  private const float k_maxLoadWaitTime = 10.0f;

  private LoadingTypes m_loadingType;

  private MonoBehaviour m_monoBehaviour;

  private Transform m_segmentContainer;
  private Transform m_currentSegmentTransform;

  /// <summary>
  /// m_loading never holds more than one name, because UpdateSegmentLoading starts no load while it
  /// is non-empty.
  /// </summary>
  private HashSet<string> m_loaded = new HashSet<string>();
  private HashSet<string> m_loading = new HashSet<string>();

  /// <summary>
  /// This is the highest segment number that may be loaded. The loops treat segments as 1 up to
  /// this value, whatever the length of the names list.
  /// </summary>
  private int m_maximumSegmentNumber = 2;

  private int m_maxNeighborDistanceForward = 1;
  private int m_maxNeighborDistanceBack = 1;

  private int m_currentSegmentNumber = 0;

  private List<string> m_segmentNames;

  /// <summary>
  /// A first-in, first-out queue of segment names waiting to load. Entries that are already loaded
  /// are skipped when they reach the front.
  /// </summary>
  private List<string> m_pendingLoadSegments = new List<string>(2);

  public SegmentStreamer(MonoBehaviour in_monoBehaviour, LoadingTypes in_loadingType = LoadingTypes.ASYNC)
  {
    m_monoBehaviour = in_monoBehaviour;
    m_loadingType = in_loadingType;
  }

  public void SetSegmentNames(List<string> in_segmentNames)
  {
    // The list is copied, so later changes to the caller's list do not affect streaming.
    m_segmentNames = new List<string>(in_segmentNames);
  }

  public void OnRelease()
  {
    m_segmentContainer = null;
    m_monoBehaviour = null;
  }

  public void StartStreaming(int in_initialSegmentNumber)
  {
    var segmentContainerObject = GameObject.Find(k_segmentContainerName);
    // This throws if no active object named SegmentContainer exists, so the scene must provide one
    // before streaming starts.
    m_segmentContainer = segmentContainerObject.transform;

    if (in_initialSegmentNumber <= m_maximumSegmentNumber)
    {
      // The first call makes the number current and queues it with its forward neighbours; the
      // second queues its backward neighbours. With 5 segments, one neighbour each way and an
      // initial number of 3, the queue becomes 3, 4, 2. A number above the maximum starts nothing.
      RegisterSegmentForLoad(in_initialSegmentNumber);
      RegisterSegmentForLoad(in_initialSegmentNumber, false);
    }
  }

  public void SetMaximumNumberSegments(int in_maximumNumberSegments)
  {
    m_maximumSegmentNumber = in_maximumNumberSegments;
  }

  public void SetMaximumForwardNeighbours(int in_maximumForwardNeighbours)
  {
    m_maxNeighborDistanceForward = in_maximumForwardNeighbours;
  }

  public void SetMaximumBackwardsNeighbours(int in_maximumBackwardsNeighbours)
  {
    m_maxNeighborDistanceBack = in_maximumBackwardsNeighbours;
  }

  public void GoToSegmentNumber(int in_segmentNumber)
  {
    // Moving to the same number counts as backward, so only backward neighbours are queued.
    bool forward = (in_segmentNumber > m_currentSegmentNumber);
    m_currentSegmentNumber = in_segmentNumber;
    RegisterSegmentForLoad(in_segmentNumber, forward);
  }

  public void RegisterSegmentForLoad(int in_segmentNumber)
  {
    string segmentName = m_segmentNames[in_segmentNumber - 1];

    var oldSegmentNumber = m_currentSegmentNumber;

    m_currentSegmentNumber = in_segmentNumber;

    RegisterSegmentForLoad(in_segmentNumber, (in_segmentNumber > oldSegmentNumber));
  }

  public Maybe<Transform> GetSegment(int in_segNumber)
  {
    string transformName = m_segmentNames[in_segNumber - 1] + k_segmentContainerPostFix;
    Transform segment = m_segmentContainer.FindChild(transformName);
    
    if(segment != null)
    {
      return Maybe<Transform>.Some(segment);
    }
    else
    {
      return Maybe<Transform>.None();
    }
  }

  public Maybe<Transform> GetSegment(string in_segmentName)
  {
    Transform segment = m_segmentContainer.FindChild(in_segmentName + k_segmentContainerPostFix);
    
    if(segment != null)
    {
      return Maybe<Transform>.Some(segment);
    }
    else
    {
      return Maybe<Transform>.None();
    }
  }

  private void RemoveExtraneousNeighbours()
  {
    for (int i = 1;i <= m_maximumSegmentNumber;++i)
    {
      // The window runs from current minus the back distance to current plus the forward distance.
      // With current 3 and one neighbour each way, segments 2 to 4 stay, and a loaded 1 or 5 is
      // unloaded.
      int distanceBackward = m_currentSegmentNumber - m_maxNeighborDistanceBack;
      int distanceForward = m_currentSegmentNumber + m_maxNeighborDistanceForward;

      if ((i >= distanceBackward) && (i <= distanceForward))
      {
        // This segment is in our second level zone
        // Don't unload this segment
        continue;
      }

      if ( IsSegmentLoaded(m_segmentNames[i-1]) )
      {
        UnloadSegment(m_segmentNames[i-1]);
      }
    }
  }

  public void UpdateSegmentLoading()
  {
    if(m_pendingLoadSegments.Count == 0)
    {
      return;
    }

    // A new load starts only after FinishLoad has cleared m_loading.
    if(m_loading.Count > 0)
    {
      return;
    }
    
    RemoveExtraneousNeighbours();
    
    if(!IsSegmentLoaded(m_pendingLoadSegments[0]))
    {
      Load(m_pendingLoadSegments[0], 0);
    }
    
    // The front entry is removed from the queue whether it was loaded now or was already present.
    m_pendingLoadSegments.RemoveAt(0);
  }
  
  private void Load(string in_segmentName, int in_distance)
  {
    if(IsSegmentLoaded(in_segmentName))
    {
      return;
    }

    m_loading.Add(in_segmentName);
    // The coroutine runs on the host MonoBehaviour, so loading stops if that behaviour is
    // destroyed or its GameObject is deactivated.
    m_monoBehaviour.StartCoroutine(LoadAdditiveAsync(in_segmentName, in_distance));
  }

  private IEnumerator LoadAdditiveAsync(string in_segmentName, int in_distance)
  {
    switch(m_loadingType)
    {
      case LoadingTypes.ASYNC:
      {
        var asyncOperation = Application.LoadLevelAdditiveAsync(in_segmentName);
        yield return asyncOperation;
        break;
      }
      case LoadingTypes.SYNC:
      {
        Application.LoadLevelAdditive(in_segmentName);
        // Yields one frame before FinishLoad searches for the segment's root object.
        yield return null;
        break;
      }
    }

    FinishLoad(in_segmentName, in_distance);
  }

  private bool TrySetCurrentSegmentTransform(string in_segmentName)
  {
    var loadedSegment = GameObject.Find(in_segmentName + k_segmentContainerPostFix);

    // IndexOf plus one gives the name's 1-based number. An unknown name gives 0, which never
    // matches the current number.
    if (m_segmentNames.IndexOf(in_segmentName) + 1 != m_currentSegmentNumber)
    {
      return false;
    }

    m_currentSegmentTransform = loadedSegment.transform;
    return true;
  }

  private void FinishLoad(string in_segmentName, int in_distance)
  {
    var loadedSegment = GameObject.Find(in_segmentName + k_segmentContainerPostFix);
    // The search is scene-wide because the new root is not yet under the container. After
    // reparenting, lookups through the container can find it.
    loadedSegment.transform.SetParent(m_segmentContainer);

    bool isCurrent = TrySetCurrentSegmentTransform(in_segmentName);

    // Both sets are updated before the events fire, so handlers see the segment as loaded and the
    // queue as free.
    m_loading.Remove(in_segmentName);
    m_loaded.Add(in_segmentName);

    OnLoadedEarly(in_segmentName);
    OnLoadedLate(in_segmentName);

    if (isCurrent)
    {
      OnCurrentSegmentChange(in_segmentName);
    }
  }

  private void RegisterSegmentForLoad(int in_segmentNumberToLoad, bool in_forward)
  {
    string currentSegmentToLoad = m_segmentNames[in_segmentNumberToLoad - 1];

    // An unloaded target is queued only once. A target that is already loaded becomes current
    // immediately: segments outside the window are unloaded and OnCurrentSegmentChange fires
    // without waiting for the queue.
    if(!IsSegmentLoaded(in_segmentNumberToLoad))
    {
      if(!m_pendingLoadSegments.Contains(currentSegmentToLoad))
      {
        m_pendingLoadSegments.Add(currentSegmentToLoad);
      }
    }
    else
    {
      TrySetCurrentSegmentTransform(currentSegmentToLoad);
      RemoveExtraneousNeighbours();

      OnCurrentSegmentChange(currentSegmentToLoad);
    }

    if(in_forward)
    {
      // Neighbours are queued without checking the queue or the loaded set. Load and
      // UpdateSegmentLoading skip duplicates and already-loaded names when they come up.
      for(int i=1;i<=m_maxNeighborDistanceForward;++i)
      {
        if(in_segmentNumberToLoad + i > m_maximumSegmentNumber)
        {
          break;
        }
        
        m_pendingLoadSegments.Add(m_segmentNames[in_segmentNumberToLoad + i - 1]);
      }
    }
    else
    {
      for(int i=1;i<=m_maxNeighborDistanceBack;++i)
      {
        if(in_segmentNumberToLoad - i < 1)
        {
          continue;
        }

        m_pendingLoadSegments.Add(m_segmentNames[in_segmentNumberToLoad  - i - 1]);
      }
    }

    for(int i = 0; i < m_maximumSegmentNumber - 1; ++i)
    {
      // Removes queued names outside the window, using zero-based indexes. For target 3 with one
      // neighbour each way, indexes 1 to 3 (segments 2 to 4) are kept.
      if ((i >= (in_segmentNumberToLoad - 1 - m_maxNeighborDistanceBack)) && (i <= in_segmentNumberToLoad - 1 + m_maxNeighborDistanceForward))
      {
        // This segment is in our second level zone
        // Don't do anything.
        continue;
      }

      if (m_pendingLoadSegments.Contains(m_segmentNames[i]))
      {
        m_pendingLoadSegments.Remove(m_segmentNames[i]);
      }
    }
  }

  public void UnloadSegment(string in_segmentName)
  {
    // Raised before destruction, so handlers can still reach the segment's objects. The root must
    // be under the container; otherwise FindChild returns null and this line throws.
    OnUnloaded(in_segmentName);

    GameObject.Destroy(m_segmentContainer.FindChild(in_segmentName+k_segmentContainerPostFix).gameObject);
    m_loaded.Remove(in_segmentName);
  }

  public bool IsSegmentLoaded(int in_segNumber)
  {
    string segmentName = m_segmentNames[in_segNumber - 1];
    
    return m_loaded.Contains(segmentName);
  }

  public int GetNumberFromName(string in_segmentName)
  {
    // Returns 0 for a name that is not in the list.
    return m_segmentNames.IndexOf(in_segmentName) + 1;
  }

  public Transform GetCurrentSegment()
  {
    return m_currentSegmentTransform;
  }

  public Transform FindChildTransform(string in_childName)
  {
    // Requires a current segment transform. Returns null when no child with that name is found.
    Maybe<GameObject> child = m_currentSegmentTransform.gameObject.FindChildByName(in_childName);

    return child.HasValue() ? child.GetValue().transform : null;
  }

  public bool IsSegmentLoaded(string in_segmentName)
  {
    return m_loaded.Contains(in_segmentName);
  }

  public bool IsFinishedLoading()
  {
    if (m_segmentNames != null && m_segmentNames.Count > 0)
    {
      int currentSegmentIndex = m_currentSegmentNumber - 1;
      // Only the two edge segments of the window are checked, clamped to the list. With 5
      // segments, current 3 and one neighbour each way, segments 2 and 4 must both be loaded.
      int indexBack = Mathf.Max(0, currentSegmentIndex - m_maxNeighborDistanceBack);
      int indexForward = Mathf.Min(m_segmentNames.Count - 1, currentSegmentIndex + m_maxNeighborDistanceForward);

      string featherString = m_segmentNames[indexBack];
      string forwardString = m_segmentNames[indexForward];

      bool featherStringLoaded = IsSegmentLoaded(featherString);
      bool forwardStringLoaded = IsSegmentLoaded(forwardString);

      bool allRequiredLoaded = featherStringLoaded && forwardStringLoaded;

      return allRequiredLoaded;
    }

    return false;
  }

  public Transform GetLoadedSegment(string in_name)
  {
    return m_segmentContainer.FindChild(in_name+k_segmentContainerPostFix);
  }

  /// <summary>
  /// This returns the live set, so changes made by the caller alter what the streamer considers
  /// loaded.
  /// </summary>
  public HashSet<string> GetLoadedSegmentNames()
  {
    return m_loaded;
  }

  public int GetCurrentSegmentNumber()
  {
    return m_currentSegmentNumber;
  }

  public int GetMaximumSegmentNumber()
  {
    return m_maximumSegmentNumber;
  }

  public int GetMaximumForwardNeighbours()
  {
    return m_maxNeighborDistanceForward;
  }
}
