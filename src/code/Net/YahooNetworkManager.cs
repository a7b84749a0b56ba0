/*
 * Runs the client's request pipeline to a PlayerIO backend as a Unity component. SendRequest
 * stamps each request with a sequence code and queues it. One Processor coroutine takes the
 * requests in order, makes sure a service-room connection exists for those that need one, sends
 * each and waits until it is done or timed out. Replies go to the in-flight request whose sequence
 * code matches, and a disconnect fails in-flight requests that use the room. The component also
 * creates, loads and saves the stored login and keeps the server clock offset.
 */
using PlayerIOClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

using Object = UnityEngine.Object;

public class YahooNetworkManager : MonoBehaviour
{
	static public bool IsNewPatchVersionAvailable = false;


	//------------------------------------------
	public YahooServerProfile ServerProfile
	{
		get { return _serverProfile; }
	}
	/// <summary>
	/// Not local, so Awake and SetClientHandle turn on secure API requests and secure multiplayer
	/// connections.
	/// </summary>
	YahooServerProfile _serverProfile = new YahooServerProfile("Whatevs", "your-playerio-game-id", false);


	//------------------------------------------
	private string GetLoginFilePath()
	{
		string suffix = string.Empty;
        // REAL keeps yahooLogin.json; any other server type adds its enum name to the file name,
        // so each server type keeps its own saved login.
        if (NetConfig.SERVER_TYPE != NetConfig.ServerType.REAL)
        {
            suffix = NetConfig.SERVER_TYPE.ToString();
        }

        string pathName = Application.persistentDataPath + "/yahooLogin" + suffix + ".json";
		return pathName;
	}

	private const float TimeoutPeriod = 40.0f;

	private static readonly RNGCryptoServiceProvider s_secureRandom = new RNGCryptoServiceProvider();

	private string m_userId;
	public string UserId { 
		get { return m_userId; }
		set { m_userId = value; }
	}

	private string m_userSecret;
	public string UserSecret {
		get { return m_userSecret; }
		set { m_userSecret = value; }
	}

	private Client m_networkClient;
	public Client NetworkClient {
		get { return m_networkClient; }
	}

	private Connection m_networkConnection;
	public Connection NetworkConnection { 
		get { return m_networkConnection; }
		set { m_networkConnection = value; }
	}

	private System.Random m_random;

	/// <summary>
	/// Added to local UTC by CurrentServerTime and zero until a response carries serverTime. For
	/// example, a response stamped 12:00:05 that is read at client UTC 12:00:00 sets +5 s.
	/// </summary>
	private TimeSpan m_serverOffsetFromClientUtc;
	public TimeSpan ServerOffsetFromClientUtc
	{
		get { return m_serverOffsetFromClientUtc; }
		set { m_serverOffsetFromClientUtc = value; }
	}

	public DateTime CurrentServerTime
	{
		get { return DateTime.UtcNow + m_serverOffsetFromClientUtc; }
	}

	List<YahooRequest> m_requestQueue;
	/// <summary>
	/// Requests taken off the queue and not yet finished; HandleOnMessage searches it by sequence
	/// code and HandleOnDisconnect empties it.
	/// </summary>
	List<YahooRequest> m_processingRequests;

	int m_nextSequenceCode;

	bool m_findingServiceRoom;

	void Awake()
	{
		m_userId = null;
		m_userSecret = null;
		m_networkClient = null;
		m_networkConnection = null;
		m_random = new System.Random( DateTime.UtcNow.GetHashCode() );
		m_serverOffsetFromClientUtc = new TimeSpan(0);
		m_requestQueue = new List<YahooRequest>();
		m_processingRequests = new List<YahooRequest>();
		m_nextSequenceCode = 1;
		m_findingServiceRoom = false;

		PlayerIO.UseSecureApiRequests = !ServerProfile.LocalServer;
		
		LoadLoginDataFromFile();
	}

	void Start()
	{
		StartCoroutine(Processor());
	}

	/// <summary>
	/// Must run before GetURL can work. For a local profile, multiplayer goes to a development
	/// server on the loopback address, port 8184, without secure connections.
	/// </summary>
	public void SetClientHandle( Client client )
	{
		m_networkClient = client;

		client.Multiplayer.UseSecureConnections = !ServerProfile.LocalServer;

		if (ServerProfile.LocalServer)
		{
			client.Multiplayer.DevelopmentServer = new ServerEndpoint( "127.0.0.1", 8184 );
		}
	}

	public void SetNetworkConnection( Connection connection )
	{
		m_networkConnection = connection;
		connection.OnDisconnect += HandleOnDisconnect;
		connection.OnMessage += HandleOnMessage;
	}

	private void HandleOnDisconnect( object sender, string message )
	{
		m_networkConnection = null;

		// The list is copied and cleared before marking, so the Processor's later Remove finds
		// nothing and the failed requests leave the in-flight list at once.
		var requestList = new List<YahooRequest>(m_processingRequests);
		m_processingRequests.Clear();

		for (int i = 0; i < requestList.Count; ++i)
		{
			YahooRequest request = requestList[i];
			if (request.RequiresServiceRoom && !request.Done)
			{
				request.MarkDone(YahooNetworkRequestStatus.ErrorConnection, null);
			}
		}

		Debug.Log("Disconnected from room: sender=" + sender + " message=" +  message);
	}

