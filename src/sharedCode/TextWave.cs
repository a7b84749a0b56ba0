/*
 * Bends a TextMeshPro UI label along VertexCurve by shifting each visible character's quad
 * vertically according to its horizontal position. DoTextWave rebuilds the text mesh, copies its
 * vertices, offsets them and pushes the copy to the canvas renderer. It is called from Start,
 * OnEnable and OnValidate but does nothing until Start has run. When FullWidthTransform is set,
 * the curve spans 80% of that rect instead of the text's own width.
 */
using UnityEngine;
using TMPro;

public class TextWave : MonoBehaviour {

	private TMPro.TextMeshProUGUI m_TextMeshProUGUI;
	private TMPro.TMP_TextInfo m_textInfo;

	public RectTransform FullWidthTransform;
	
	/// <summary>
	/// The default curve is 0.66 at both ends and 0 in the middle, so end characters ride higher
	/// than central ones.
	/// </summary>
	public AnimationCurve VertexCurve = new AnimationCurve(new Keyframe(0, 0.66f, 0, -90 * Mathf.Deg2Rad), new Keyframe(0.5f, 0), new Keyframe(1, 0.66f, 90 * Mathf.Deg2Rad, 0));
	
	[SerializeField]
	private float m_curveScale = 0.1f;
	
	private bool m_started = false;
	

	private UIVertex[] m_originalUiVertices = null;
	void Awake()
	{
		m_TextMeshProUGUI = GetComponent<TextMeshProUGUI>();
	}
	
	void Start () {
		m_started = true;
		
		DoTextWave();
	}
	void OnEnable()
	{
		DoTextWave();
	}
	
	void OnValidate()
	{
		DoTextWave();
	}
	
	void DoTextWave()
	{
		if(!m_started)
		return;
		
		// Clamping holds the end values for characters whose position falls outside 0..1, which
		// can happen when the reference rect sets the span.
		VertexCurve.preWrapMode = WrapMode.ClampForever;
		VertexCurve.postWrapMode = WrapMode.ClampForever;
		
		
		
		if(m_TextMeshProUGUI == null)
		return;
		
		
		m_TextMeshProUGUI.ForceMeshUpdate();
		TMPro.TMP_TextInfo textInfo = m_TextMeshProUGUI.textInfo;
		UnityEngine.CanvasRenderer cr = m_TextMeshProUGUI.canvasRenderer;
		
		m_originalUiVertices = textInfo.meshInfo.uiVertices;
			
		UIVertex[] uiVertices =  new UIVertex[m_originalUiVertices.Length];
		// Works on a copy so the mesh's own vertex array keeps the unbent positions.
		System.Array.Copy(m_originalUiVertices, uiVertices, m_originalUiVertices.Length);
		
		
		int charCount = textInfo.characterCount;
		
		if(charCount == 0)
		return;
		 
		// Determine the center point and span of the text.
		float leftMargin = textInfo.characterInfo[0].vertex_TL.position.x;
		float rightMargin = textInfo.characterInfo[charCount - 1].vertex_TR.position.x;
		float textWidth = rightMargin - leftMargin;

        float textHeight = (textInfo.characterInfo[0].topLeft.y - textInfo.characterInfo[0].bottomLeft.y)*m_curveScale;
		
		if(FullWidthTransform != null)
		{
			float percentWid = 0.8f;
			// 80% of the rect width is used with the remaining 20% split evenly as margins, and
			// the span starts at the rect's bottom-left world corner converted into this object's
			// local space.
			textWidth = FullWidthTransform.rect.width;
			float extra = textWidth * (1.0f - percentWid) * 0.5f;
			textWidth *= percentWid;
			
			Vector3[] worldCorners = new Vector3[4];
			FullWidthTransform.GetWorldCorners(worldCorners);
			Vector3 localStart = this.transform.worldToLocalMatrix.MultiplyPoint(worldCorners[0]);
			
			leftMargin = localStart.x + extra;
			
			//if reference rect has height use that
			textHeight = FullWidthTransform.rect.height * m_curveScale;
		}
		
		// modify vertes
		for (int i = 0; i < charCount; i++)
		{	
		    if (!textInfo.characterInfo[i].isVisible)
               continue; 	
			
			int vertexIndex = textInfo.characterInfo[i].vertexIndex;
			float x0 = (textInfo.characterInfo[i].vertex_TL.position.x + textInfo.characterInfo[i].vertex_TR.position.x) * 0.5f - leftMargin;				
			
			// The offset is the curve value times the height, lowered by 10% of the height; for
			// example, a glyph 50 tall with scale 0.1 gives height 5, so -0.5 at the centre and
			// 0.66*5-0.5=2.8 at the ends.
			float yOff = VertexCurve.Evaluate(x0 / textWidth) * textHeight - (textHeight * 0.1f);
			
			// Each character quad has four vertices starting at vertexIndex, and all four get the
			// same offset so the glyph moves without distorting.
			uiVertices[vertexIndex + 0].position = new Vector3(uiVertices[vertexIndex + 0].position.x, 
			uiVertices[vertexIndex + 0].position.y + yOff, 
			uiVertices[vertexIndex + 0].position.z);
			
			uiVertices[vertexIndex + 1].position = new Vector3(uiVertices[vertexIndex + 1].position.x, 
			uiVertices[vertexIndex + 1].position.y + yOff, 
			uiVertices[vertexIndex + 1].position.z);
			
			uiVertices[vertexIndex + 2].position = new Vector3(uiVertices[vertexIndex + 2].position.x, 
			uiVertices[vertexIndex + 2].position.y + yOff, 
			uiVertices[vertexIndex + 2].position.z);
			
			uiVertices[vertexIndex + 3].position = new Vector3(uiVertices[vertexIndex + 3].position.x, 
			uiVertices[vertexIndex + 3].position.y + yOff, 
			uiVertices[vertexIndex + 3].position.z);
			
		}
		
		cr.SetVertices(uiVertices, uiVertices.Length);
	}
}
