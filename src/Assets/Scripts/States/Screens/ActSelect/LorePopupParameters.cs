/// <summary>
/// Carries a story and an act; LorePopup reads only the act's name and description.
/// </summary>
public class LorePopupParameters : StateParameters
{
	public DungeonStory dungeonStory;
	public DungeonAct dungeonAct;
}
