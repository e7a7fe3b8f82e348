public class DialogueData {
	public enum DialoguePositionEnum {
		TOP,
		MIDDLE,
		BOTTOM,
		TOTAL
	}

	public enum ActionEnum {
		NEUTRAL,
		ANGRY,
		HAPPY,
		SHOCKED,
		THOUGHT,
		QUIZZICAL
	}

	public class DialoguePart {
		public string StringID;
		public DialoguePositionEnum DialoguePos = DialoguePositionEnum.BOTTOM;
	}

	private const int k_arrayAllocSize = 9;
	public DialoguePart[] DialogueParts;
	public int DialogueLength;

	private string m_name;
	public bool BackingEnabled = true;
	public bool UserInteractionEnabled = true;


	public DialogueData() {

		DialogueLength = 0;
		// preallocate a bunch of dialogue parts
		DialogueParts = new DialoguePart[k_arrayAllocSize];
	}

	// allow for loading from files and caching name locally
	public void PostLoadInit(string in_name) {
		m_name = in_name;  // ok to store immediately, since class will be fully initialized within this frame
		// A loaded file fills the array exactly, so its size is the part count.
		DialogueLength = DialogueParts.Length;
	}

	public void AddPart(DialoguePart in_part) {
		// if our allocated array is too small, allocate more space
		if (DialogueParts.Length < DialogueLength + 1) {
			// Grows to the next multiple of 9 above the current length. For example, a length of 9
			// gives 18 slots, and 18 gives 27.
			System.Array.Resize(ref DialogueParts, ((DialogueLength / k_arrayAllocSize) + 1) * k_arrayAllocSize);
		}

		DialogueParts[DialogueLength] = in_part;
		++DialogueLength;
	}

	public void SetPart(int in_index, DialoguePart in_part) {
		DialogueParts[in_index] = in_part;
	}

	public void RemovePart() {
		RemovePart(DialogueLength - 1);
	}

	public void RemovePart(int in_index) {
		for (int i = in_index; i < DialogueLength - 1; i++) {
			DialogueParts[i] = DialogueParts[i + 1];
		}
		// Slots past DialogueLength are not cleared, so removed parts stay referenced in the
		// array. ClearParts behaves the same way.
		--DialogueLength;
	}

	public void ClearParts() {
		DialogueLength = 0;
	}

	public string GetName() {
		return m_name;
	}

	public static DialoguePart CreatePart(string in_stringID) {
		return new DialoguePart() {
			StringID = in_stringID
		};
	}
}
