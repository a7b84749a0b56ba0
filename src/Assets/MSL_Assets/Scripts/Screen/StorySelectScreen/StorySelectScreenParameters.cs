/// <summary>
/// Optional story and act (-1 for none) opened after the intro.
/// </summary>
public class StorySelectScreenParameters : StateParameters
{
	public string GoToStory;
	public int GoToAct = -1;
}
