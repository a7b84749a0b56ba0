/*
 * On Awake, puts the assigned main texture and bump map on this object's renderer material,
 * preferring a SpriteRenderer over a MeshRenderer.
 */
using UnityEngine;

public class AssignTextures : MonoBehaviour
{
	// Public
	public Texture mainTexture;
	public Texture bumpMap;

	void Awake()
	{
		// Each texture is applied only if set; with neither renderer present nothing changes.
		if (mainTexture)
        {
            if (GetComponent<SpriteRenderer>())
            {
                GetComponent<SpriteRenderer>().material.SetTexture("_MainTex", mainTexture);
            }
            else if (GetComponent<MeshRenderer>())
            {
                GetComponent<MeshRenderer>().material.SetTexture("_MainTex", mainTexture);
            }
        }

        if (bumpMap)
        {
            if (GetComponent<SpriteRenderer>())
            {
                GetComponent<SpriteRenderer>().material.SetTexture("_BumpMap", bumpMap);
            }
            else if (GetComponent<MeshRenderer>())
            {
                GetComponent<MeshRenderer>().material.SetTexture("_BumpMap", bumpMap);
            }
        }
	}
}
