/*
 * Pools GameObject instances by resource name. GetOrCreatePrefab hands back the most recently
 * recycled live instance, unparented and reactivated. Only when none is left does it load the
 * prefab from Resources and instantiate it. RecyclePrefab deactivates an instance the factory
 * created and parks it under this component's transform; it destroys anything else. m_prefabNames
 * maps each created instance to its name, so recycling knows which list to use.
 */
using System.Collections.Generic;
using UnityEngine;

/*
 * PrefabFactory
 *    A pool of instantiated prefabs by name: recycled instances are handed out again before new ones are made.
 */
public class PrefabFactory : MonoBehaviour
{
	private Dictionary<string, List<GameObject>> m_storedPrefabs = new Dictionary<string, List<GameObject>>();
	private Dictionary<GameObject, string> m_prefabNames = new Dictionary<GameObject, string>();
	private int m_numCreated;
	private int m_numReused;

	public GameObject GetOrCreatePrefab(string prefabName)
	{
		List<GameObject> stored;
		if (m_storedPrefabs.TryGetValue(prefabName, out stored))
		{
			// Drops parked entries whose objects were destroyed elsewhere; Unity's == null is true
			// for destroyed objects.
			stored.RemoveAll(instance => instance == null);
		}
		if (stored != null && stored.Count > 0)
		{
			// Takes from the end, so the instance recycled last is reused first.
			GameObject reused = stored[stored.Count - 1];
			stored.RemoveAt(stored.Count - 1);
			reused.transform.SetParent(null, false);
			reused.SetActive(true);
			m_numReused++;
			return reused;
		}

		GameObject prefab = Resources.Load<GameObject>(prefabName);
		if (prefab == null)
		{
			Debug.LogError("Could not find prefab '" + prefabName + "'");
			// A missing resource gives null instead of an instance, so callers have to check.
			return null;
		}
		GameObject instance = GameUtil.InstantiateScale(prefab);
		m_prefabNames[instance] = prefabName;
		m_numCreated++;
		return instance;
	}

	public void RecyclePrefab(GameObject instance)
	{
		string prefabName;
		if (instance == null || !m_prefabNames.TryGetValue(instance, out prefabName))
		{
			Destroy(instance);
			return;
		}
		// Deactivated before being reparented under the factory, so a parked instance never shows
		// or updates.
		instance.SetActive(false);
		instance.transform.SetParent(transform, false);
		List<GameObject> stored;
		if (!m_storedPrefabs.TryGetValue(prefabName, out stored))
		{
			stored = new List<GameObject>();
			m_storedPrefabs[prefabName] = stored;
		}
		stored.Add(instance);
	}

	public void CleanupStoredPrefabs(string prefabName)
	{
		List<GameObject> stored;
		if (!m_storedPrefabs.TryGetValue(prefabName, out stored))
		{
			return;
		}
		foreach (GameObject instance in stored)
		{
			// The instance is also forgotten by name, so a stale reference later passed to
			// RecyclePrefab is destroyed rather than pooled again.
			m_prefabNames.Remove(instance);
			Destroy(instance);
		}
		m_storedPrefabs.Remove(prefabName);
	}

	public void PrintStats()
	{
		int numStored = 0;
		foreach (List<GameObject> stored in m_storedPrefabs.Values)
		{
			numStored += stored.Count;
		}
		Debug.Log("PrefabFactory: " + m_numCreated + " created, " + m_numReused + " reused, " + numStored + " stored");
	}
}
