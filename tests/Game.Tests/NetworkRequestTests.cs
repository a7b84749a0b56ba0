/*
 * Sends requests through YahooNetworkManager and steps the frame loop until each request finishes,
 * then checks status, connection and local player data. Each test starts from a reset world with
 * game data loaded. The last test runs a full startup twice over the same persistent data folder
 * to check that the saved login is reused.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// Requests sent through YahooNetworkManager on the frame loop, answered by the PlayerIO server stand-in.
public class NetworkRequestTests
{
	/// <summary>
	/// Taken from GameMaster after LoadGameData, and shared by every request in one test.
	/// </summary>
	private readonly YahooNetworkManager m_network;

	public NetworkRequestTests()
	{
		GameWorld.Reset();
		GameMaster.Instance.LoadGameData();
		m_network = GameMaster.Instance.NetworkManager;
	}

	/// <summary>
	/// Fails the test if the request is not done within 300 frames, and returns the same request so
	/// its result can be read.
	/// </summary>
	private T Send<T>(T request) where T : YahooRequest
	{
		m_network.SendRequest(request);
		Assert.True(GameWorld.RunUntil(() => request.Done, 300));
		return request;
	}

	[Fact]
	public void StartupSequenceSignsUpOpensTheRoomAndBringsThePlayersData()
	{
		Assert.True(Send(new TNewAccount("tester01", "secret01")).Success);
		// Signing up alone does not open a connection. TLoginRefresh opens it.
		Assert.Null(m_network.NetworkConnection);

		TLoginRefresh refresh = Send(new TLoginRefresh(0, "en", "android", TrackedBundleVersion.Current.version, null));
		Assert.True(refresh.Success);
		Assert.NotNull(m_network.NetworkConnection);
		PlayerDataDB player = GameMaster.Instance.LocalPlayerData;
		Assert.Equal(1000, player.Stats.Coins);
		Assert.Equal(4, player.UnitInventoryMap.Count);

		// The messages are emptied first, so the count below comes only from the social answer.
		player.AllMessages = new List<MessageDataDB>();
		Assert.True(Send(new TGetSocial()).Success);
		Assert.Equal(2, player.GetMessages(MessageTypes.FRIEND_INVITE).Count);
		// Joining the errors into one string makes any logged error appear in the failure message.
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}

	[Fact]
	public void UsernameLoginWithAWrongPasswordEndsInvalidLogin()
	{
		Assert.True(Send(new TNewAccount("tester02", "right")).Success);
		// A wrong password ends as ErrorInvalidLogin, while the right one gives Ok for the same
		// account.
		Assert.Equal(YahooNetworkRequestStatus.ErrorInvalidLogin, Send(new TUsernameLogin("tester02", "wrong")).ResponseStatus);
		Assert.Equal(YahooNetworkRequestStatus.Ok, Send(new TUsernameLogin("tester02", "right")).ResponseStatus);
	}

	[Fact]
	public void RemoveFriendRemovesTheFriendLocallyWhenTheAnswerHasNoPlayerData()
	{
		Assert.True(Send(new TNewAccount("tester03", "secret03")).Success);
		PlayerDataDB player = GameMaster.Instance.LocalPlayerData;
		player.AddFriend("friend1");
		player.AddFriend("friend2");
		Assert.True(Send(new TRemoveFriend("friend1")).Success);
		// Friend1 is removed locally even though the answer has no player data to copy back.
		Assert.Equal(new[] { "friend2" }, player.Friends.ToArray());
	}

	[Fact]
	public void SecondStartSignsInWithTheSavedLoginAsTheSameUser()
	{
		GameWorld.StartGame("newAccountSetup");
		string userId = GameMaster.Instance.NetworkManager.UserId;
		string playerCode = GameMaster.Instance.LocalPlayerData.PlayerCode;

		List<string> log = new List<string>();
		// Captures every log line from this point on, including both startups below.
		Debug.OnLog += (text, type) => log.Add(text);
		// Keeping the persistent data folder leaves the first run's saved login in place for the
		// second start.
		GameWorld.Reset(keepPersistentData: true);
		GameWorld.StartGame("newAccountSetup");
		Assert.Contains("Doing existing user flow: " + userId, log);
		Assert.DoesNotContain(log, line => line.StartsWith("Trying to create new account"));
		Assert.Equal(userId, GameMaster.Instance.NetworkManager.UserId);
		Assert.Equal(playerCode, GameMaster.Instance.LocalPlayerData.PlayerCode);
		Assert.Empty(GameWorld.Errors);
	}
}
