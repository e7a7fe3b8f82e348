/*
 * Runs a horizontal camera rail for choosing an island or point of interest. Start picks a locator
 * configuration from the content-unlock state, builds the location and node arrays, chooses a
 * start node and a target, then subscribes to input. Update either eases the camera to the target
 * or, after a drag, steps it toward the snapped node. OnDown, OnDragged and OnUp share drag state:
 * drags move the rail with damping past its ends, releases pick a node, and taps raycast for
 * selectable objects. Arriving at a location shows its localised name, and selecting an unlocked
 * island loads the map scene, possibly after a dialogue.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class IslandSelectionSystem : SceneSingleton<IslandSelectionSystem>
{
	public const string k_DigimarcPOIName = "PiggyShip";

	private const string k_selectionUIRoot = "IslandSelectionUI/Canvas";
	private const string k_locationNameText = "LocationName";
	private const string k_cameraRail = "CameraRail";
	private const string k_nodeName = "CameraNode";

	private const string k_locatorConfigContainer = "LocatorConfigContainer";
	private const string k_objectContainer = "ObjectContainer";

	private const string k_masterTextIslandKeyFormat = "ISLAND_{0}";
	private const string k_masterTextIslandLockedKeySuffix = "_LOCKED";
	private const string k_masterTextIslandUnlockedKeySuffix = "_UNLOCKED";
	private const string k_locatorConfigPrefix = "LocatorConfig_";
	private const string k_locatorIslandPrefix = "Island_";
	private const string k_pointOfInterestPrefix = "POI_";

	// prefix of the name of the game objects used to populate levels when locking/unlocking digimarc content
	private const string k_locatorConfigDigimarcUnlocked = "DigimarcUnlocked";
	private const string k_locatorConfigDigimarcLocked = "DigimarcLocked";

	
	/// <summary>
	/// Read once in Start and then set back to null, so it only affects the next entry into this
	/// scene; when it is null, the start position comes from unlock state and level progress.
	/// </summary>
	public static IslandSelectionSystem.EntryParameters m_entryParameters;

	public enum EntryMode
	{
		NORMAL,
		DIGIMARC,
		COUNT
	}

	private enum State
	{
		MOVE_TO_TARGET,
		ACTIVE,
		COUNT
	}

	/// <summary>
	/// MOVE_TO_TARGET runs the timed eased scroll started by ScrollToIsland; ACTIVE is idle or
	/// dragging, and snaps to m_targetNode when m_snapToTarget is set.
	/// </summary>
	private State m_currentState = State.ACTIVE;
	/// <summary>
	/// Index into both m_nodes and m_locations.
	/// </summary>
	private int m_targetNode;
	private float m_moveToTargetStartPos;
	private float m_totalMoveToTime;
	private float m_currentMoveToTime;
	private bool m_isDragging;
	private bool m_snapToTarget;

	/// <summary>
	/// Compared as a squared value: the default 0.005 squared is 0.000025.
	/// </summary>
	[Tooltip("The threshold above which a drag is registered rather than an attempted selection")]
	public float m_selectThresholdScreenFractionSqrd = (0.005f * 0.005f);

	[Tooltip("The velocity threshold above which a swipe is registered on touch release, triggering an island skip")]
	public float m_velocityThresholdForSkip = 0.001f * 0.001f;

	[Tooltip("The speed at which the camera snaps to the target node")]
	public float m_snapSpeed = 40.0f;

	[Tooltip("Movement speed of requested camera scrolls to a given target")]
	public float m_scrollToTargetSpeed = 7.5f;

	private GameObject m_focusedItem;
	private bool m_isScrollLocked;
	private Vector2 m_touchStartScreenPos = Vector2.zero;
	private Vector3 m_lastKnownPlaneIntersect = Vector3.zero;
	private Vector2 m_lastKnownDragPosition = Vector2.zero;
	private IslandSelectionUI m_selectionUI;
	private TMPro.TMP_Text m_locationText;
	private GameObject m_locatorConfigContainer;
	private GameObject m_objectContainer;
	private Transform m_cameraRoot;
	/// <summary>
	/// Camera nodes parallel to m_locations: m_nodes[i] is the CameraNode child of m_locations[i],
	/// and both arrays are sorted by x from left to right.
	/// </summary>
	private Transform[] m_nodes;
	private GameObject[] m_locations;
	private Plane m_scrollParallelPlane;
	private Action m_onDialogueComplete;

	private UIPigsUnlocked m_pigsUnlockedPanel;	

	/// <summary>
	/// The order matters: InitLocations must run before the plane is built from m_nodes[0] and
	/// before any GetLocationIndexForName call.
	/// </summary>
	private void Start()
	{
		GameObject selectionUIRootInstance = GameObject.Find(k_selectionUIRoot);
		m_selectionUI = selectionUIRootInstance.GetComponent<IslandSelectionUI>();
		m_locationText = GameObjectUtils.FindComponentFromChildObject<TMPro.TMP_Text>(selectionUIRootInstance, k_locationNameText).GetValueOrDefault();
		ClearIslandNameText();
		var tutorial = GameObject.Find("UIDigimarcTutorial/TutorialCanvas");
		m_locatorConfigContainer = GameObject.Find(k_locatorConfigContainer);
		m_objectContainer = GameObject.Find(k_objectContainer);

		GameObject cameraRoot = GameObject.Find(k_cameraRail);

		m_cameraRoot = cameraRoot.transform;

		var digimarcUnlocked = AppSingleton<DigimarcStateSystem>.GetInstance().IsDigimarcContentUnlocked();
		if (digimarcUnlocked)
		{
			InitLocations(k_locatorConfigDigimarcUnlocked);
		}
		else
		{
			InitLocations(k_locatorConfigDigimarcLocked);
		}

		// The drag plane faces along the z axis and passes through the first node, so drags are
		// measured in world units on that plane.
		m_scrollParallelPlane = new Plane(Vector3.back, m_nodes[0].position);

		int startNode = 0;
		string startingPOI = string.Empty;
		if (m_entryParameters != null && !string.IsNullOrEmpty(m_entryParameters.m_initialFocus))
		{
			startingPOI = m_entryParameters.m_initialFocus;
			// The camera starts one node left of the focus so the scroll moves right. A missing
			// name gives index 0, and Max keeps the start at 0.
			startNode = Mathf.Max(0, GetLocationIndexForName(m_entryParameters.m_initialFocus).GetValueOrDefault() - 1);
		}
		else
		{
			if (!digimarcUnlocked)
			{
				startingPOI = k_DigimarcPOIName;
				startNode = Mathf.Max(0, GetLocationIndexForName(k_DigimarcPOIName).GetValueOrDefault() - 1);
			}
			else
			{
				IList<string> allIslandNames = AppSingleton<LevelsListSystem>.GetInstance().GetReadOnlyOrderedSagaMapIslandsList();
				string currentIsland = AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland();
				string bestUnlockedIslandName = AppSingleton<LevelProgressSystem>.GetInstance().GetNameOfUnlockedIslandWithHighestIndex().GetValueOrDefault(string.Empty);

				// Max maps a name not found in the list (IndexOf returns -1) to index 0.
				int currentIslandIndex = Mathf.Max(allIslandNames.IndexOf(currentIsland), 0);
				int bestIslandIndex = Mathf.Max(allIslandNames.IndexOf(bestUnlockedIslandName), 0);

				// if we're only partway through the best unlocked island, start the rail at that position
				if (currentIslandIndex == bestIslandIndex)
				{
					// back up the rail one step for a sweeping transition when we reach the end of the visual rail
					int heightestPrevIslandToShowDirect = Mathf.Max(bestIslandIndex - 1, 0);
					startingPOI = allIslandNames[heightestPrevIslandToShowDirect];
					// Here the camera starts one node right of the previous island and scrolls
					// left onto it. For example, if the best island is list index 3, the previous
					// island is index 2; if its location is rail index 4, the camera starts at 5
					// and moves to 4, with the result clamped to the last node.
					startNode = Mathf.Min(m_nodes.Length - 1, GetLocationIndexForName(startingPOI).GetValueOrDefault() + 1);
				}
				// otherwise, we're selecting an island to play, which should be at the left of the rail
				else
				{
					startingPOI = bestUnlockedIslandName;
					startNode = Mathf.Max(0, GetLocationIndexForName(bestUnlockedIslandName).GetValueOrDefault() - 1);
				}

			}
		}

		// Lockout only applies when the caller entered with the DIGIMARC entry mode.
		bool shouldLockout = m_entryParameters != null && m_entryParameters.m_entryMode == EntryMode.DIGIMARC;
		ScrollToIsland(startingPOI, shouldLockout, startNode);

		SceneSingleton<InputSystem>.GetInstance().Subscribe(InputSubscribers.k_panning, this.OnDown, this.OnDragged, this.OnUp);
		SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Subscribe(InputSubscribers.k_UIScene, this.OnBackButton);

		// Called only after the rail and input are set up.
		AppSingleton<TransitionSystem>.GetInstance().BanishAsync();

		if (shouldLockout)
		{
			// ScrollToIsland does not switch lockout on, so it is set explicitly here on both
			// branches.
			SetLockout(true);

			// show intro
			UIDigimarcIntroPanelController introPanel = SceneSingleton<UIDigimarcIntroPanelController>.GetInstance();
			if (introPanel != null)
			{
				introPanel.OnClickTutorialButton();
			}
		}
		else 
		{
			SetLockout(false);
		}

		// Clears the static parameters so a later entry does not reuse them.
		m_entryParameters = null;

		// we are back at island selection, we can start downloading again
		MultiPartDownloadSystem downloadSystem = AppSingleton<MultiPartDownloadSystem>.GetInstance();
		if (downloadSystem != null)
		{
			AppSingleton<MultiPartDownloadSystem>.GetInstance().SetDownloadPermission(true);
		}

		m_pigsUnlockedPanel = FindObjectOfType<UIPigsUnlocked>();
	}

	/// <summary>
	/// Uses exact float equality on x, so this is true only after the camera has landed exactly on
	/// that node, not while it is passing by.
	/// </summary>
	public bool CurrentPositionIsDigimarcPOI()
	{
		Maybe<int> possibleNode = GetLocationIndexForName(k_DigimarcPOIName);
		if (!possibleNode.HasValue())
		{
			return false;
		}
		else
		{
			int node = possibleNode.GetValue();
			return (m_cameraRoot.position.x == m_nodes[node].position.x);
		}
	}

	/// <summary>
	/// int.MinValue is a marker that means "keep the current camera x". Any other value first moves
	/// the camera onto that node and must be a valid index into m_nodes.
	/// </summary>
	public void ScrollToIsland(string in_islandKey, bool in_shouldLockout = false, int in_startNode = -2147483648)
	{
		// the lockout only stays on when requested. It should always tunrn off if you are not requesting a lockout
		if (!in_shouldLockout && m_isScrollLocked)
		{
			SetLockout(false);
		}

		Maybe<int> possibleNode = GetLocationIndexForName(in_islandKey);
		// An unknown key leaves the state and camera unchanged.
		if (!possibleNode.HasValue())
		{
			LogUtils.WarningLog(string.Format("{0}::MoveToIsland - Could not find node for name {1} - bailing", GetType(), in_islandKey));
			return;
		}
		if (in_startNode != int.MinValue)
		{
			Vector3 position = m_cameraRoot.position;
			position.x = m_nodes[in_startNode].position.x;
			m_cameraRoot.position = position;
		}
		m_targetNode = possibleNode.GetValue();
		m_moveToTargetStartPos = m_cameraRoot.position.x;
		m_currentMoveToTime = 0.0f;
		// The scroll time grows with distance: 15 units at the default speed of 7.5 takes 2
		// seconds.
		m_totalMoveToTime = Mathf.Abs(m_moveToTargetStartPos - m_nodes[m_targetNode].position.x) / m_scrollToTargetSpeed;

		m_currentState = State.MOVE_TO_TARGET;
	}

	/// <summary>
	/// Builds m_locations from the children of LocatorConfig_&lt;config&gt;, sorted by world x so
	/// that index order matches left-to-right order on screen. Each child is named Island_N or
	/// POI_X and must have a CameraNode child. The matching object from the object container is
	/// reparented under it.
	/// </summary>
	private void InitLocations(string in_locatorConfig)
	{
		IList<string> islandLocationsList = AppSingleton<LevelsListSystem>.GetInstance().GetReadOnlyOrderedSagaMapIslandsList();

		var configurationToUse = GameObjectUtils.FindChildByName(m_locatorConfigContainer, k_locatorConfigPrefix + in_locatorConfig).GetValueOrDefault();

		int numLocs = configurationToUse.transform.childCount;
		List<GameObject> locations = new List<GameObject>(numLocs);
		for (int i = 0; i < numLocs; i++)
		{
			locations.Add(configurationToUse.transform.GetChild(i).gameObject);
		}

		m_locations = locations.OrderBy((location) => { return location.transform.position.x; } ).ToArray();

		m_nodes = new Transform[m_locations.Length];
		for (int i = 0; i < m_locations.Length; i++)
		{
			string nodeName = m_locations[i].transform.name;
			if (nodeName.Contains(k_locatorIslandPrefix))
			{
				int islandNumber = 1;
				// The text after the last underscore is a 1-based island number into the ordered
				// island list, so "Island_3" maps to list index 2.
				string number = nodeName.Substring(nodeName.LastIndexOf('_') + 1);
				if (!int.TryParse(number, out islandNumber))
				{
					LogUtils.WarningLog(string.Format("{0}::InitLocations - Could not convert substring {1} to int, is the name {2} incorrectly formatted?", GetType(), number, nodeName));
				}

				IslandMarker islandMarker = m_locations[i].AddComponent<IslandMarker>();
				islandMarker.IslandKey = islandLocationsList[islandNumber - 1];

				GameObject islandObject = GameObjectUtils.FindChildByName(m_objectContainer, islandMarker.IslandKey).GetValueOrDefault();
				// worldPositionStays is false, so the object takes on the locator's transform and
				// its own local offsets are kept.
				islandObject.transform.SetParent(m_locations[i].transform, false);
			}
			else if (nodeName.Contains(k_pointOfInterestPrefix))
			{
				// The rest of the name after "POI_" names the object to attach, so "POI_Ship"
				// looks for a child named "Ship".
				string objectName = nodeName.Substring(k_pointOfInterestPrefix.Length);

				GameObject poiObject = GameObjectUtils.FindChildByName(m_objectContainer, objectName).GetValueOrDefault();
				poiObject.transform.SetParent(m_locations[i].transform, false);
			}
			else
			{
				LogUtils.WarningLog("object name " + nodeName + " isn't island or point of interest");
			}

			GameObject cameraNode = GameObjectUtils.FindChildByName(m_locations[i], k_nodeName).GetValueOrDefault();
			m_nodes[i] = cameraNode.transform;
		}
	}

	/// <summary>
	/// A locked island uses the base key plus "_LOCKED"; an unlocked island uses the base key with
	/// no suffix.
	/// </summary>
	private void SetIslandNameTextLocalised(string in_islandName, bool in_isUnlocked = true)
	{
		string key = GetMasterTextKeyForIslandName(in_islandName);
		if(!in_isUnlocked)
		{
			key += k_masterTextIslandLockedKeySuffix;
		}

		m_locationText.text = AppSingleton<LocalisationSystem>.GetInstance().GetLocalisedText(key);
	}

	/// <summary>
	/// Keys are 1-based and zero-padded to three digits: list index 4 gives "005" and so
	/// "ISLAND_005". A name missing from the list logs a warning and falls back to "ISLAND_001".
	/// </summary>
	private string GetMasterTextKeyForIslandName(string in_islandName)
	{
		IList<string> allIslandNames = AppSingleton<LevelsListSystem>.GetInstance().GetReadOnlyOrderedSagaMapIslandsList();
		List<string> islandNamesAsList = new List<string>(allIslandNames);

		int islandNumber = 0;
		if(islandNamesAsList.Contains(in_islandName))
		{
			islandNumber = islandNamesAsList.IndexOf(in_islandName);
		}
		else
		{
			LogUtils.WarningLog(string.Format("{0}::SetIslandNameTextLocalised - Could not find provided island name {1} in island list", GetType(), in_islandName));
		}

		string paddedIslandNumber = (islandNumber + 1).ToString().PadLeft(3, '0');
		return string.Format(k_masterTextIslandKeyFormat, paddedIslandNumber);
	}

	private void ClearIslandNameText()
	{
		m_locationText.text = string.Empty;
	}

	private void Update()
	{
		switch (m_currentState)
		{
			case State.MOVE_TO_TARGET:
				// Uses the APP time channel of the project's Time wrapper, not UnityEngine.Time.
				m_currentMoveToTime += Time.getDeltaTime(Time.Channel.APP);
				float timeRatio = Mathf.Clamp01(m_currentMoveToTime / m_totalMoveToTime);
				Vector3 moveTarget = m_cameraRoot.position;
				// Eases from the x value captured in ScrollToIsland, not the current x, so the
				// curve is computed from one fixed start point.
				moveTarget.x = EasingUtils.QuadEaseInOut(m_moveToTargetStartPos, m_nodes[m_targetNode].position.x, timeRatio);
				m_cameraRoot.position = moveTarget;
				// The focus callbacks fire only once the eased scroll is complete.
				if (timeRatio >= 1.0f)
				{
					OnScrolledToItem(m_locations[m_targetNode]);
					m_currentState = State.ACTIVE;
				}
			break;
			case State.ACTIVE:
				if (m_snapToTarget)
				{
					// Moves at most m_snapSpeed units per second toward the node. At 40 and a
					// frame of 0.02 s that is 0.8 units a frame, and the last step is the
					// remaining distance.
					float totalSnap = Time.getDeltaTime(Time.Channel.APP) * m_snapSpeed;
					float delta = m_cameraRoot.position.x - m_nodes[m_targetNode].position.x;
					// The sign points from the camera toward the node: a camera to the right of
					// the node (positive delta) moves by a negative amount.
					int signOfDelta = -1;
					if (delta < 0.0f)
					{
						signOfDelta = 1;
					}

					delta = Mathf.Abs(delta);
					float incrementAmount = signOfDelta * Mathf.Min(delta, totalSnap);
					m_cameraRoot.position = m_cameraRoot.position + new Vector3(incrementAmount, 0.0f, 0.0f);

					if (m_cameraRoot.position.x == m_nodes[m_targetNode].position.x)
					{
						m_snapToTarget = false;
						OnScrolledToItem(m_locations[m_targetNode]);
					}
				}
			break;
		}
	}

	/// <summary>
	/// Called when the camera settles on a location from either movement path. It shows the island
	/// name or hides the label for points of interest, then calls OnScrolledTo on any
	/// custom-functionality component under the item.
	/// </summary>
	private void OnScrolledToItem(GameObject in_item)
	{
		m_focusedItem = in_item;

		IslandMarker islandMarker = m_focusedItem.GetComponent<IslandMarker>();
		if(islandMarker != null)
		{
			// if the island has a waiting unlock notification, show it
			{
				MiscellaneousStorage misc = AppSingleton<MiscellaneousStorage>.GetInstance();
				Maybe<string> title_of_island_with_new_pig = misc.TryGetWaitingIslandUnlockNotification();
				// A pending unlock notification is shown only on the island it names, then cleared
				// so it appears only once.
				if (title_of_island_with_new_pig.HasValue() && title_of_island_with_new_pig.GetValue() == islandMarker.IslandKey)
				{
					misc.SetWaitingIslandUnlockNotification(string.Empty);
					misc.SetNewPlayableIslandContent(false);
					SceneSingleton<PopupManager>.GetInstance().Push(m_pigsUnlockedPanel, PopupManager.Priority.MEDIUM);
				}
			}

			this.m_locationText.gameObject.SetActive(true);
			// The lock state selects the "_LOCKED" text variant.
			SetIslandNameTextLocalised(islandMarker.IslandKey, AppSingleton<LevelProgressSystem>.GetInstance().IsIslandUnlocked(islandMarker.IslandKey));
		}
		else
		{
			this.m_locationText.gameObject.SetActive(false);
		}

		IIslandSelectionCustomFunctionality customFunc = m_focusedItem.GetComponentInChildren<IIslandSelectionCustomFunctionality>();
		if (customFunc != null)
		{
			customFunc.OnScrolledTo();
		}
	}

	/// <summary>
	/// Undoes OnScrolledToItem; it does nothing if no item is focused.
	/// </summary>
	private void OnScrolledFromItem()
	{
		if (m_focusedItem == null)
		{
			return;
		}

		IIslandSelectionCustomFunctionality customFunc = m_focusedItem.GetComponentInChildren<IIslandSelectionCustomFunctionality>();
		if (customFunc != null)
		{
			customFunc.OnScrolledFrom();
		}

		ClearIslandNameText();
		m_focusedItem = null;
	}

	/// <summary>
	/// Starts every touch as a possible tap. OnDragged switches it to a drag once the move passes
	/// the threshold, and OnUp uses the flag to tell the two apart.
	/// </summary>
	public void OnDown(Vector2 in_position)
	{
		m_touchStartScreenPos = in_position;
		m_lastKnownPlaneIntersect = GetScrollPlaneIntersectFromScreenPos(in_position);
		this.m_isDragging = false;
	}

	public void OnDragged(Vector2 in_position)
	{
		// While locked, drags are ignored entirely and m_isDragging is never set, so OnUp treats
		// the release as a tap.
		if (m_isScrollLocked)
		{
			return;
		}

		if(!m_isDragging && MathUtils.DoesScreenDistanceExceedThresholdFractionSqrd(Vector2.SqrMagnitude(in_position - m_touchStartScreenPos), m_selectThresholdScreenFractionSqrd))
		{
			m_isDragging = true;
		}

		if(m_isDragging)
		{
			// A drag cancels an eased scroll in progress, so the finger takes over the camera.
			if (m_currentState == State.MOVE_TO_TARGET)
			{
				m_currentState = State.ACTIVE;
			}

			this.m_locationText.gameObject.SetActive(false);

			Vector3 planeIntersect = GetScrollPlaneIntersectFromScreenPos(in_position);
			
			// direction the drag happened
			int dirOfDrag = in_position.x > m_lastKnownDragPosition.x ? -1 : 1;

			// Negated so the world stays under the finger: moving the finger right moves the
			// camera left.
			float delta = -(planeIntersect - m_lastKnownPlaneIntersect).x;
			float targetPos = m_cameraRoot.position.x + delta;

#region Bouncebacking logic
			// see if target location is past end of rail
			float distFromBounceMinPosition = 0f;
			int isPastRail = 0;
			if (targetPos < m_nodes[0].position.x) //out of bounds at the left side of the rail
			{
				distFromBounceMinPosition = m_nodes[0].position.x - targetPos;
				isPastRail = -1;
			}
			if (targetPos > m_nodes[m_nodes.Length - 1].position.x) //out of bounds at the right end of the rail
			{
				distFromBounceMinPosition = targetPos - m_nodes[m_nodes.Length - 1].position.x;
				isPastRail = 1;
			}

			// this is like the ease ratio
			float overdrag = Mathf.Clamp01(distFromBounceMinPosition/10f);
			float dragMultiplier = overdrag*(-1f) + 1f;

			// if direction dragged and isn't way past the rail ends, return normal drag multiplier
			if (dirOfDrag * isPastRail < 0)
			{
				dragMultiplier = 1f;
			}
#endregion

			m_cameraRoot.position = m_cameraRoot.position + new Vector3(delta*dragMultiplier, 0.0f, 0.0f);
			// Recomputed after the camera moves, because the same screen point now hits a
			// different world point. Without this, the next delta would count this frame's
			// movement twice.
			m_lastKnownPlaneIntersect = GetScrollPlaneIntersectFromScreenPos(in_position);
		}
		// Updated even before a drag begins, so the first drag frame and OnUp compare against the
		// previous event.
		m_lastKnownDragPosition = in_position;
	}

	/// <summary>
	/// Back works like the map button and tries to enter the current island.
	/// </summary>
	private void OnBackButton()
	{
		// consume the back button event so that the OS does not detect it and cause us to show the quit dialog in this scene.
		OnToMapPressed();
	}

	public void OnUp(Vector2 in_position)
	{
		if(!m_isDragging)
		{
			Ray ray = Camera.main.ScreenPointToRay(in_position);
			RaycastHit hitInfo;
			// Only colliders on the SELECTABLE layer within 100 units count as hits.
			if (Physics.Raycast(ray, out hitInfo, 100.0f, LayerUtils.LayerToMask(LayerConstant.SELECTABLE)))
			{
				GameObject hitItemRoot = hitInfo.collider.gameObject;

				IIslandSelectionCustomFunctionality customFunc = hitItemRoot.GetComponentInChildren<IIslandSelectionCustomFunctionality>();
				if (customFunc != null)
				{
					customFunc.OnSelected();
				}

				// A tap on a level marker during lockout still calls OnSelected above but cannot
				// start an island. The IslandMarker is on the collider's parent, which is the
				// locator that InitLocations created.
				if (hitItemRoot.tag.Equals("LevelMarker") && !m_isScrollLocked)
				{
					IslandMarker islandMarker = hitItemRoot.transform.parent.GetComponent<IslandMarker>();
					TrySelectIsland(islandMarker.IslandKey);
				}
			}
		}

		else
		{
			// drag ended - choose the element to scroll to
			// we check where we are in the world and find the closest item, then flag it for snapping there
			// the snapping is done in the "active" state

			float selectedPosition = m_cameraRoot.position.x;
			int closest = 0;
			float min = float.MaxValue;
			for (int i = 0; i < m_nodes.Length; i++)
			{
				float distance = Mathf.Abs(m_nodes[i].position.x - selectedPosition);
				if (distance < min)
				{
					min = distance;
					closest = i;
				}
			}

			// direction from selected centered over to the node
			int directionToNextNode = m_nodes[closest].position.x - selectedPosition > 0.0f ? 1 : -1;

			// direction last swipe(s) happened
			float swipeDelta = m_lastKnownDragPosition.x - in_position.x;
			int swipeDir = swipeDelta > 0.0f ? 1 : -1;

			// check how close we got to threshold - if movement is "big" enough, skip a node
			if (MathUtils.DoesScreenDistanceExceedThresholdFractionSqrd(swipeDelta * swipeDelta, m_velocityThresholdForSkip))
			{            
				// if the swipe direction is not opposite to the direction you'd need to move to reach the node,
				// you may only advance one node and must transition to the node right ahead/behind depending on the swipe direction
				// dot product will be positive if vectors are pointing in the same direction
				if (directionToNextNode * swipeDir <= 0)
				{
					m_targetNode = Mathf.Clamp(closest + swipeDir, 0, m_nodes.Length - 1);
				}
				else
				{
					m_targetNode = closest;
				}
			}
			// we didn't swipe enough to skip anything
			else
			{
				m_targetNode = closest;
			}

			// The snap itself runs in Update's ACTIVE branch.
			m_snapToTarget = true;
			OnScrolledFromItem();
		}
	}

	/// <summary>
	/// Returns the first location in left-to-right order whose IslandMarker key matches, or that
	/// has a child object with the given name, so POI names and island keys share one lookup.
	/// </summary>
	private Maybe<int> GetLocationIndexForName(string in_name)
	{
		int result = 0;
		bool found = false;
		for (int i = 0; i < m_locations.Length; i++)
		{
			IslandMarker marker = m_locations[i].GetComponent<IslandMarker>();
			if (marker != null && marker.IslandKey == in_name)
			{
				found = true;
				result = i;
				break;
			}
			else
			{
				Maybe<GameObject> possiblePOI = GameObjectUtils.FindChildByName(m_locations[i], in_name);
				if (possiblePOI.HasValue())
				{
					found = true;
					result = i;
					break;
				}
			}
		}

		return found ? Maybe<int>.Some(result) : Maybe<int>.None();
	}

	/// <summary>
	/// When the ray misses the plane, this logs a warning but still returns ray.GetPoint(distance).
	/// For a parallel ray, that point is the ray origin, since Unity's Plane.Raycast reports a
	/// distance of 0.
	/// </summary>
	public Vector3 GetScrollPlaneIntersectFromScreenPos(Vector2 in_screenPos)
	{
		Ray ray = Camera.main.ScreenPointToRay(in_screenPos);
		float distance;
		bool intersecting = m_scrollParallelPlane.Raycast(ray, out distance);
		if(!intersecting)
		{
			string reasonString = distance == 0f ? "ray is parallel to plane" : "ray is pointing away from plane";
			LogUtils.WarningLog(string.Format("{0}::GetScrollPlaneIntersectFromScreenPos - Screen point won't intersect plane because {1}", GetType(), reasonString));
		}
		
		return ray.GetPoint(distance);
	}

	/// <summary>
	/// Locked islands are ignored. An unlocked island is stored as current and the map loads; if
	/// the selection event starts a dialogue, both steps wait until the dialogue finishes.
	/// </summary>
	private void TrySelectIsland(string in_islandKey)
	{
		if (AppSingleton<LevelProgressSystem>.GetInstance().IsIslandUnlocked(in_islandKey))
		{
			bool dialogueTriggered = GameEvent.TriggerGameEventThatMayStartDialogue(string.Format("{0}{1}", "IslandSelected_", in_islandKey));
			if(dialogueTriggered)
			{
				// The lambda captures the key, and OnDialogueFinished runs it once and then clears
				// it.
				m_onDialogueComplete = () => { AppSingleton<MapDataSystem>.GetInstance().SetCurrentIsland(in_islandKey); GoToMap(); };
				SceneSingleton<DialogueSystem>.GetInstance().OnDialogueFinished += OnDialogueFinished;
			}
			else
			{
				AppSingleton<MapDataSystem>.GetInstance().SetCurrentIsland(in_islandKey);
				GoToMap();
			}
		}
	}

#region Digimarc Stuff
	public void SetLockout(bool in_locked)
	{
		bool enableKids = true;
		bool wasLocked = m_isScrollLocked;
		m_isScrollLocked = in_locked;
		// The map button is hidden while locked. The attention seeker is passed only on a change
		// from locked to unlocked, and a repeated unlock call does not pass it again.
		m_selectionUI.ShowMapButton(!in_locked, !m_isScrollLocked && wasLocked == enableKids);
	}
#endregion

	/// <summary>
	/// Unsubscribes itself and the input handlers after the dialogue, so no drags or back presses
	/// reach this scene while the map loads.
	/// </summary>
	private void OnDialogueFinished()
	{
		if (m_onDialogueComplete != null)
		{
			m_onDialogueComplete();
		}

		if (SceneSingleton<DialogueSystem>.GetInstance() != null)
		{
			SceneSingleton<DialogueSystem>.GetInstance().OnDialogueFinished -= OnDialogueFinished;
		}

		if (SceneSingleton<InputSystem>.GetInstance() != null)
		{
			SceneSingleton<InputSystem>.GetInstance().Unsubscribe(InputSubscribers.k_panning);
			SceneSingleton<InputSystem>.GetInstance().KeyboardInputController.Unsubscribe(InputSubscribers.k_UIScene);
		}

		m_onDialogueComplete = null;
	}
	public void OnToMapPressed()
	{
		TrySelectIsland(AppSingleton<MapDataSystem>.GetInstance().GetCurrentIsland());
	}

	/// <summary>
	/// Downloads are paused here and allowed again by Start when the player returns to this scene.
	/// </summary>
	public void GoToMap()
	{
		//oh hey, the user is playing. STOP DOWNLOADING STUFF IS GAME IS STALLING!
		MultiPartDownloadSystem downloadSystem = AppSingleton<MultiPartDownloadSystem>.GetInstance();
		if (downloadSystem != null)
		{
			AppSingleton<MultiPartDownloadSystem>.GetInstance().SetDownloadPermission(false);
		}
		m_selectionUI.gameObject.SetActive(false);
		AppSingleton<SceneLoadSystem>.GetInstance().LoadScene(SceneLoadSystem.Scenes.MAP);
	}

	/// <summary>
	/// Set in the static m_entryParameters before this scene loads. m_initialFocus is an island key
	/// or POI object name.
	/// </summary>
	public class EntryParameters
	{
		public EntryMode m_entryMode;
		public string m_initialFocus;

		public EntryParameters(EntryMode in_mode, string in_focus)
		{
			m_entryMode = in_mode;
			m_initialFocus = in_focus;
		}
	}
}
