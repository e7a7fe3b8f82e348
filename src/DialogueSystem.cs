/*
 * Plays scripted dialogue one at a time. A game event or a caller names a dialogue ID, which plays
 * only if it is missing from the local user's viewed list or is forced; it is loaded from a JSON
 * asset into DialogueData and wrapped in a DialogueInstance. A READY system turns ACTIVE, loads
 * the dialogue UI scene additively in a coroutine, then hands the instance to that scene's
 * DialogUIController, while an ACTIVE system queues or rejects new requests. When the controller
 * reports the dialogue finished, the UI is destroyed, state returns to READY and the next queued
 * dialogue starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DialogueSystem : SceneSingleton<DialogueSystem> {
	/// <summary>
	/// JSON asset mapping game event names to dialogue IDs; OnGameEvent looks events up here.
	/// </summary>
	private const string k_triggerFile = "Dialogue/DialogueTriggers";
	private const string k_DialogueUISceneName = "UIDialog";
	private const string k_DialogueUIBaseObjectName = "UIDialog";
	private const string k_dialogueCacheFilename = "DialogueCache.json";

	//---------------------- structs/types -------------------
	public enum SystemState {
		UNINITIALIZED,
		READY,
		ACTIVE,
		TOTAL
	};

	public class Command {
		public bool DismissPrevious;
		public string DialogueToDismiss; // can be null or empty, or be unmatched
		public string DialogueToShow; // can be null or empty
	}


	//---------------------- public variables ---------------
	public event System.Action OnDialogueStarted = () => { };
	public event System.Action OnDialogueFinished = () => { };


	//---------------------- private variables -------------
	private Dictionary<string, string> m_dialogueTriggers;
	/// <summary>
	/// IDs already shown to the local user, mirrored to a per-user file; stays null until Start or
	/// the first TryShowDialogue loads it.
	/// </summary>
	private List<string> m_viewedDialogues;
	private Queue<DialogueData> m_queuedDialogues = new Queue<DialogueData>();

	private DialogueData m_activeDialogueData;
	private DialogueInstance m_activeDialogueInstance;
	private SystemState m_state;
	

	// references to created objects
	private GameObject m_UIObject;
	private DialogUIController m_dialogueUIController;

	/// <summary>
	/// Set when a skip arrives before the instance is ACTIVE; CreateDialogueUI reads and clears it
	/// once the UI scene has loaded.
	/// </summary>
	private bool m_skipRequested = false;

	//----------------------------- functions -------------------------
	public override void OnAwake() {
		m_state = SystemState.READY;

		// load trigger file
		m_dialogueTriggers = JsonUtils.ParseJsonFileFromAssetBundle<Dictionary<string, string>>(k_triggerFile, JsonUtils.LoadType.DOWNLOAD).GetValueOrDefault(new Dictionary<string, string>());
	}

	private void Start() {
		if (m_viewedDialogues == null) {
			m_viewedDialogues = LoadViewedDialoguesCache();
		}
		AppSingleton<GameEventSystem>.GetInstance().OnEvent += OnGameEvent;
	}

	public bool IsDialogueShowing() {
		return m_activeDialogueData != null;
	}


	//---------------- Caching System -------------------------

	private List<string> LoadViewedDialoguesCache() {

		string cacheName = AppSingleton<LocalUserSystem>.GetInstance().BuildLocalUserFilename(k_dialogueCacheFilename);
		if (TextFileUtils.DoesFileExist(cacheName, TextFileUtils.Location.PERSISTENT)) {

			string jsonString = TextFileUtils.ReadFromFilePossiblyEncrypted(cacheName, TextFileUtils.Location.PERSISTENT, null);

			Maybe<string[]> array = JsonUtils.ParseJsonFileFromBuffer<string[]>(jsonString);

			// A missing file and unparseable JSON both fall back to an empty list, so every
			// dialogue then counts as unseen.
			if (array.HasValue()) {
				return new List<string>(array.GetValue());
			}
		}
		return new List<string>();
	}

	/// <summary>
	/// Saves the viewed dialogues cache.
	/// </summary>
	private void SaveViewedDialoguesCache(List<string> in_viewed) {
		string cacheName = AppSingleton<LocalUserSystem>.GetInstance().BuildLocalUserFilename(k_dialogueCacheFilename);

		JsonUtils.SaveDataToJsonFileOnDevice<string[]>(cacheName, in_viewed.ToArray(), TextFileUtils.Location.PERSISTENT, null, false);
	}



	//---------------- Show/Queue System -----------------------
	public void OnGameEvent(string in_event) {
		string dialogueName;
		if (m_dialogueTriggers.TryGetValue(in_event, out dialogueName)) {
			// Triggered dialogue is neither forced nor queued, so it plays only if unseen and no
			// other dialogue is running.
			TryShowDialogue(dialogueName, false, false);	
		}
	}

	public bool TryShowDialogue(string in_dialogueID, bool in_forceShow = false, bool in_allowQueueing = false, bool in_allowSkipCurrent = false) {
		if (m_viewedDialogues == null) {
			m_viewedDialogues = LoadViewedDialoguesCache();
		}

		// Forcing bypasses the viewed check; either way the ID is recorded and saved before the
		// dialogue file is loaded.
		if (in_forceShow || !m_viewedDialogues.Contains(in_dialogueID)) {
			// add and save
			m_viewedDialogues.Add(in_dialogueID);
			SaveViewedDialoguesCache(m_viewedDialogues);

			// play
			DialogueData data = CreateDialogueData(in_dialogueID);
			if (data == null) {
				return false;
			}
			StartDialogue(data, in_allowQueueing, in_allowSkipCurrent);

			return true;
		}

		// dialogue has already been viewed
		return false;
	}

	private DialogueData CreateDialogueData(string in_dialogueFileName) {
		DialogueData returnData =  JsonUtils.ParseJsonFileFromAssetBundle<DialogueData>("Dialogue/" + in_dialogueFileName, JsonUtils.LoadType.DOWNLOAD).GetValueOrDefault(null);
		if (returnData == null) {
			LogUtils.ErrorLog("No dialogue file: " + in_dialogueFileName);
			return null;
		}

		// PostLoadInit stores the name that ExecuteCommand's dismiss match compares against, and
		// sets DialogueLength to the loaded array's size, e.g. a file with 4 parts gives 4.
		returnData.PostLoadInit(in_dialogueFileName);
		return returnData;
	}

	private void StartDialogue(DialogueData in_dd, bool in_queue = false, bool in_force = false ) {

		if (m_state == SystemState.READY) {
			m_activeDialogueData = in_dd;
			m_activeDialogueInstance = new DialogueInstance(in_dd);
			m_state = SystemState.ACTIVE;
			AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(true);

			StartCoroutine(CreateDialogueUI());
		} else if (m_state == SystemState.ACTIVE) {
			// A forced request skips the running dialogue first; it is then queued when queueing
			// is allowed, otherwise dropped with an error even though the old dialogue was
			// skipped.
			if (in_force) {
				SkipDialogue();
			}

			if (in_queue) {
				QueueDialogue(in_dd);
			} else {
				LogUtils.ErrorLog("Can't start unqueueable dialogue while another is running");
			}
		}
	}

	public void AdvanceDialogue() {
		if (m_state != SystemState.ACTIVE) {
			return;
		}

		m_activeDialogueInstance.Advance();
	}

	public void QueueDialogue(DialogueData in_data) {
		m_queuedDialogues.Enqueue(in_data);
	}

	public void SkipDialogue() {
		if (m_state != SystemState.ACTIVE) {
			return;
		}

		if (!m_activeDialogueInstance.Skip()) {
			// we have started skipping but need to wait for the UI to clean itself up before starting the next dialogue
			m_skipRequested = true;
		}
	}

	private IEnumerator CreateDialogueUI() {
		m_activeDialogueInstance.OnDialogueStartsLoading();

		// Application.LoadLevelAdditiveAsync adds the UI scene on top of the current one; the
		// coroutine resumes once it has loaded.
		AsyncOperation loadOperation = Application.LoadLevelAdditiveAsync(k_DialogueUISceneName);
		yield return loadOperation;
		
		m_UIObject = GameObject.Find(k_DialogueUISceneName);
		m_dialogueUIController = m_UIObject.GetComponent<DialogUIController>();

		// Example: SkipDialogue during LOADING finds the instance not ACTIVE, so Skip returns
		// false and this flag is set; here the UI is torn down at once and any queued dialogue
		// begins.
		if (m_skipRequested) {
			// no longer need the UI
			m_skipRequested = false;
			HandleOnDialogueFinished();
		} else {
			// wait until the scene is loaded to set up delegate, otherwise it will be defaulted and the dialogue won't be hooked up to the UI
			m_dialogueUIController.OnDialogueFinished += HandleOnDialogueFinished;
			m_dialogueUIController.StartInstance(m_activeDialogueInstance);
			// Loading is marked finished before StartDialogue, so the first part is shown only
			// after the controller already holds the instance.
			m_activeDialogueInstance.OnDialogueFinishesLoading();
			m_activeDialogueInstance.StartDialogue();
			OnDialogueStarted();
		}
	}

	private void HandleOnDialogueFinished() {
		// shut down visuals
		m_dialogueUIController.OnDialogueFinished -= HandleOnDialogueFinished;

		GameObject.Destroy(m_UIObject);
		m_UIObject = null;
		m_dialogueUIController = null;
		m_activeDialogueData = null;
		m_activeDialogueInstance = null;

		// Back to READY before the queue is read, so the dequeued dialogue goes through the normal
		// start branch.
		m_state = SystemState.READY;
		OnDialogueFinished();
		AppSingleton<GameEventSystem>.GetInstance().TriggerEvent("DialogueDismissed");
		AppSingleton<AdsSystem>.GetInstance().SetNewsBlock(false);

		// if there is stuff in the queue, play it
		if (m_queuedDialogues.Count > 0) {
			StartDialogue(m_queuedDialogues.Dequeue());
		}
	}

	public SystemState GetState() {
		return m_state;
	}

	public void ExecuteCommand(Command in_command) {
		// DismissPrevious skips whatever is running; otherwise only a dialogue whose loaded name
		// matches DialogueToDismiss is skipped, e.g. "intro" skips only while "intro" is active.
		if (in_command.DismissPrevious) {
			SkipDialogue();
		} else if (in_command.DialogueToDismiss != null && in_command.DialogueToDismiss.Length > 0 && m_activeDialogueInstance != null && m_activeDialogueInstance.GetData().GetName() == in_command.DialogueToDismiss) {
			SkipDialogue();
		}

		// The new dialogue is forced and queueable, so it plays even if already viewed and waits
		// behind a running one instead of being rejected.
		if (in_command.DialogueToShow != null && in_command.DialogueToShow.Length > 0) {
			TryShowDialogue(in_command.DialogueToShow, true, true);
		}		
	}

	public override void OnRelease() {
		if (AppSingleton<GameEventSystem>.GetInstance()) {
			AppSingleton<GameEventSystem>.GetInstance().OnEvent -= OnGameEvent;
		}
	}
}
