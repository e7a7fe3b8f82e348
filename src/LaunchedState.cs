/// <summary>
/// Requests the whole-room-view cutscene on activation and switches to ReviewWinState when an
/// objective completes. The completion handler is subscribed in Start and removed in OnRelease.
/// </summary>
public class LaunchedState : SceneState<LaunchedState>
{
	private void Start()
	{
		ObjectiveSystem.GetInstance().OnObjectiveComplete += this.OnObjectiveComplete;
	}

	protected override void OnActive()
	{
		CutsceneManager.GetInstance().Request(CutsceneManager.Name.WHOLE_ROOM_VIEW);
	}

	protected override void OnInactive()
	{

	}

	private void OnObjectiveComplete()
	{
		SceneStateSystem.GetInstance().SetActiveState(ReviewWinState.GetInstance());
	}

	public override void OnRelease()
	{
		if (ObjectiveSystem.GetInstance() == null)
		{
			return;
		}

		ObjectiveSystem.GetInstance().OnObjectiveComplete -= OnObjectiveComplete;
	}
}
