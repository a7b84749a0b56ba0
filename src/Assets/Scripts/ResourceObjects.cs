using System;
using System.Collections;
using UnityEngine;

public class ResourceObjects : MonoBehaviour
{
	public static Sprite Load(string spriteName)
	{
		// The path is relative to a Resources folder; returns null when no sprite is found there.
		return Resources.Load<Sprite>(spriteName);
	}

	public static bool LoadFromAssetBundle(string textureName, CardLoader.CardOutput output, string bundlePrefix)
	{
		// No request is made for a null or empty name.
		if (string.IsNullOrEmpty(textureName))
		{
			return false;
		}
		GameMaster.Instance.CardLoader.RequestArt(textureName, output, bundlePrefix, true);
		return true;
	}

	public static IEnumerator LoadFromAssetBundleAsync(string textureName, Action<CardLoader.CardOutput> callback, string bundlePrefix = null)
	{
		CardLoader.CardOutput output = new CardLoader.CardOutput();
		// When no request was made the callback runs at once with an output that was never loaded.
		if (LoadFromAssetBundle(textureName, output, bundlePrefix))
		{
			while (!output.Done)
			{
				yield return null;
			}
		}
		// The callback runs whether or not a request was made.
		callback(output);
	}

	public static void ReleaseFromAssetBundle(string textureName, CardLoader.CardOutput output = null)
	{
		if (!string.IsNullOrEmpty(textureName))
		{
			GameMaster.Instance.CardLoader.UnrequestArt(textureName, output);
		}
	}
}
