/*
 * Gives popups a shared factory that loads a prefab by name from Resources, clones it and returns
 * its component of the requested type.
 */
using UnityEngine;

public class PopupBase : StateBehavior 
{
	public static T CreatePopup<T>(string prefabName) where T : PopupBase
	{
		GameObject prefab = Resources.Load<GameObject>(prefabName);
		if(prefab == null)
		{
			Debug.LogError("Could not find prefab '" + prefabName + "'");
			// Both failures log an error and return null, so callers get null rather than an
			// exception.
			return null;
		}
		
		GameObject clone = GameUtil.InstantiateScale(prefab);
		T popup = clone.GetComponent<T>();
		if(popup == null)
		{
			Debug.LogError("Prefab '" + prefabName + "' does not have a script of type " + typeof(T));
			return null;
		}

		return popup;
	}
	
	public PopupBase()
		: base()
	{
		
	}
}
