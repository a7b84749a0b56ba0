/*
 * Writes offsetX into the x part of this renderer's main texture offset, keeping the y part. The
 * write happens on the first pass and whenever offsetX changes.
 */
using UnityEngine;

public class TextureOffsetController : MonoBehaviour {
	#region Enums
	public enum UPDATE_PHASE {
		Update,
		LateUpdate
	}
	#endregion
	
	#region Constants
	private const string TEXTURE_PROPERTY_NAME = "_MainTex";
	#endregion
	
	#region Properties
	/// <summary>
	/// Fetched lazily on the first pass of HandleUpdate.
	/// </summary>
	private Renderer m_renderer;
	
	public float offsetX = 0.0f;
	private float m_previousOffsetX = 0.0f;
	
	private bool m_firstPass = true;
	#endregion
	
	#region Editor Properties
	[SerializeField] private UPDATE_PHASE m_phase = UPDATE_PHASE.LateUpdate;
	#endregion
	
	#region MonoBehavior Functions
    void Update() {
		if (m_phase == UPDATE_PHASE.Update) {
			HandleUpdate();
		}
	}

    void LateUpdate() {
    	if (m_phase == UPDATE_PHASE.LateUpdate) {
			HandleUpdate();
		}
	}
	
	void HandleUpdate() {
		// The frame that fetches the renderer applies nothing. The first offset is written on the
		// next frame, when m_firstPass forces it.
		if (m_renderer == null) {
			m_renderer = GetComponent<Renderer>();
		}
		else if (m_firstPass || !Mathf.Approximately(offsetX, m_previousOffsetX)) {
	    	if (m_renderer.material != null) {
	        	// The current y is read from mainTextureOffset and written back with the new x
	        	// under _MainTex.
	        	Vector2 offset = m_renderer.material.mainTextureOffset;
	        	m_renderer.material.SetTextureOffset(TEXTURE_PROPERTY_NAME, new Vector2(offsetX, offset.y));
	    	}
	    	
	    	m_previousOffsetX = offsetX;
	    	m_firstPass = false;
	    }
	}
	#endregion
}
