/*
 * Component exposing a serialized unique id, -1 unless set in the inspector.
 */
using UnityEngine;

public class PrefabPath : MonoBehaviour
{
	[SerializeField]
	private int m_uniqueId = -1;

	public int UniqueId
	{
		get { return m_uniqueId; }
	}
}
