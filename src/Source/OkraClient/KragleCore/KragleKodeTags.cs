/// <summary>
/// Compile-time tags the Kode entities mark themselves with; the rules match on them
/// </summary>
public class KragleKodeTags
{
	public const uint ENTITY_EXPRESSIONV = 0x8u;
	public const uint ENTITY_WIRE = 0x200u;
	public const uint ENTITY_STATEMENT = 0x4000u;
}
