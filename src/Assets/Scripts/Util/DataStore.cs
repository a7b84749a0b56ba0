/*
 * Persists a flat JSON key-value map in a file under the persistent data path, and non-production
 * server types use a separate directory. The constructor loads any existing file, after which
 * reads and writes work only on the in-memory dictionary. Nothing reaches disk until SynchToDisk
 * runs, which the finalizer also calls. Instance lazily creates a shared store named GameData.
 */
using System.IO;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using System;

public class DataStore
{
    private static DataStore s_instance;

    private Dictionary<string, object> m_dataRoot;
    private string m_path;
    public static DataStore Instance {
        get{
            if (s_instance == null)
            {
                s_instance = new DataStore("GameData");
            }
            return s_instance;
        }
        
    }

	private const string DATASTORE_DIRECTORY = "ds";

	private string GetDataStoreFilePath(string name)
	{
		string name2 = string.Empty;
		
		// The server type is appended to "ds" with no separator, so non-production type T stores
		// under "dsT".
		if (NetConfig.SERVER_TYPE != NetConfig.ServerType.PRODUCTION)
		{
			name2 = NetConfig.SERVER_TYPE.ToString ();
		}
		
		string filePath = Application.persistentDataPath
        		+ Path.DirectorySeparatorChar + DATASTORE_DIRECTORY
                + name2
        		+ Path.DirectorySeparatorChar + name;

        return filePath;
    }

	public DataStore(string name)
	{
		this.m_path = this.GetDataStoreFilePath(name);
		Debug.Log ("DataStore m_path: " + this.m_path);

		string directory = Path.GetDirectoryName(this.m_path);
		// A freshly created directory holds no file, so loading is skipped; JSON that isn't an
		// object leaves the root null, and an empty map is used.
		if (Directory.Exists(directory) == false)
		{
			Directory.CreateDirectory(directory);
		}
		else if (File.Exists(this.m_path))
		{
			string json = File.ReadAllText(this.m_path);
			this.m_dataRoot = Json.Deserialize(json) as Dictionary<string, object>;
		}

		if (this.m_dataRoot == null)
		{
			this.m_dataRoot = new Dictionary<string, object>();
		}
	}

    //destructor
	~DataStore()
	{
		// synchronize to disk
		this.SynchToDisk();
		// Clears the shared instance so the next Instance access builds a new store from disk.
		DataStore.s_instance = null;
	}

	public void SynchToDisk()
	{
		string json = Json.Serialize(this.m_dataRoot);
		try
		{
			File.WriteAllText(this.m_path, json);
		}
		catch (System.IO.IOException e)
		{
			Debug.LogError("Failed to save DataStore - " + e);
		}
	}

	public void Save(string key, object value)
	{
		this.Set(key, value);
    }

	/// <summary>
	/// A stored value of another type goes through Convert.ChangeType, so a stored long can be read
	/// as int. A missing key stores and returns the default, which the next sync then writes out. A
	/// failed cast returns the default without storing it.
	/// </summary>
	public T Get<T>(string key, T defaultValue)
	{
		T retVal = defaultValue;

		if (this.m_dataRoot.ContainsKey(key) == true)
		{
			object raw = this.m_dataRoot[key];
			if (raw is T)
			{
				retVal = (T)raw;
			}
			else
			{
				try
				{
					retVal = (T)Convert.ChangeType(raw, typeof(T));
				}
				catch (InvalidCastException e)
				{
					Debug.LogWarning("Couldn't cast '" + raw + "' to " + typeof(T) + ": " + e);
				}
			}
		}
		else
		{
			this.Set(key, retVal);
		}

		return retVal;
	}

	public List<string> GetStringList(string key, List<string> defaultValue)
	{
		// don't set anything if the cast fails.
		// we will return Default if we can't cast to list of strings
		return JSONUtil.GetStringListFromJSON(this.m_dataRoot, key, defaultValue);
	}

	/// <summary>
	/// Both filters must match, and an empty string matches every key.
	/// </summary>
	public List<string> GetKeys(string startsWith, string endsWith)
	{
		var keys = this.m_dataRoot.Keys;
		var arr = new List<string>();
		foreach (string s in keys)
		{
			if (s.StartsWith(startsWith) && s.EndsWith(endsWith))
			{
				arr.Add(s);
			}
		}
		return arr;
	}

	public bool ContainsKey(string key)
	{
		return this.m_dataRoot.ContainsKey(key);
	}

	public void RemoveKey(string key)
	{
		// Removing an absent key does nothing.
		this.m_dataRoot.Remove(key);
	}
    
	private void Set(string key, object val)
    {
        this.m_dataRoot[key] = val;
    }
}
