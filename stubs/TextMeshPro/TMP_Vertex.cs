// Stand-in for TMPro.TMP_Vertex: a corner of a character's quad.
using UnityEngine;

namespace TMPro
{
	public struct TMP_Vertex
	{
		public Vector3 position;
	}
}
