/// <summary>
/// Carries the loading popup's body text and whether cancelling is allowed, which defaults to true.
/// </summary>
public class LoadingServerPopupParameters : StateParameters
{
	public bool allowCancel = true;
	public string loadingBody;
}
