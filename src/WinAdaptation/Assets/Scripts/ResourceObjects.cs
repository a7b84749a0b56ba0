using UnityEngine;

public class ResourceObjects : MonoBehaviour
{
	public static Sprite Load(string spriteName)
	{
		return Resources.Load<Sprite>(spriteName);
	}
}
