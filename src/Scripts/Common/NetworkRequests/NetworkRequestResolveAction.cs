/// <summary>
/// How a finished network request resolves; Done is its only value.
/// </summary>
public enum NetworkRequestResolveAction
{
	Done
}
