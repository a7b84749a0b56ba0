/*
 * Keeps a process-wide cache of helper unit data keyed by player id, filled from server replies
 * and looked up by player id or player code. Send skips the network when the cache already covers
 * the request. Lookups that hit a stale entry queue its id. A coroutine on the shell then collects
 * every id queued during a one-second wait into a single refresh request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TGetHelper : YahooRequest {
	
	/// <summary>
	/// An entry older than three minutes counts as stale.
	/// </summary>
	private static TimeSpan HelperDataTTL = new TimeSpan(0, 3, 0);
	
	private static List<string> s_helpersToUpdate;
	private static Dictionary<string, HelperUnitDataDB> s_helperDict;
	private static Dictionary<string, DateTime> s_helperLoadTime;
	
	public static Dictionary<string, HelperUnitDataDB> HelperDict {
		get { return s_helperDict; }
	}
	
	public static HelperUnitDataDB GetHelperDataFromPlayerCode(string playerCode)
	{	
		if(s_helperDict == null) {
			s_helperDict = new Dictionary<string, HelperUnitDataDB>();
		}
		
		foreach(KeyValuePair< string, HelperUnitDataDB> keyValuePair in s_helperDict) {
			if(keyValuePair.Value.PlayerCode == playerCode) {
				CheckUpdateHelper(keyValuePair.Key);
				return keyValuePair.Value;
			}
		}
		return null;
	}

	
	public static HelperUnitDataDB GetHelperDataFromPlayerId(string playerId)
	{
		if(s_helperDict == null) {
			s_helperDict = new Dictionary<string, HelperUnitDataDB>();
		}
		
		HelperUnitDataDB helper = null;
		// A miss returns null without queuing a fetch; only hits are checked for staleness.
		s_helperDict.TryGetValue(playerId, out helper);
		
		if(helper != null) {
			CheckUpdateHelper(playerId);
		}
		
		return helper;
	}
	
	
	string[] m_playerIds;
	string m_playerId;
	string m_playerCode;
	
	public TGetHelper(string[] playerIds, string playerId, string playerCode) {
		
		// s_helpersToUpdate is created only here, so CheckUpdateHelper needs some TGetHelper to
		// have been constructed first.
		if(s_helperDict == null) {
			s_helperDict = new Dictionary<string, HelperUnitDataDB>();
		}
		if(s_helperLoadTime == null) {
			s_helperLoadTime = new Dictionary<string, DateTime>();
		}
		if(s_helpersToUpdate == null) {
			s_helpersToUpdate = new List<string>();
		}
		
		m_playerIds = playerIds;
		m_playerId = playerId;
		m_playerCode = playerCode;		
	}
	
	public override void Send() {
		
		Dictionary<string, object> data = new Dictionary<string, object>();
		bool haveAll = false;
		
		if(m_playerIds != null) {
			List<string> doNotHave = new List<string>();
			foreach(string playerId in m_playerIds) {
				if(!s_helperDict.ContainsKey(playerId) || HelperNeedsUpdate(playerId)) {
					doNotHave.Add(playerId);
				}
			}
			if(doNotHave.Count == 0) {
				haveAll = true;
			}
			else {
				data.Add("playerIds", doNotHave);
			}
		}
		
		if(m_playerId != null) {
			// Unlike the id list, a single id counts as present even when it is stale.
			if(s_helperDict.ContainsKey(m_playerId)) {
				haveAll = true;
			}
			else {
				data.Add("playerId", m_playerId);
			}
		}
		
		if(m_playerCode != null) {
			foreach(KeyValuePair<string, HelperUnitDataDB> pair in s_helperDict) {
				if(pair.Value.PlayerCode == m_playerCode) {
					haveAll = true;
					break;
				}
			}
			if(!haveAll) {
				data.Add("playerCode", m_playerCode);
			}
		}
		
		
		// If any branch set haveAll, no message is sent and the request completes Ok with an empty
		// dictionary.
		if(haveAll) {
			Debug.Log("haveAll");
			MarkDone(YahooNetworkRequestStatus.Ok, new Dictionary<string, object>());
		}
		else {
			string serialized = MiniJSON.Json.Serialize(data);
			Debug.Log("don't have all: "+serialized);
			GameMaster.Instance.NetworkManager.NetworkConnection.Send(Name, new object[] { SequenceCode, serialized });
		}
	}
	
	protected override void OnResponseSuccess(Dictionary<string, object> data)
	{
		base.OnResponseSuccess(data);
		
		// Each top-level key of the reply is taken as a player id; its object becomes a fresh
		// cache entry and its load time is reset.
		foreach(var kvp in data)
		{
			Dictionary<string, object> jsonObj = kvp.Value as Dictionary<string, object>;
			HelperUnitDataDB newHelperDB = new HelperUnitDataDB();
			newHelperDB.ImportFromJSON(jsonObj);
			
			s_helperLoadTime[kvp.Key] = DateTime.UtcNow;
			s_helperDict[kvp.Key] = newHelperDB;
		}
	}
	
	
	private static void CheckUpdateHelper(string playerId) {
		if(HelperNeedsUpdate(playerId)) {
			// Only the first stale id of a batch starts the coroutine; later ids join the list it
			// reads after its wait. With no loaded shell, the id is dropped.
			if(s_helpersToUpdate.Count == 0) {
				ShellRoot shell = LoadableSceneContent.GetLoadedScene<ShellRoot>();
				if(shell == null) {
					return;
				}
				shell.StartCoroutine(DoUpdateHelper());
			}
			Debug.Log("add playerId to helperUpdate: "+playerId);
			s_helpersToUpdate.Add(playerId);
		}
	}
	
	private static bool HelperNeedsUpdate(string playerId) {
		if(s_helperLoadTime == null)
			s_helperLoadTime = new Dictionary<string, DateTime>();
		if(!s_helperLoadTime.ContainsKey(playerId))
			return true;
		// An entry loaded 181 seconds ago is stale; one loaded 179 seconds ago is not.
		return s_helperLoadTime[playerId].Add(HelperDataTTL) < DateTime.UtcNow;
	}
	
	private static IEnumerator DoUpdateHelper() {
		
		Debug.Log("doupdatehelper start coroutine");
		
		yield return new WaitForSeconds(1);
		
		Debug.Log("doupdatehelper finished wait");
		
		// The list is copied into the new request and then cleared, so ids queued after this point
		// start a new coroutine.
		TGetHelper transaction = new TGetHelper(s_helpersToUpdate.ToArray(), null, null);
		s_helpersToUpdate.Clear();
		
		YahooNetworkManager networkManager = GameMaster.Instance.NetworkManager;
		
		Debug.Log("doupdatehelper send update request");
		
		yield return networkManager.SendRequest(transaction);
		
		Debug.Log("doupdatehelper update request finished");
	}
}
