// Stand-in for PlayerIOClient.PlayerIO and QuickConnect: sign-in and registration answered by the in-process GameServer.
using System.Collections.Generic;

namespace PlayerIOClient
{
	public static class PlayerIO
	{
		public static bool UseSecureApiRequests { get; set; }

		public static QuickConnect QuickConnect { get; } = new QuickConnect();
	}

	public class QuickConnect
	{
		public void SimpleRegister(string gameId, string username, string password, string email, string captchaKey, string captchaValue,
			Dictionary<string, string> extraData, string partnerId, string[] playerInsightSegments,
			Callback<Client> successCallback, Callback<PlayerIORegistrationError> errorCallback)
		{
			GameServer.Later(() =>
			{
				if (GameServer.Register(username, password))
				{
					successCallback(new Client());
				}
				else
				{
					// Any failed registration is reported as a taken username here; email, captcha
					// and the other arguments are ignored.
					errorCallback(new PlayerIORegistrationError(ErrorCode.InvalidRegistrationData, "Username '" + username + "' is already taken"));
				}
			});
		}

		public void SimpleConnect(string gameId, string usernameOrEmail, string password, string[] playerInsightSegments,
			Callback<Client> successCallback, Callback<PlayerIOError> errorCallback)
		{
			GameServer.Later(() =>
			{
				ErrorCode? error = GameServer.SignIn(usernameOrEmail, password);
				if (error == null)
				{
					successCallback(new Client());
				}
				else
				{
					errorCallback(new PlayerIOError(error.Value, error.Value + ": " + usernameOrEmail));
				}
			});
		}
	}
}
