/*
 * Holds the settings for loading one state: its id, a dictionary of state data, whether to load
 * asynchronously, the async operation in progress and a ContentLoadedDelegate callback.
 */
using System.Collections.Generic;
using UnityEngine;

public class StateParameters
{
	private Dictionary<string, object> m_stateJsonData;

	public StateParameters()
	{
	}

	public StateParameters(Dictionary<string, object> stateJsonData)
	{
		m_stateJsonData = stateJsonData;
	}

	public string StateId { get; set; } = string.Empty;

	public Dictionary<string, object> StateJsonData
	{
		get { return m_stateJsonData; }
		set { m_stateJsonData = value; }
	}

	public bool LoadAsyncly { get; set; }

	public AsyncOperation AsyncOperation { get; set; }

	public GameMaster.ContentLoadedDelegate ContentLoadedDelegate { get; set; }
}
