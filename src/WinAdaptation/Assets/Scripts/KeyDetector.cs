using System.Collections.Generic;
using UnityEngine;

public class KeyDetector : MonoBehaviour
{
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			List<LoadableSceneContent> scenes = LoadableSceneContent.LoadedScenes;
			for (int i = scenes.Count - 1; i >= 0; i--)
			{
				if (scenes[i].gameObject.activeInHierarchy)
				{
					scenes[i].OnKeyPressed(KeyCode.Escape);
					return;
				}
			}
		}
	}
}
