using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Friends and helpers jobs. The server stand-in keeps no other players, so a test puts the helper records the
// real server would send for them into TGetHelper's cache (as its responses do).
public class SocialJobTests
{
	public SocialJobTests()
	{
		GameWorld.Reset();
		TGetHelper.GetHelperDataFromPlayerId("");
		TGetHelper.HelperDict.Clear();
		GameWorld.StartGame("newAccountSetup");
		GameMaster.Instance.LocalPlayerData.DisplayName = "Tester";
		StateBehavior.RunState("menu");
		Assert.True(GameWorld.RunUntil(() => IsTop("mainMenu")));
	}

	static PlayerDataDB Player
	{
		get { return GameMaster.Instance.LocalPlayerData; }
	}

	static bool IsTop(string stateId)
	{
		return StateBehavior.TopState != null && StateBehavior.TopState.StateId == stateId;
	}

	static void Open(string stateId, StateParameters parameters = null)
	{
		StateBehavior.RunState(stateId, parameters);
		Assert.True(GameWorld.RunUntil(() => IsTop(stateId), 300));
		Engine.RunFrames(30);
	}

	static void Click(string path)
	{
		ExecuteEvents.Execute(StateBehavior.TopState.transform.Find(path).gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
	}

	static void ClickThrough(string path, string nextState)
	{
		Click(path);
		Assert.True(GameWorld.RunUntil(() => IsTop(nextState), 600));
		Engine.RunFrames(30);
	}

	static string Text(string path)
	{
		return StateBehavior.TopState.transform.Find(path).GetComponent<TMPro.TextMeshProUGUI>().text;
	}

	static void Helper(string playerId, string code, string name, TimeSpan sinceActive)
	{
		HelperUnitDataDB helper = new HelperUnitDataDB();
		helper.PlayerId = playerId;
		helper.PlayerCode = code;
		helper.DisplayName = name;
		helper.LastActivityTime = DateTime.UtcNow - sinceActive;
		TGetHelper.HelperDict[playerId] = helper;
	}

	static List<Transform> Items(string name)
	{
		List<Transform> items = new List<Transform>();
		foreach (Transform t in StateBehavior.TopState.GetComponentsInChildren<Transform>())
		{
			if (t.name == name + "(Clone)")
			{
				items.Add(t);
			}
		}
		return items;
	}

	[Fact]
	public void SocialScreenCountsNewRequestsAndMessagesAndLeadsToFriendsAndMessages()
	{
		ClickThrough("m_contentTransform/Social", "social");
		Assert.Equal("2 new", Text("m_contentTransform/friends/m_newText"));
		Assert.Equal("1 new", Text("m_contentTransform/messages/m_newText"));

		ClickThrough("m_contentTransform/messages", "messages");
		StateBehavior.RemoveTopState();
		Assert.True(GameWorld.RunUntil(() => IsTop("social")));
		Engine.RunFrames(30);

		ClickThrough("m_contentTransform/friends", "friends");
		Assert.Equal("2 new", Text("m_contentTransform/friendRequests/m_newText"));
		ClickThrough("m_contentTransform/friendRequests", "friendRequests");
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}

	[Fact]
	public void OpeningFriendRequestsListsTheInvitesAndMarksThemViewedThroughTManageMessages()
	{
		Helper("inviter1", "200001", "Ann", TimeSpan.FromMinutes(5));
		Open("friendRequests");
		Assert.True(GameWorld.RunUntil(() => Items("FriendRequestListItem").Count == 2, 300));
		Assert.Contains(Items("FriendRequestListItem"), item => item.Find("m_friendNameText").GetComponent<TMPro.TextMeshProUGUI>().text == "Ann");
		Assert.True(GameWorld.RunUntil(() => Player.GetMessages(MessageTypes.FRIEND_INVITE).TrueForAll(m => m.HasBeenViewed), 300));
		Assert.Equal(0, Player.MessageCount(MessageTypes.FRIEND_INVITE, true));
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}

	[Fact]
	public void AcceptAllMakesEveryInviterAFriendAndClearsTheRequests()
	{
		Open("friendRequests");
		Assert.True(GameWorld.RunUntil(() => Items("FriendRequestListItem").Count == 2, 300));
		ClickThrough("AcceptAllButton", "acceptAllPopup");
		ClickThrough("OkayButton", "loadingServerPopup");
		Assert.True(GameWorld.RunUntil(() => IsTop("friendRequests") && Player.FriendCount() == 2, 600));
		Assert.Equal(new[] { "inviter1", "inviter2" }, Player.Friends.ToArray());
		Assert.Empty(Player.GetMessages(MessageTypes.FRIEND_INVITE));
		Assert.Empty(Items("FriendRequestListItem"));
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}

	[Fact]
	public void RejectAllClearsTheRequestsWithoutAddingFriends()
	{
		Open("friendRequests");
		Assert.True(GameWorld.RunUntil(() => Items("FriendRequestListItem").Count == 2, 300));
		ClickThrough("RejectAllButton", "rejectAllPopup");
		Click("OkayButton");
		Assert.True(GameWorld.RunUntil(() => IsTop("friendRequests") && Player.GetMessages(MessageTypes.FRIEND_INVITE).Count == 0, 600));
		Assert.Equal(0, Player.FriendCount());
		Assert.Empty(Items("FriendRequestListItem"));
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}

	[Fact]
	public void SingleRequestPopupAcceptsThatInviteOnly()
	{
		Helper("inviter2", "200002", "Bob", TimeSpan.FromMinutes(5));
		Open("friendRequests");
		Assert.True(GameWorld.RunUntil(() => Items("FriendRequestListItem").Count == 2, 300));
		Transform bob = Items("FriendRequestListItem").Find(item => item.Find("m_friendNameText").GetComponent<TMPro.TextMeshProUGUI>().text == "Bob");
		ExecuteEvents.Execute(bob.Find("m_button").gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		Assert.True(GameWorld.RunUntil(() => IsTop("friendRequestSinglePopup"), 300));
		Engine.RunFrames(30);
		Assert.Equal("Bob", Text("m_listItem/m_friendNameText"));
		Click("AcceptButton");
		Assert.True(GameWorld.RunUntil(() => IsTop("friendRequests") && Player.FriendCount() == 1, 600));
		Assert.Equal(new[] { "inviter2" }, Player.Friends.ToArray());
		Assert.Equal("inviter1", Player.GetMessages(MessageTypes.FRIEND_INVITE)[0].SendingPlayerId);
		Assert.Single(Items("FriendRequestListItem"));
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}

	[Fact]
	public void SearchingAPlayerByIdShowsThemAndSendsAnInvite()
	{
		Helper("p9", "900009", "Cid", TimeSpan.FromMinutes(5));
		Open("searchPlayer");
		StateBehavior.TopState.transform.Find("m_searchIdInput").GetComponent<InputField>().text = "900009";
		ClickThrough("SearchButton", "searchPlayerSuccess");
		Assert.Equal("Cid", Text("m_friendItem/m_friendNameText"));

		// The stand-in's answer has no "sent": the invite is reported as not sent.
		ClickThrough("SendButton", "loadingServerPopup");
		Assert.True(GameWorld.RunUntil(() => IsTop("addHelperFail"), 600));
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}

	[Fact]
	public void SearchFailsForAnUnknownIdAndForAFriend()
	{
		Helper("friend1", "300003", "Dee", TimeSpan.FromMinutes(5));
		Player.AddFriend("friend1");
		Open("searchPlayer");
		StateBehavior.TopState.transform.Find("m_searchIdInput").GetComponent<InputField>().text = "300003";
		ClickThrough("SearchButton", "searchPlayerFail");
		StateBehavior.RemoveTopState();
		Assert.True(GameWorld.RunUntil(() => IsTop("searchPlayer")));

		StateBehavior.TopState.transform.Find("m_searchIdInput").GetComponent<InputField>().text = "777777";
		Click("SearchButton");
		Assert.True(GameWorld.RunUntil(() => IsTop("searchPlayerFail"), 600));
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}

	[Fact]
	public void RemovingAFriendFromTheFriendListThroughItsOptionsPopup()
	{
		Helper("friend1", "300003", "Dee", TimeSpan.FromMinutes(5));
		Player.AddFriend("friend1");
		Open("friendList");
		Assert.True(GameWorld.RunUntil(() => Items("FriendListItem").Count == 1, 300));
		Assert.Equal("Friends 1/" + Player.MaxFriendSpace, Text("m_friendLimitText"));
		ExecuteEvents.Execute(Items("FriendListItem")[0].Find("m_button").gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		Assert.True(GameWorld.RunUntil(() => IsTop("friendActivePopup"), 300));
		Engine.RunFrames(30);
		Assert.Equal("Dee", Text("m_friendName"));

		ClickThrough("RemoveButton", "removeFriendPopup");
		Click("RemoveButton");
		Assert.True(GameWorld.RunUntil(() => IsTop("friendActivePopup") && Player.FriendCount() == 0, 600));
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}

	[Fact]
	public void PokingAnInactiveHelperSendsTPokeFriendAndStartsItsCooldown()
	{
		Helper("friend1", "300003", "Dee", TimeSpan.FromDays(30));
		Player.AddFriend("friend1");
		Open("friendList");
		Assert.True(GameWorld.RunUntil(() => Items("FriendListItem").Count == 1, 300));
		ExecuteEvents.Execute(Items("FriendListItem")[0].Find("m_button").gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		Assert.True(GameWorld.RunUntil(() => IsTop("friendInactivePopup"), 300));
		Engine.RunFrames(30);

		ClickThrough("ReactivateButton", "reactivateHelper");
		Assert.Equal("Dee", Text("m_helperName"));
		Click("SendButton");
		Assert.True(GameWorld.RunUntil(() => IsTop("friendInactivePopup"), 600));
		Assert.True(PokeMaster.Instance.BlacklistTimeLeft("friend1") > TimeSpan.Zero);
		Engine.RunFrames(5);
		Assert.False(StateBehavior.TopState.transform.Find("m_requestButton").GetComponent<OkraButton>().interactable);
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}
}
