/*
 * Pools special-effect instances in bins keyed by the prefab resource path each one was created
 * from. CreateNewEffect takes the last instance from the matching bin, or loads and instantiates
 * the prefab when the bin is empty or holds an instance of another type. It then hands the
 * instance the shared SimulationMaster, calls Reconstruct and activates it. RecycleEffect
 * deactivates an effect, calls its Cleanup and files it under its SourcePrefabPath.
 * PrepopulateWithEffect fills a bin ahead of use. Awake must run before any of these calls, since
 * it creates the bin dictionary.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpecialEffectFactory : MonoBehaviour 
{
    private SimulationMaster m_simulationMaster;
    public SimulationMaster SimulationMaster
    {
        get { return m_simulationMaster; }
        set { m_simulationMaster = value; }
    }

    /// <summary>
    /// Each list holds inactive, cleaned-up instances of one prefab path, reused last-in first-out.
    /// </summary>
    private Dictionary<string, List<SpecialEffectBase>> m_recycledEffects;

    #region MonoBehavior Interface
    private void Awake()
    {
        m_recycledEffects = new Dictionary<string, List<SpecialEffectBase>>();
    }
    private void Start()
    {
    }
    #endregion

    #region Utility Functions
    public Coroutine PrepopulateWithEffect<T>(string effectPrefabPath, int num) where T : SpecialEffectBase
    {
        return StartCoroutine(helperPrepopulateWithEffect<T>(effectPrefabPath, num));
    }
    private IEnumerator helperPrepopulateWithEffect<T>( string effectPrefabPath, int num ) where T : SpecialEffectBase
    {
        // Tops the bin up to num rather than adding num. For example, num 5 with 3 already binned
        // creates 2. If the bin already holds 5 or more, the count is zero or negative and the
        // loop does nothing.
        int numToCreate = num;
        List<SpecialEffectBase> bin;
        if (m_recycledEffects.TryGetValue(effectPrefabPath, out bin))
        {
            numToCreate = num - bin.Count;
        }

        ResourceRequest rr = Resources.LoadAsync<GameObject>(effectPrefabPath);
        yield return rr;
        GameObject go = rr.asset as GameObject;
        if (go == null)
        {
            Debug.LogError("Could not load effect prefab '" + effectPrefabPath + "'");
            yield break;
        }

        for (int i = 0; i < numToCreate; i++)
        {
            GameObject instance = GameUtil.InstantiateScale(go);
            if (instance == null)
            {
                Debug.LogError("Could not instantiate effect: " + effectPrefabPath);
                yield break;
            }

            T specialEffectComponent = instance.GetComponent<T>();
            if (specialEffectComponent == null)
            {
                Debug.LogError("Could not get component " + typeof(T).Name + " from effect: " + effectPrefabPath);
                yield break;
            }

            specialEffectComponent.SourcePrefabPath = effectPrefabPath;
            // New instances go straight into the bin through RecycleEffect, so they are stored
            // deactivated and cleaned up like returned effects.
            RecycleEffect(specialEffectComponent);

            // Give a window of control to make different coroutines feel responsive.
            yield return null;
        }

        yield break;
    }

    public T CreateNewEffect<T>(string effectPrefabPath) where T : SpecialEffectBase
    {
        T effectInstance = null;
        List<SpecialEffectBase> bin;
        if (m_recycledEffects.TryGetValue(effectPrefabPath, out bin) && bin.Count > 0)
        {
            // The last entry is used so that removal does not shift the list. An entry of the
            // wrong type is logged and left in the bin, and a fresh instance is loaded below
            // instead.
            SpecialEffectBase recycled = bin[bin.Count - 1];
            effectInstance = recycled as T;
            if (effectInstance != null)
            {
                bin.RemoveAt(bin.Count - 1);
            }
            else
            {
                Debug.LogError("Special effect component " + recycled.GetType().Name + " is in wrong bin: " + effectPrefabPath);
            }
        }

        if (effectInstance == null)
        {
            // This is a synchronous load, unlike the prepopulate path.
            GameObject prefab = Resources.Load<GameObject>(effectPrefabPath);
            if (prefab == null)
            {
                Debug.LogError("Could not find effect: " + effectPrefabPath);
                return null;
            }

            GameObject instance = GameUtil.InstantiateScale(prefab);
            if (instance == null)
            {
                Debug.LogError("Could not instantiate effect: " + effectPrefabPath);
                return null;
            }

            effectInstance = instance.GetComponent<T>();
            if (effectInstance == null)
            {
                Debug.LogError("Could not get component " + typeof(T).Name + " from effect: " + effectPrefabPath);
                return null;
            }

            effectInstance.SourcePrefabPath = effectPrefabPath;
        }

        // Cleanup clears the SimulationMaster on recycle, so it is reassigned on every reuse.
        // LoadFromData and finishEffect both read it.
        effectInstance.SimulationMaster = m_simulationMaster;
        effectInstance.Reconstruct();

        effectInstance.gameObject.SetActive(true);

        return effectInstance;
    }

    public void RecycleEffect(SpecialEffectBase effect)
    {
        // Reparent the object back to the "shelfs" to recycle important so the object wont encur DontDestroyOnLoad penalties.
        effect.transform.SetParent(this.transform, false);
        effect.gameObject.SetActive(false);

        // Cleanup releases the card tweens, drops the host, target and tile, and clears all event
        // subscribers, so old listeners never fire on reuse.
        effect.Cleanup();

        // Recycling into bins.
        string path = effect.SourcePrefabPath;
        // SourcePrefabPath is the bin key. An effect without one could never be found again, so it
        // is destroyed instead.
        if (path != null && path.Length > 0)
        {
            List<SpecialEffectBase> bin;
            if (m_recycledEffects.TryGetValue(path, out bin))
            {
                bin.Add(effect);
            }
            else
            {
                bin = new List<SpecialEffectBase>();
                bin.Add(effect);
                m_recycledEffects.Add(path, bin);
            }
        }
        else
        {
            Debug.LogWarning("SpecialEffect " + effect.GetType().Name + " has no source prefab, destroying it instead of recycling");
            GameObject.Destroy(effect.gameObject);
        }
    }
    #endregion
}
