/*
 * Four segment-streaming events, for the current segment changing, early load, late load and
 * unload.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public interface IStreamingSystem
{
	event SegmentStreamer.LoadedDelegate OnCurrentSegmentChange;
	event SegmentStreamer.LoadedDelegate OnLoadedEarly;
	event SegmentStreamer.LoadedDelegate OnLoadedLate; 
	event SegmentStreamer.LoadedDelegate OnUnloaded;
}
