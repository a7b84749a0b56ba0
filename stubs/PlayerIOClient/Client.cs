// Stand-in for PlayerIOClient.Client, Multiplayer, ServerEndpoint and GameFS: rooms on the in-process GameServer, files in the shipped GameFS/ folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace PlayerIOClient
{
	public class Client
	{
		public Multiplayer Multiplayer { get; } = new Multiplayer();

		public GameFS GameFS { get; } = new GameFS();
	}

	public class Multiplayer
	{
		public bool UseSecureConnections { get; set; }

		public ServerEndpoint DevelopmentServer { get; set; }

		public void CreateJoinRoom(string roomId, string roomType, bool visible, Dictionary<string, string> roomData, Dictionary<string, string> joinData,
			Callback<Connection> successCallback, Callback<PlayerIOError> errorCallback)
		{
			// Always calls successCallback, through GameServer.Later; the room arguments are
			// ignored and errorCallback is never called.
			GameServer.Later(() => successCallback(new Connection()));
		}
	}

	public class ServerEndpoint
	{
		public ServerEndpoint(string address, int port)
		{
		}
	}

	public class GameFS
	{
		private static readonly string s_rootFolder = Path.Combine(AppContext.BaseDirectory, "GameFS");

		public string GetUrl(string path)
		{
			return new Uri(Path.Combine(s_rootFolder, path.TrimStart('/'))).AbsoluteUri;
		}
	}
}
