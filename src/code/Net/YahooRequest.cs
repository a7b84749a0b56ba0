/*
 * Base class for one request to the game server, carried by YahooNetworkManager. A subclass
 * overrides Send to transmit; before that, the manager assigns SequenceCode and NetworkManager and
 * later routes the matching reply to HandleCallbackMessage. That method reads the JSON payload,
 * updates the manager's server time offset and the new-patch flag, runs the OnResponseSuccess or
 * OnResponseFail hook and then calls MarkDone. The manager polls the Done flag that MarkDone sets,
 * and it also calls MarkDone itself on timeout, disconnect or when no room can be reached.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using MiniJSON;
using PlayerIOClient;
using System;

using Object = UnityEngine.Object;

public class YahooRequest
{
	public int SequenceCode { get { return m_sequenceCode; } set { m_sequenceCode = value; } }
	/// <summary>
	/// Uses the runtime type, so each subclass reports its own class name.
	/// </summary>
	public string Name { get { return GetType().Name; } }
	public bool RequiresServiceRoom { get { return m_requiresServiceRoom; } }
	public bool Done { get { return m_done; } }
	public bool Success { get { return m_responseStatus == YahooNetworkRequestStatus.Ok; } }
	public YahooNetworkRequestStatus ResponseStatus { get { return m_responseStatus; } }
	public YahooNetworkManager NetworkManager { get { return m_networkManager; } set { m_networkManager = value; } }
	public Dictionary<string, object> ResponseJsonData { get { return m_responseJsonData; } }
	public int ErrorCode { get { return m_errorCode; } }
	/// <summary>
	/// With the default code -1, this begins "-1 (" followed by OkraErrorCode's text for that code.
	/// </summary>
	public string ErrorCodeString { get { return m_errorCode + " (" + OkraErrorCode.ErrorCodeToString(m_errorCode) + ")"; } }
	public string FailReason { get { return m_failReason; } }
	public bool UpdatedPlayerData { get { return m_updatedPlayerData; } }
	public List<GameConstants.RankUpRewards> RankUpRewards { get { return m_rankUpRewards; } }

	protected int m_attempts;
	protected int m_sequenceCode;
	protected bool m_done;
	protected bool m_requiresServiceRoom;
	protected YahooNetworkRequestStatus m_responseStatus;
	protected Dictionary<string,object> m_responseJsonData;
	
	protected YahooNetworkManager m_networkManager;
	
	protected int m_errorCode;
	protected string m_failReason;

	protected bool m_updatedPlayerData;

	protected List<GameConstants.RankUpRewards> m_rankUpRewards;

	/// <summary>
	/// Defaults: the request needs the service room, its status is ErrorUnknown until MarkDone, and
	/// its error code is -1.
	/// </summary>
	public YahooRequest()
	{
		m_attempts = 0;
		m_sequenceCode = 0;
		m_done = false;
		m_requiresServiceRoom = true;
		m_responseStatus = YahooNetworkRequestStatus.ErrorUnknown;
		m_responseJsonData = null;
		m_errorCode = -1;
		m_failReason = null;
		m_networkManager = null;
		m_updatedPlayerData = false;
		m_rankUpRewards = null;
	}
	
	/// <summary>
	/// The base sends nothing, so a plain YahooRequest only ends through the manager's timeout or
	/// disconnect handling.
	/// </summary>
	public virtual void Send()
	{
	}
	
	public void HandleCallbackMessage( Message message )
	{
		// Index 0 holds the sequence code the manager matched on, and index 1 must be the JSON
		// string. A missing or unreadable payload, or one that is not a JSON object, ends the
		// request with ErrorServerFail.
		if (message.Count >= 2)
		{
			string jsonString = null;
			
			try
			{
				jsonString = message.GetString(1);
			}
			catch( Exception e )
			{
				Debug.LogError("Error getting json string: " + e);
				Debug.LogError("Message: " + message.Count + " " + message);
			}
			
			if (!string.IsNullOrEmpty(jsonString))
			{
				Dictionary<string,object> dict = (Json.Deserialize(jsonString)) as Dictionary<string,object>;
				if (dict != null)
				{
					bool success = JSONUtil.GetBoolFromJSON(dict, "success", false);
					int errorCode = JSONUtil.GetIntFromJSON(dict, "errorCode", -1);
					string reason = JSONUtil.GetStringFromJSON(dict, "reason", null);
					DateTime serverTime = JSONUtil.GetDateTimeFromJSON(dict, "serverTime", JSONUtil.NullDateTime);
					string newPatch = JSONUtil.GetStringFromJSON(dict, "newPatch", null);

					Dictionary<string,object> data = JSONUtil.GetObjectFromJSON(dict, "data", null);

					if (serverTime != JSONUtil.NullDateTime)
					{
						TimeSpan serverOffset = serverTime - DateTime.UtcNow;
						// Relies on NetworkManager, which SendRequest sets. For example,
						// serverTime 12:00:05 against local UTC 12:00:00 stores +5 s.
						m_networkManager.ServerOffsetFromClientUtc = serverOffset;
					}

					if (!string.IsNullOrEmpty(newPatch))
					{
						var ds = DataStore.Instance;
						ds.Save("patchVersion", newPatch);
						ds.SynchToDisk();

						Debug.Log("New patch available: " + newPatch);

						YahooNetworkManager.IsNewPatchVersionAvailable = true;
					}
					
					if (success)
					{
						// The hook runs before MarkDone, so whatever it applies is already in
						// place when waiters see Done.
						OnResponseSuccess(data);
						MarkDone(YahooNetworkRequestStatus.Ok, data);
					}
					else
					{
						// Stored before OnResponseFail, so overrides and later readers of
						// ErrorCode and FailReason see the values.
						m_errorCode = errorCode;
						m_failReason = reason;
						OnResponseFail(errorCode, reason);
						// StatusFromServerErrorCode gives ErrorServerFail for every code.
						MarkDone(StatusFromServerErrorCode(errorCode), null);
					}

					// Runs only for replies that parsed, after MarkDone, with the same success
					// flag.
					var shellRoot = LoadableSceneContent.GetLoadedScene<ShellRoot>();
					if (shellRoot != null)
					{
						shellRoot.TransactionFinished(success);
					}
				}
				else
				{
					Debug.LogError("Could not parse json from response message: " + message);
					MarkDone(YahooNetworkRequestStatus.ErrorServerFail, null);
				}

			}
			else
			{
				Debug.LogError("Could not get string portion of response message: " + message);
				MarkDone(YahooNetworkRequestStatus.ErrorServerFail, null);
			}
		}
		else
		{
			Debug.LogError("Got response message, but it doesn't have expected number of parameters: " + message);
			MarkDone(YahooNetworkRequestStatus.ErrorServerFail, null);
		}
	}
	
	protected virtual void OnResponseSuccess( Dictionary<string,object> data )
	{
		Debug.Log("Success: " + Json.Serialize(data));
	
		// playerData is imported into the local player record and sets UpdatedPlayerData; rankUp
		// is saved to DataStore and written to disk at once.
		if (data != null)
		{
			Dictionary<string,object> dict = JSONUtil.GetObjectFromJSON(data, "playerData", null);

			if (dict != null)
			{
				PlayerDataDB localPlayerData = GameMaster.Instance.LocalPlayerData;
				localPlayerData.ImportFromJSON(dict);
				m_updatedPlayerData = true;
			}

			dict = JSONUtil.GetObjectFromJSON(data, "rankUp", null);
			if (dict != null)
			{
				var ds = DataStore.Instance;
				ds.Save("rankUpRewards", dict);
				ds.SynchToDisk();
			}

		}
	}
	
	protected virtual void OnResponseFail( int errorCode, string reason )
	{
		Debug.Log("Fail: errorCode=" + errorCode + " reason=" + reason);
	}
	
	/// <summary>
	/// Maps PlayerIO client errors: invalid registration data, unknown user or invalid password,
	/// and network issue each get their own status, and any other code gives ErrorUnknown.
	/// </summary>
	protected YahooNetworkRequestStatus StatusFromYahooErrorCode( PlayerIOClient.ErrorCode error )
	{
		switch (error)
		{
			case PlayerIOClient.ErrorCode.InvalidRegistrationData:
				return YahooNetworkRequestStatus.ErrorRegistration;
			case PlayerIOClient.ErrorCode.UnknownUser:
			case PlayerIOClient.ErrorCode.InvalidPassword:
				return YahooNetworkRequestStatus.ErrorInvalidLogin;
			case PlayerIOClient.ErrorCode.NetworkIssue:
				return YahooNetworkRequestStatus.ErrorConnection;
			default:
				break;
		}
		
		return YahooNetworkRequestStatus.ErrorUnknown;
	}
	
	protected YahooNetworkRequestStatus StatusFromServerErrorCode( int serverCode )
	{
		return YahooNetworkRequestStatus.ErrorServerFail;
	}
	
	/// <summary>
	/// Done is set last, after status and data; a later call overwrites both.
	/// </summary>
	public void MarkDone( YahooNetworkRequestStatus status, Dictionary<string,object> responseJsonData )
	{
		m_responseStatus = status;
		m_responseJsonData = responseJsonData;
		
		m_done = true;
	}
}
