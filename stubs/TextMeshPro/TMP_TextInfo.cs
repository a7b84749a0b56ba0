// Stand-in for TMPro.TMP_TextInfo: the characters and mesh of a text as ForceMeshUpdate laid them out.
namespace TMPro
{
	public class TMP_TextInfo
	{
		public int characterCount;
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
		public TMP_MeshInfo meshInfo;
	}
}
