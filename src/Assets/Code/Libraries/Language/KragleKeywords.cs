/// <summary>
/// Exposes the language's four keywords as fixed strings.
/// </summary>
public class KragleKeywords
{
	public static string Module { get { return "module";}}
	public static string Import { get { return "import";}}
	public static string Export { get { return "export";}}
	public static string Node   { get { return "node";}}
}
