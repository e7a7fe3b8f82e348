/// <summary>
/// Declares three callbacks for an island selection entry: being scrolled to, being scrolled away
/// from, and being selected.
/// </summary>
public interface IIslandSelectionCustomFunctionality
{
	void OnScrolledTo();

	void OnScrolledFrom();

	void OnSelected();
}
