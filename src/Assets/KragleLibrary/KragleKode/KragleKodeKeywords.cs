/// <summary>
/// Lists the reserved words as string constants, and IsKeyword reports whether a string exactly
/// matches one of them, case-sensitively, so null or any other casing never matches.
/// </summary>
public class KragleKodeKeywords
{
	public const string Module = "module";
	public const string Node = "node";	
	public const string Import = "import";
	public const string Export = "export";
	
	public const string While = "while";
	public const string If = "if";
	public const string Else = "else";
	
	public const string Break = "break";
	public const string Continue = "continue";
	public const string Return = "return";
	
	public const string Fire = "fire";
	
	public KragleKodeKeywords()
	{
	}

	public static bool IsKeyword(string str)
	{
		return (str == Module || str == Node || str == Import || str == Export || str == While || str == If || str == Else || str == Break || str == Continue || str == Return || str == Fire);
	}
}