	private void HandleOnMessage( object sender, Message message )
	{
		if (message.Count > 0)
		{
			// Index 0 of each reply is the sequence code SendRequest assigned; YahooRequest reads
			// the JSON from index 1.
			int sequenceCode = message.GetInt(0);
			YahooRequest request = null;
			// Find the request it belongs to and handle it
			for (var i = 0; i < m_processingRequests.Count; ++i)
			{
				if (m_processingRequests[i].SequenceCode == sequenceCode)
				{
					request = m_processingRequests[i];
					break;
				}
			}
			if (request != null)
			{
				request.HandleCallbackMessage(message);
			}
			else
			{
				Debug.LogWarning("Could not find request with sequence code " + sequenceCode);
			}
		}
		else
		{
			Debug.LogWarning("Seems like server sent back something goofy: " + message);
		}
	}

	/// <summary>
	/// The returned coroutine ends once the request is Done, so callers can yield on it; the actual
	/// send happens later in the Processor. Codes follow call order: 1, 2, 3 and so on.
	/// </summary>
	public Coroutine SendRequest( YahooRequest request )
	{
		request.SequenceCode = m_nextSequenceCode++;
		request.NetworkManager = this;
		m_requestQueue.Add(request);

		return StartCoroutine(WaitForRequestToFinish(request));
	}

