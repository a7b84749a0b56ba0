// Stand-in for PlayerIOClient's errors and callbacks: PlayerIOError, PlayerIORegistrationError, ErrorCode, Callback<T>.
using System;

namespace PlayerIOClient
{
	public delegate void Callback<T>(T value);

	/// <summary>
	/// Only four of Player.IO's error codes exist in this stub.
	/// </summary>
	public enum ErrorCode
	{
		UnknownUser,
		InvalidPassword,
		InvalidRegistrationData,
		NetworkIssue
	}

	public class PlayerIOError : Exception
	{
		public PlayerIOError(ErrorCode errorCode, string message) : base(message)
		{
			ErrorCode = errorCode;
		}

		public ErrorCode ErrorCode { get; private set; }
	}

	public class PlayerIORegistrationError : PlayerIOError
	{
		public PlayerIORegistrationError(ErrorCode errorCode, string message) : base(errorCode, message)
		{
		}
	}
}
