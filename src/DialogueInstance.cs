/// <summary>
/// Walks a listener through the parts of one DialogueData, one part per Advance call: each part's
/// string ID goes to OnNewDialogPart, and OnDialoguePosChanged fires only when a part's position
/// differs from the one before it. The owner drives the State values: InitWithData resets to
/// INITIALIZED, the loading calls set LOADING then READY, and StartDialogue sets ACTIVE and shows
/// part 0. Running past DialogueLength, or calling Skip while ACTIVE, sets FINISHED and fires
/// OnDialogComplete.
/// </summary>
public class DialogueInstance {
	public enum State {
		UNINITIALIZED,
		INITIALIZED,
		LOADING,
		READY,
		ACTIVE,
		FINISHED,
		TOTAL
	}

	public delegate void NewDialogPartDelegate(string in_string);
	public delegate void DialoguePosChangedDelegate(DialogueData.DialoguePositionEnum in_position);
	public delegate void DialogCompleteDelegate();

	public NewDialogPartDelegate OnNewDialogPart;
	public DialoguePosChangedDelegate OnDialoguePosChanged;
	public DialogCompleteDelegate OnDialogComplete;

	private string m_name;
	private DialogueData m_data;
	private State m_state;
	private int m_index;
	
	/// <summary>
	/// Starts at TOTAL so the first part shown reports its position, unless that part also holds
	/// TOTAL.
	/// </summary>
	private DialogueData.DialoguePositionEnum m_currentDialoguePos = DialogueData.DialoguePositionEnum.TOTAL;

	public DialogueInstance(DialogueData in_data) {
		InitWithData(in_data);
    }

	public void InitWithData(DialogueData in_data) {
		m_data = in_data;
		// -1 so that the Advance made by StartDialogue lands on index 0.
		m_index = -1;
		m_state = State.INITIALIZED;
    }

	public DialogueData GetData() {
		return m_data;
    }

	public bool ShouldBackingBeEnabled() {
		return m_data.BackingEnabled;
    }

	public bool ShouldInteractionBeEnabled() {
		return m_data.UserInteractionEnabled;
    }

	public void OnDialogueStartsLoading() {
		m_state = State.LOADING;
    }

	public void OnDialogueFinishesLoading() {
		m_state = State.READY;
    }

	public void StartDialogue() {
		m_state = State.ACTIVE;
		Advance();
    }

	public void Advance() {
		++m_index;
		if (m_index >= m_data.DialogueLength) {
			m_state = State.FINISHED;
			if (OnDialogComplete != null) {
				OnDialogComplete();
			}
		} else {
			ShowCurrentDialoguePart();
		}
    }

	// returns whether the dialogue was actually skipped, or is just queued to be skipped
	public bool Skip() {
		if (m_state == State.ACTIVE) {
			m_state = State.FINISHED;
			if (OnDialogComplete != null) {
				OnDialogComplete();
			}

			return true;
		}

		return false;
    }

	private void ShowCurrentDialoguePart() {
		DialogueData.DialoguePart part = m_data.DialogueParts[m_index];

		if (part.DialoguePos != m_currentDialoguePos) {
			m_currentDialoguePos = part.DialoguePos;
			if (OnDialoguePosChanged != null) {
				OnDialoguePosChanged(m_currentDialoguePos);
			}
		}

		if (OnNewDialogPart != null) {
			OnNewDialogPart(part.StringID);
		}		
    }
}