	private IEnumerator WaitForRequestToFinish( YahooRequest request )
	{
		while (!request.Done)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Inner iterators are stepped by hand so the whole request runs inside this coroutine, and the
	/// next one is not taken off the queue until the current one finishes.
	/// </summary>
	private IEnumerator Processor()
	{
		while (true)
		{
			if (m_requestQueue.Count > 0)
			{
				YahooRequest request = m_requestQueue[0];
				m_requestQueue.RemoveAt(0);

				m_processingRequests.Add(request);

				IEnumerator iter = ProcessRequest(request);
				while(iter.MoveNext())
				yield return iter.Current;

				m_processingRequests.Remove(request);
			}
			else
			{
				yield return null;
			}
		}
	}
	
	/// <summary>
	/// Requests that don't need the service room go straight to the timed send. Others wait while
	/// there is no connection, yielding each frame if an attempt is already running or else making
	/// one TCreateRoom attempt themselves. If there is still no connection afterwards, the request
	/// fails with ErrorConnection and is never sent.
	/// </summary>
	private IEnumerator ProcessRequest( YahooRequest request )
	{
		if (!request.RequiresServiceRoom)
		{
			IEnumerator iter = SendWaitRequestWithTimeout(request, YahooNetworkManager.TimeoutPeriod);
			while (iter.MoveNext()) yield return iter.Current;
			
			yield break;
		}

		while (m_networkConnection == null)
		{
			if (m_findingServiceRoom)
			{
				yield return null;
			}
			else
			{
				Debug.Log("Currently not connected to a service room, attemping to find one");

				m_findingServiceRoom = true;
				TCreateRoom findRoom = new TCreateRoom();
				findRoom.Send();

				while (!findRoom.Done)
				{
					yield return null;
				}
				m_findingServiceRoom = false;
				
				break;
			}
		}

		if (m_networkConnection == null)
		{
			Debug.LogWarning("Could not connect to a service room");
			request.MarkDone(YahooNetworkRequestStatus.ErrorConnection, null);
			yield break;
		}


		{
			IEnumerator iter = SendWaitRequestWithTimeout(request, YahooNetworkManager.TimeoutPeriod);
			while (iter.MoveNext()) yield return iter.Current;
		}
	}

	/// <summary>
	/// Sends once, then polls each frame. For example, a request sent at realtimeSinceStartup 100.0
	/// with 40 s has an end time of 140.0; if it is not done by the first frame past 140.0, it is
	/// failed with ErrorConnection, and a reply arriving later finds no matching in-flight request.
	/// </summary>
	private IEnumerator SendWaitRequestWithTimeout( YahooRequest request, float timeout )
	{
		request.Send();

		float timeoutEndTime = Time.realtimeSinceStartup + timeout;
		bool hasTimedOut = false;
		
		while (!request.Done)
		{
			hasTimedOut = Time.realtimeSinceStartup > timeoutEndTime;
			
			if (hasTimedOut)
			{
				break;
			}
			
			yield return null;
		}
		
		if (!request.Done)
		{
			Debug.Log("Timing out request");
			request.MarkDone(YahooNetworkRequestStatus.ErrorConnection, null);
		}
	}

	/// <summary>
	/// Only returns the pair; the caller must assign UserId and UserSecret and call
	/// SaveLoginDataToFile to keep them.
	/// </summary>
	public void GenerateNewLogin(out string userId, out string userSecret)
	{
		int firstNumber = DateTime.UtcNow.GetHashCode();
		int secondNumber = Time.realtimeSinceStartup.GetHashCode();
		int thirdNumber = m_random.Next(0, int.MaxValue);

		long numHash1 = (long)firstNumber * (long)secondNumber * thirdNumber;

		char[] _userId = new char[10];
		// Next(9) gives 0 to 8, so the first character is '1' to '9' and the id never starts with
		// zero; places 1 to 9 come from the time-based hash.
		_userId[0] = (char)('1' + m_random.Next(9));
		PrintNumberChars(_userId, numHash1.GetHashCode(), 1, 9);

		char[] _userSecret = new char[10];
		long secondHashBase = NextSecureLong();
		PrintAlphaNumericChars(_userSecret, secondHashBase, 0, _userSecret.Length);

		userId = new string(_userId);
		userSecret = new string(_userSecret);
	}

	private static long NextSecureLong()
	{
		byte[] bytes = new byte[8];
		s_secureRandom.GetBytes(bytes);
		// Masking the sign bit gives a value from 0 to long.MaxValue.
		return BitConverter.ToInt64(bytes, 0) & long.MaxValue;
	}

	/// <summary>
	/// Writes the lowest numPlaces decimal digits of the absolute value, right to left, ending at
	/// index offset and padded with zeros. For example, 1234 with offset 1 and 9 places gives
	/// dest[9]='4', dest[8]='3', dest[7]='2', dest[6]='1' and '0' in dest[1] to dest[5].
	/// </summary>
	private void PrintNumberChars( char[] dest, long value, int offset, int numPlaces )
	{
		long val = value;
		if (val < 0)
		{
			val = -val;
		}

		for(int i = 0; i < numPlaces; i++)
		{
			int d = offset + numPlaces - 1 - i;

			// Still split a negative number into chars even if we don't print it
			if (d >= 0 && d < dest.Length)
			{
				int digit = (int)(val % 10);
				dest[d] = (char)('0' + digit);
			}

			val /= 10;
		}
	}

	/// <summary>
	/// Uses the same layout in base 36, where 0–25 become 'A'–'Z' and 26–35 become '0'–'9'. For
	/// example, 37 over 10 places gives 37 % 36 = 1, so 'B' is last; 37 / 36 = 1 puts 'B' before
	/// it, and the zero places give 'A': AAAAAAAABB.
	/// </summary>
	private void PrintAlphaNumericChars( char[] dest, long value, int offset, int numPlaces )
	{
		long val = value;
		if (val < 0)
		{
			val = -val;
		}

		for(int i = 0; i < numPlaces; i++)
		{
			int d = offset + numPlaces - 1 - i;

			// Still split a negative number into chars even if we don't print it
			if (d >= 0 && d < dest.Length)
			{
				int digit = (int)(val % 36);
				char digitChar =  (char)('A' + digit);
				if (digit >= 26)
				{
					digitChar =  (char)('0' + (digit - 26));
				}

				dest[d] = digitChar;
			}

			val /= 36;
		}
	}

	/// <summary>
	/// A missing or empty file, or text that is not a JSON object, leaves the fields unchanged; a
	/// missing key sets that field to null.
	/// </summary>
	public void LoadLoginDataFromFile()
	{
		var path = GetLoginFilePath();

		if (File.Exists(path))
		{
			var datastring = System.IO.File.ReadAllText(path);

			if(!string.IsNullOrEmpty(datastring))
			{
				var dict = (MiniJSON.Json.Deserialize(datastring)) as Dictionary<string, object>;
				
				if(dict != null)
				{
					m_userId = JSONUtil.GetStringFromJSON(dict, "userId", null);
					m_userSecret = JSONUtil.GetStringFromJSON(dict, "userSecret", null);
				
					SendAnalytic.SetUserID(m_userId);
				}
			}
		}
	}

	/// <summary>
	/// Empty values are left out, so they read back as null. The file is overwritten each time, and
	/// only IOException is caught and logged.
	/// </summary>
	public void SaveLoginDataToFile()
	{
		var path = GetLoginFilePath();
		Dictionary<string, object> dict = new Dictionary<string, object>();

		if(!string.IsNullOrEmpty(m_userId))
		{
			dict.Add("userId", m_userId);
			SendAnalytic.SetUserID(m_userId);
		}
		
		if(!string.IsNullOrEmpty(m_userSecret))
		{
			dict.Add("userSecret", m_userSecret);
		}

		string datastring = MiniJSON.Json.Serialize(dict);

		try
		{
			File.WriteAllText(path, datastring);
		}
		catch (IOException e)
		{
			Debug.LogError("Failed to save login data - " + e);
		}
	}

	// Get url paths for files that are part of the game directory (e.g., images or the text files we use to get patch info). Use this so we can 
	// transparently switch between local development and production environments. Assumes that all the files we want are part of a single 
	// directory
	public string GetURL(string path)
	{
		if (m_networkClient == null)
		{
			Debug.LogError("can't geturl's until we have a network client");
			return null;
		}

		string url = m_networkClient.GameFS.GetUrl(path);
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			// Forces https on iOS
			url = url.Replace("http://", "https://"); 
		}
		return url;
	}
}
