/// <summary>
/// The kind of data a Kragle connector carries
/// </summary>
public enum KragleType
{
	None,
	Int,
	IntList,
	Tile,
	TileList,
	Unit,
	UnitList,
	Trigger,
	TriggerList,
}
