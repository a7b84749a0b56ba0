/// <summary>
/// Possible outcomes of a network request: success, or one of several kinds of error.
/// </summary>
public enum YahooNetworkRequestStatus
{
	Ok,
	ErrorConnection,
	ErrorInvalidLogin,
	ErrorRegistration,
	ErrorServerFail,
	ErrorUnknown
}
