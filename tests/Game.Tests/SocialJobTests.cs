/*
 * Drives the social screens end to end through clicks on the top state's UI, then checks the
 * player data and the server answers those clicks lead to. The constructor gives each test a fresh
 * world at the menu and an empty TGetHelper cache. The static helpers look objects up by path
 * under StateBehavior.TopState, so each path is relative to whichever state is on top at that
 * moment. ClickThrough waits for the named state before the next step. Every test ends by
 * asserting that GameWorld collected no errors.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Friends and helpers jobs. The server stand-in answers helper records from its shipped players file: friends Dee
// (friend1, active), Eve (friend2, inactive) and Fay (friend3, active), inviters Ann (inviter1, also a visitor) and Bob
// (inviter2).
public class SocialJobTests
{
	/// <summary>
	/// Reset runs first, so the lookup and the clear act on the new world. The lookup runs before
	/// Clear, so any entry it caches is dropped and each test begins with an empty HelperDict.
	/// </summary>
	public SocialJobTests()
	{
		GameWorld.Reset();
		TGetHelper.GetHelperDataFromPlayerId("");
		TGetHelper.HelperDict.Clear();
		GameWorld.StartAtMenu();
	}

	/// <summary>
	/// Read through GameMaster on every access rather than stored, so it gives the player of the
	/// world the current test reset and started.
	/// </summary>
	static PlayerDataDB Player
	{
		get { return GameMaster.Instance.LocalPlayerData; }
	}



	/// <summary>
	/// Sends a pointer click to the object at path under the top state. Transform.Find returns null
	/// for a missing path, so a wrong path fails the test with a NullReferenceException rather than
	/// clicking nothing.
	/// </summary>
	static void Click(string path)
	{
		ExecuteEvents.Execute(StateBehavior.TopState.transform.Find(path).gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
	}

	/// <summary>
	/// Clicks, then asserts that nextState reaches the top within the bound passed to RunUntil. It
	/// runs 30 more frames before the caller reads the new state's children.
	/// </summary>
	static void ClickThrough(string path, string nextState)
	{
		Click(path);
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop(nextState), 600));
		Engine.RunFrames(30);
	}

	static string Text(string path)
	{
		return StateBehavior.TopState.transform.Find(path).GetComponent<TMPro.TextMeshProUGUI>().text;
	}

	/// <summary>
	/// Collects instantiated copies of a prefab, which Unity names with a "(Clone)" suffix:
	/// "FriendRequestListItem" matches objects called "FriendRequestListItem(Clone)".
	/// GetComponentsInChildren without includeInactive skips inactive objects. The list follows
	/// hierarchy order, which FriendNames and ClickItem rely on to keep their indexes aligned.
	/// </summary>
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

	static List<string> FriendNames(string name)
	{
		// Keeps the order of Items, so entry i names item i. An item without an m_friendNameText
		// child throws.
		return Items(name).ConvertAll(i => i.Find("m_friendNameText").GetComponent<TMPro.TextMeshProUGUI>().text);
	}

	/// <summary>
	/// Picks the first item whose shown name equals friendName. If no item has that name, IndexOf
	/// gives -1 and the list indexer throws ArgumentOutOfRangeException, failing the test. The
	/// click goes to the item's m_button child, not to the item root.
	/// </summary>
	static void ClickItem(string name, string friendName)
	{
		Transform item = Items(name)[FriendNames(name).IndexOf(friendName)];
		ExecuteEvents.Execute(item.Find("m_button").gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
	}

	[Fact]
	public void SocialScreenCountsNewRequestsAndMessagesAndLeadsToFriendsAndMessages()
	{
		ClickThrough("m_contentTransform/Social", "social");
		// The badges count unviewed entries: two pending friend invites on the friends entry and
		// one message on the messages entry.
		Assert.Equal("2 new", Text("m_contentTransform/friends/m_eventStatusNew/m_newText"));
		Assert.Equal("1 new", Text("m_contentTransform/messages/m_eventStatusNew/m_newText"));

		ClickThrough("m_contentTransform/messages", "messages");
		// Popping messages must bring social back on top. The frames after it let social redisplay
		// before friends is clicked.
		StateBehavior.RemoveTopState();
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("social")));
		Engine.RunFrames(30);

		ClickThrough("m_contentTransform/friends", "friends");
		Assert.Equal("2 new", Text("m_contentTransform/friendRequests/m_eventStatusNew/m_newText"));
		ClickThrough("m_contentTransform/friendRequests", "friendRequests");
		// Joining the errors into one string makes a failure print every collected error.
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}

	[Fact]
	public void GoingBackRestoresTheUncoveredScreensWithTheirCountsUpdated()
	{
		ClickThrough("m_contentTransform/Social", "social");
		ClickThrough("m_contentTransform/friends", "friends");
		ClickThrough("m_contentTransform/friendRequests", "friendRequests");
		// The list fills only after the state opens, so the test polls for both request items.
		Assert.True(GameWorld.RunUntil(() => Items("FriendRequestListItem").Count == 2, 300));
		// Rejects the first listed request. The wait needs friendRequests on top and exactly one
		// item left.
		ExecuteEvents.Execute(Items("FriendRequestListItem")[0].Find("RejectButton").gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("friendRequests") && Items("FriendRequestListItem").Count == 1, 600));

		// One invite remains, yet the friends screen hides its new badge. Opening friendRequests
		// marked the invites viewed, as the next test asserts, and going back refreshes the
		// uncovered screen.
		ClickThrough("ButtonBack", "friends");
		Assert.False(StateBehavior.TopState.transform.Find("m_contentTransform/friendRequests/m_eventStatusNew").gameObject.activeSelf);
		ClickThrough("ButtonBack", "social");
		Assert.False(StateBehavior.TopState.transform.Find("m_contentTransform/friends/m_eventStatusNew").gameObject.activeSelf);
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}

	[Fact]
	public void OpeningFriendRequestsListsTheInvitesAndMarksThemViewedThroughTManageMessages()
	{
		GameWorld.Open("friendRequests");
		Assert.True(GameWorld.RunUntil(() => Items("FriendRequestListItem").Count == 2, 300));
		Assert.Contains("Ann", FriendNames("FriendRequestListItem"));
		// Marking the invites viewed can trail the list appearing, so the test polls until every
		// FRIEND_INVITE message has HasBeenViewed set. After that, MessageCount with true reports
		// 0.
		Assert.True(GameWorld.RunUntil(() => Player.GetMessages(MessageTypes.FRIEND_INVITE).TrueForAll(m => m.HasBeenViewed), 300));
		Assert.Equal(0, Player.MessageCount(MessageTypes.FRIEND_INVITE, true));
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}

	[Fact]
	public void AcceptAllMakesEveryInviterAFriendAndClearsTheRequests()
	{
		GameWorld.Open("friendRequests");
		Assert.True(GameWorld.RunUntil(() => Items("FriendRequestListItem").Count == 2, 300));
		// Accept all asks for confirmation first. Okay then shows loadingServerPopup while the
		// request is handled.
		ClickThrough("AcceptAllButton", "acceptAllPopup");
		ClickThrough("OkayButton", "loadingServerPopup");
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("friendRequests") && Player.FriendCount() == 5, 600));
		// The new friends are appended after the existing three, in invite order.
		Assert.Equal(new[] { "friend1", "friend2", "friend3", "inviter1", "inviter2" }, Player.Friends.ToArray());
		Assert.Empty(Player.GetMessages(MessageTypes.FRIEND_INVITE));
		Assert.Empty(Items("FriendRequestListItem"));
		// With no requests left, AcceptAll opens no popup and friendRequests stays on top.
		Click("AcceptAllButton");
		Engine.RunFrames(30);
		Assert.True(GameWorld.IsTop("friendRequests"));
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}

	[Fact]
	public void RejectAllClearsTheRequestsWithoutAddingFriends()
	{
		GameWorld.Open("friendRequests");
		Assert.True(GameWorld.RunUntil(() => Items("FriendRequestListItem").Count == 2, 300));
		ClickThrough("RejectAllButton", "rejectAllPopup");
		Click("OkayButton");
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("friendRequests") && Player.GetMessages(MessageTypes.FRIEND_INVITE).Count == 0, 600));
		// Rejecting all keeps the original three friends and adds none.
		Assert.Equal(3, Player.FriendCount());
		Assert.Empty(Items("FriendRequestListItem"));
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}

	[Fact]
	public void SingleRequestPopupAcceptsThatInviteOnly()
	{
		GameWorld.Open("friendRequests");
		Assert.True(GameWorld.RunUntil(() => Items("FriendRequestListItem").Count == 2, 300));
		// Opens the single-request popup for inviter2 by its shown name. Only that invite is
		// accepted, so inviter1's invite and its list item stay.
		ClickItem("FriendRequestListItem", "Bob");
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("friendRequestSinglePopup"), 300));
		Engine.RunFrames(30);
		Assert.Equal("Bob", Text("m_listItem/m_friendNameText"));
		Click("AcceptButton");
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("friendRequests") && Player.FriendCount() == 4, 600));
		Assert.Equal(new[] { "friend1", "friend2", "friend3", "inviter2" }, Player.Friends.ToArray());
		Assert.Equal("inviter1", Player.GetMessages(MessageTypes.FRIEND_INVITE)[0].SendingPlayerId);
		Assert.Single(Items("FriendRequestListItem"));
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}

	[Fact]
	public void SearchingAPlayerByCodeAsksTheServerShowsThemAndSendsAnInvite()
	{
		// The helper cache is emptied so the searched player can come only from the server's
		// answer, not from a cached record.
		TGetHelper.HelperDict.Clear();
		GameWorld.Open("searchPlayer");
		// The id is written into the field directly. SearchButton reads it when clicked.
		StateBehavior.TopState.transform.Find("m_searchIdInput").GetComponent<InputField>().text = "200002";
		ClickThrough("SearchButton", "searchPlayerSuccess");
		Assert.Equal("Bob", Text("m_friendItem/m_friendNameText"));

		ClickThrough("SendButton", "loadingServerPopup");
		// A sent invite ends on errorPopup, which shows the confirmation text in m_failReasonText.
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("errorPopup"), 600));
		Assert.Equal("Your friend request to 200002 was sent.", Text("m_failReasonText"));
		ClickThrough("OkayButton", "searchPlayer");
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}

	[Fact]
	public void SearchFailsForAnUnknownIdAndForAFriend()
	{
		GameWorld.Open("searchPlayer");
		// Each of the two ids must end on searchPlayerFail. After the first, removing the fail
		// popup returns to searchPlayer for the second search.
		StateBehavior.TopState.transform.Find("m_searchIdInput").GetComponent<InputField>().text = "300003";
		ClickThrough("SearchButton", "searchPlayerFail");
		StateBehavior.RemoveTopState();
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("searchPlayer")));

		StateBehavior.TopState.transform.Find("m_searchIdInput").GetComponent<InputField>().text = "777777";
		Click("SearchButton");
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("searchPlayerFail"), 600));
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}

	[Fact]
	public void RemovingAFriendFromTheFriendListThroughItsOptionsPopup()
	{
		GameWorld.Open("friendList");
		Assert.True(GameWorld.RunUntil(() => Items("FriendListItem").Count == 3, 300));
		// The limit text joins the friend count and MaxFriendSpace: 3 friends and a limit of 50
		// would read "Friends 3/50".
		Assert.Equal("Friends 3/" + Player.MaxFriendSpace, Text("m_friendLimitText"));
		ClickItem("FriendListItem", "Dee");
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("friendActivePopup"), 300));
		Engine.RunFrames(30);
		Assert.Equal("Dee", Text("m_friendName"));

		// RemoveButton on the options popup opens a confirmation. Its own RemoveButton removes
		// friend1, and the flow returns to friendActivePopup with two friends left in their
		// original order.
		ClickThrough("RemoveButton", "removeFriendPopup");
		Assert.Equal("Remove this friend from your friend list?", Text("Body"));
		Click("RemoveButton");
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("friendActivePopup") && Player.FriendCount() == 2, 600));
		Assert.Equal(new[] { "friend2", "friend3" }, Player.Friends.ToArray());
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}

	[Fact]
	public void TheFriendListShowsFourFriendsInItsAreaAndADragOnItBringsTheFifth()
	{
		// Two more friend ids are added directly, making five, one more than the list area shows
		// at once.
		Player.Friends.AddRange(new[] { "inviter1", "inviter2" });
		GameWorld.Open("friendList");
		Assert.True(GameWorld.RunUntil(() => Items("FriendListItem").Count == 4, 300));
		// friend2 comes fifth in the list order, so it is not among the four items visible before
		// scrolling.
		Assert.DoesNotContain("Eve", FriendNames("FriendListItem"));

		// The drag is sent straight to the scroll rect's drag handler with an upward delta of 400.
		// There are still exactly four items afterwards, now showing the listed names with friend2
		// last, so the items are reused for the scrolled-to entries instead of a fifth being
		// created.
		PointerEventData drag = new PointerEventData(EventSystem.current);
		drag.delta = new Vector2(0f, 400f);
		ExecuteEvents.Execute(StateBehavior.TopState.transform.Find("m_scrollRect").gameObject, drag, ExecuteEvents.dragHandler);
		Assert.Equal(new[] { "Fay", "Ann", "Bob", "Eve" }, FriendNames("FriendListItem").ToArray());
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}

	[Fact]
	public void PokingAnInactiveHelperSendsOneTPokeFriendPerCooldown()
	{
		GameWorld.Open("friendList");
		Assert.True(GameWorld.RunUntil(() => Items("FriendListItem").Count == 3, 300));
		ClickItem("FriendListItem", "Eve");
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("friendInactivePopup"), 300));
		Engine.RunFrames(30);

		// Sending the reactivation returns to friendInactivePopup and starts a poke cooldown for
		// friend2, seen as blacklist time left above zero.
		ClickThrough("ReactivateButton", "reactivateHelper");
		Assert.Equal("Eve", Text("m_helperName"));
		Click("SendButton");
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("friendInactivePopup"), 600));
		Assert.True(PokeMaster.Instance.BlacklistTimeLeft("friend2") > System.TimeSpan.Zero);
		Engine.RunFrames(5);
		// During that cooldown ReactivateButton opens nothing, and the inactive popup stays on
		// top.
		Click("ReactivateButton");
		Engine.RunFrames(30);
		Assert.True(GameWorld.IsTop("friendInactivePopup"));

		DungeonStory story = DataLibrary.Instance.GetDungeonStory("mainStory");
		// friendSelect needs the story, act and chapter. Here it lists four entries: the three
		// friends plus a visitor.
		GameWorld.Open("friendSelect", new FriendSelectParameters { dungeonStory = story, dungeonAct = story.Acts[0], dungeonChapter = story.Acts[0].Chapters[0] });
		Assert.True(GameWorld.RunUntil(() => Items("FriendListItem").Count == 4, 300));
		// In friendSelect the inactive friend opens reactivateHelper directly. Send during the
		// cooldown leaves that popup on top instead of sending again.
		ClickItem("FriendListItem", "Eve");
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("reactivateHelper"), 300));
		Click("SendButton");
		Engine.RunFrames(30);
		Assert.True(GameWorld.IsTop("reactivateHelper"));
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}

	[Fact]
	public void FriendSelectOffersTheVisitorAndFriendsAndTheChosenOneHelpsInTheBattle()
	{
		DungeonStory story = DataLibrary.Instance.GetDungeonStory("mainStory");
		GameWorld.Open("friendSelect", new FriendSelectParameters { dungeonStory = story, dungeonAct = story.Acts[0], dungeonChapter = story.Acts[0].Chapters[0] });
		Assert.True(GameWorld.RunUntil(() => Items("FriendListItem").Count == 4, 300));
		ClickItem("FriendListItem", "Dee");
		Assert.True(GameWorld.RunUntil(() => GameWorld.IsTop("teamSelect"), 300));
		Engine.RunFrames(30);
		Click("BattleButton");
		Assert.True(GameWorld.RunUntil(() => StateBehavior.TopState is Loading, 600));
		// Loading keeps its parameters in the non-public m_stateParameters field, which is read by
		// reflection. The cast fails if that field holds another type.
		BattleRootParameters brp = (BattleRootParameters)typeof(Loading).GetField("m_stateParameters", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(StateBehavior.TopState);
		Assert.Equal("friend1", brp.HelperId);
		// The chosen helper's unit is checked as the last party member.
		Assert.Equal("104", brp.Party[brp.Party.Count - 1].UnitMetaId);
		Assert.Equal("", string.Join("\n", GameWorld.Errors));
	}
}
