/*
 * Joins or creates the shared service room through PlayerIO. On success it installs the room
 * connection on the network manager, and the other requests' Send methods send their messages
 * through that connection. On failure it completes with a status mapped from the PlayerIO error
 * code and tells the shell the transaction failed.
 */
using System.Collections.Generic;
using UnityEngine;

public class TCreateRoom : YahooRequest {
	
	public TCreateRoom() {
	}
	
	public override void Send() {
		
		PlayerIOClient.Client client = GameMaster.Instance.NetworkManager.NetworkClient;
		
		Debug.Log("Finding service room...");
		
		Dictionary<string, string> joinData = new Dictionary<string, string>();
    	Dictionary<string, string> roomData = new Dictionary<string, string>();
		
		client.Multiplayer.CreateJoinRoom("$service-room$", "OkraServiceRoom", false, roomData, joinData, 
			new PlayerIOClient.Callback<PlayerIOClient.Connection>(OnSuccess),
			new PlayerIOClient.Callback<PlayerIOClient.PlayerIOError>(OnError));
		
	}
	
	void OnSuccess(PlayerIOClient.Connection connection) {
		Debug.Log("Connected to a service room!");
		GameMaster.Instance.NetworkManager.SetNetworkConnection(connection);
		
		MarkDone(YahooNetworkRequestStatus.Ok, null);
	}
	
	void OnError(PlayerIOClient.PlayerIOError error) {
		Debug.Log(GetType() + " fail: " + error.Message);
		MarkDone(StatusFromYahooErrorCode(error.ErrorCode), null);
		
		ShellRoot shell = LoadableSceneContent.GetLoadedScene<ShellRoot>();
		if(shell != null)
			shell.TransactionFinished(false);
	}
}
