// Stand-in for the PlayerIO game server: in-process, users and the one player's data in files (seeded from PlayerData), other players' helper records from GameFS/Players.json, answers on a later frame; it records the new account setup's choices and applies no other game rules: each answer has the fields its request reads, with nothing changed (no xp, units, rewards or currency), positive acknowledgements and a new instance code for each battle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

namespace PlayerIOClient
{
	internal static class GameServer
	{
		public const string PatchVersion = "1";

		private static JsonNode s_playerData;
		private static JsonObject s_players;
		private static uint s_lastInstanceCode;

		private static string UsersFilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerIOUsers.json"); }
		}

		private static Dictionary<string, string> LoadUsers()
		{
			if (!File.Exists(UsersFilePath))
			{
				return new Dictionary<string, string>();
			}
			return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(UsersFilePath));
		}

		public static bool Register(string username, string password)
		{
			Dictionary<string, string> users = LoadUsers();
			if (users.ContainsKey(username))
			{
				return false;
			}
			users[username] = password;
			File.WriteAllText(UsersFilePath, JsonSerializer.Serialize(users));
			return true;
		}

		public static ErrorCode? SignIn(string username, string password)
		{
			string stored;
			if (!LoadUsers().TryGetValue(username, out stored))
			{
				return ErrorCode.UnknownUser;
			}
			if (stored != password)
			{
				return ErrorCode.InvalidPassword;
			}
			return null;
		}

		public static Message Answer(string type, int sequenceCode, string request)
		{
			JsonObject data = new JsonObject();
			string playerDataPath = Path.Combine(Application.persistentDataPath, "PlayerIOPlayerData.json");
			if (s_playerData == null)
			{
				s_playerData = JsonNode.Parse(File.Exists(playerDataPath) ? File.ReadAllText(playerDataPath) : Resources.Load<TextAsset>("Common/GameData/PlayerData").text);
			}
			if (type == "TSetDisplayName")
			{
				s_playerData["display"] = JsonNode.Parse(request)["displayName"].DeepClone();
				File.WriteAllText(playerDataPath, s_playerData.ToJsonString());
			}
			if (type == "TChooseStarter" || type == "TFinishTutorial")
			{
				ApplyTutorial(type, JsonNode.Parse(request));
				File.WriteAllText(playerDataPath, s_playerData.ToJsonString());
				data["playerData"] = s_playerData.DeepClone();
			}
			if (type == "TLoginRefresh" || type == "TGetSocial")
			{
				data["playerData"] = s_playerData.DeepClone();
			}
			if (type == "TLoginRefresh")
			{
				data["patchData"] = new JsonObject { ["patch"] = PatchVersion };
			}
			if (type == "TStartBattle")
			{
				data["instanceCode"] = ++s_lastInstanceCode;
			}
			if (type == "TFinishBattle")
			{
				data["rewards"] = new JsonObject { ["total"] = new JsonObject() };
			}
			if (type == "TFuseUnits")
			{
				JsonNode baseUnit = s_playerData["units"][JsonNode.Parse(request)["targetUnitId"].ToString()];
				data["fuseXp"] = 0;
				data["fuseBonus"] = 0;
				data["finalXp"] = baseUnit?["xp"]?.DeepClone() ?? 0;
			}
			if (type == "TRollBoosterPack")
			{
				data["unitIds"] = new JsonArray();
			}
			if (type == "TAnswerInvite")
			{
				data["failed"] = new JsonArray();
			}
			if (type == "TSendInvite")
			{
				data["sent"] = true;
			}
			if (type == "TGetHelper")
			{
				data = HelperRecords(AskedPlayerIds(JsonNode.Parse(request)));
			}
			if (type == "TRefreshVisitors")
			{
				data["helperData"] = HelperRecords(AskedPlayerIds(new JsonObject { ["playerIds"] = s_playerData["visitors"]?.DeepClone() }));
			}
			JsonObject response = new JsonObject
			{
				["success"] = true,
				["serverTime"] = DateTime.UtcNow.ToBinary(),
				["data"] = data
			};
			return new Message(type, sequenceCode, response.ToJsonString());
		}

		private static List<string> AskedPlayerIds(JsonNode request)
		{
			if (s_players == null)
			{
				s_players = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "GameFS", "Players.json"))).AsObject();
			}
			List<string> playerIds = new List<string>();
			foreach (JsonNode playerId in request["playerIds"]?.AsArray() ?? new JsonArray())
			{
				playerIds.Add((string)playerId);
			}
			if (request["playerId"] != null)
			{
				playerIds.Add((string)request["playerId"]);
			}
			foreach (KeyValuePair<string, JsonNode> player in s_players)
			{
				if ((string)player.Value["playerCode"] == (string)request["playerCode"])
				{
					playerIds.Add(player.Key);
				}
			}
			return playerIds;
		}

		// Players without a lastActivityTime are online: their records carry the answer's time.
		private static JsonObject HelperRecords(List<string> playerIds)
		{
			JsonObject records = new JsonObject();
			foreach (string playerId in playerIds)
			{
				if (s_players.ContainsKey(playerId))
				{
					JsonNode record = s_players[playerId].DeepClone();
					record["lastActivityTime"] = record["lastActivityTime"]?.DeepClone() ?? DateTime.UtcNow.ToBinary();
					records[playerId] = record;
				}
			}
			return records;
		}

		private static void ApplyTutorial(string type, JsonNode request)
		{
			JsonNode tutorials = JsonNode.Parse(Resources.Load<TextAsset>("Common/tutorials").text);
			JsonObject tutorial = s_playerData["tutorial"] as JsonObject ?? new JsonObject();
			s_playerData["tutorial"] = tutorial;
			if (type == "TChooseStarter")
			{
				string starterSet = (string)request["starterSet"];
				JsonObject stats = s_playerData["stats"].AsObject();
				JsonObject units = s_playerData["units"].AsObject();
				JsonArray starterUnits = new JsonArray();
				foreach (JsonNode unit in tutorials["starterSets"][starterSet]["units"].AsArray())
				{
					long id = (long)stats["lastBankId"] + 1;
					stats["lastBankId"] = id;
					units[id.ToString()] = new JsonObject { ["umd"] = unit.DeepClone(), ["xp"] = 0 };
					starterUnits.Add(id);
				}
				tutorial["starterSet"] = starterSet;
				tutorial["starterUnits"] = starterUnits;
				tutorial["currTutorial"] = tutorials["firstMission"].DeepClone();
			}
			else if ((string)request["tutorialType"] == "menus")
			{
				tutorial["currMenuTutorial"] = "";
			}
			else
			{
				tutorial["currTutorial"] = "";
				tutorial["currMenuTutorial"] = tutorials["firstMenuTutorial"].DeepClone();
			}
		}

		public static void Later(Action action)
		{
			ServerFrames.Instance.StartCoroutine(RunLater(action));
		}

		private static IEnumerator RunLater(Action action)
		{
			yield return null;
			action();
		}

		private class ServerFrames : MonoBehaviour
		{
			private static ServerFrames s_instance;

			public static ServerFrames Instance
			{
				get
				{
					if (s_instance == null)
					{
						GameObject go = new GameObject("PlayerIO GameServer");
						go.hideFlags = HideFlags.HideInHierarchy;
						DontDestroyOnLoad(go);
						s_instance = go.AddComponent<ServerFrames>();
					}
					return s_instance;
				}
			}
		}
	}
}
