// Stand-in for TMPro.TMP_MeshInfo: the text's vertices, four per visible character.
using UnityEngine;

namespace TMPro
{
	public struct TMP_MeshInfo
	{
		public UIVertex[] uiVertices;
	}
}
