// Stand-in for TMPro.TMP_CharacterInfo: one laid-out character: its corners and where its quad starts in the mesh.
using UnityEngine;

namespace TMPro
{
	public struct TMP_CharacterInfo
	{
		public char character;
		public bool isVisible;
		public int vertexIndex;
		public TMP_Vertex vertex_TL;
		public TMP_Vertex vertex_TR;
		public Vector3 topLeft;
		public Vector3 bottomLeft;
	}
}
