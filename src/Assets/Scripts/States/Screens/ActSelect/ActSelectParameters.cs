/// <summary>
/// Carries a story id and an act id; the act id defaults to -1.
/// </summary>
public class ActSelectParameters : StateParameters
{
	public string storyId;
	public int actId = -1;
}
