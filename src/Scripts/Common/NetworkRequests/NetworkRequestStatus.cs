/// <summary>
/// Result of a network request: Ok or UnknownNetworkError.
/// </summary>
public enum NetworkRequestStatus
{
	Ok,
	UnknownNetworkError
}
