// Stand-in for PlayerIOClient.Connection and Message: messages go to the in-process GameServer (logged as received), its answers come back by OnMessage.
using System.Collections.Generic;

namespace PlayerIOClient
{
	public delegate void MessageReceivedEventHandler(object sender, Message e);

	public delegate void DisconnectEventHandler(object sender, string message);

	public class Connection
	{
		public event MessageReceivedEventHandler OnMessage;

		public event DisconnectEventHandler OnDisconnect;

		public void Send(string type, params object[] parameters)
		{
			UnityEngine.Debug.Log("GameServer received " + new Message(type, parameters));
			GameServer.Later(() =>
			{
				if (OnMessage != null)
				{
					// Each Send gets one reply, from GameServer.Answer, built from an int first
					// parameter and an optional string second.
					OnMessage(this, GameServer.Answer(type, (int)parameters[0], parameters.Length > 1 ? parameters[1] as string : null));
				}
			});
		}
	}

	public class Message
	{
		private readonly string m_type;
		private readonly List<object> m_values;

		public Message(string type, params object[] parameters)
		{
			m_type = type;
			m_values = new List<object>(parameters);
		}

		public int Count { get { return m_values.Count; } }

		public int GetInt(int index)
		{
			return (int)m_values[index];
		}

		public string GetString(int index)
		{
			return (string)m_values[index];
		}

		public override string ToString()
		{
			return m_type + "[" + string.Join(", ", m_values) + "]";
		}
	}
}
