/// <summary>
/// Categories a Kragle code token can take: none, text, number, string, control.
/// </summary>
public enum KragleKodeTokenType
{
	None,
	Text,
	Number,
	String,
	Control,
}
