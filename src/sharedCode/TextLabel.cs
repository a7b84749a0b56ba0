/*
 * Fits text into a rectangle of m_size world units using a child TextMesh, shrinking the font by
 * binary search until the wrapped text meets the line limit and the height. Property setters only
 * mark the label dirty. LateUpdate redraws when dirty during play and every frame in the editor.
 * UpdateText localizes the string if asked and wraps it with TextWrapper at each candidate size.
 * It writes font size, character size and color to the TextMesh, then sets the text, anchor and
 * position so the text hangs from the box's top edge. Cached last-written values keep unchanged
 * properties from being reassigned.
 */
using UnityEngine;

/// <summary>
/// Renderer for text within a bounding box
/// </summary>
[ExecuteInEditMode]
public class TextLabel : MonoBehaviour
{
    /// <summary>
    /// World units to text-mesh pixels, used to turn a font size into a characterSize.
    /// </summary>
    const float TextMeshPixPerWorld = 10.0f;
    /// <summary>
    /// Line-height multiplier used when estimating the height of the wrapped text.
    /// </summary>
    const float TextMeshLineSpacing = 1.15f;
    
    [SerializeField]    private Vector2 m_size = new Vector2(4.0f, 1.0f);
    [SerializeField]    private string m_text  = string.Empty;
    [SerializeField]	private bool m_localize = false;
    [SerializeField]	private float m_fontSize = 24.0f;
    /// <summary>
    /// Multiplies the font size handed to the TextMesh while characterSize is divided by the same
    /// amount, so the visible size stays put and only the font's pixel size changes.
    /// </summary>
    [SerializeField]	private float m_fontSharpness = 1.0f;
    [SerializeField]	private Color m_color = Color.black;
    [SerializeField]	private TextAlignment m_alignment = TextAlignment.Left;
    [SerializeField]    private int m_maxLines = 0;//< 0 is infinite
    [SerializeField]    private bool m_shrinkToFit = true;
    
	/// <summary>
	/// update state
	/// </summary>
    private TextMesh m_textMesh = null;
    private bool m_dirty = false;
    
    /// <summary>
    /// Last values written to the TextMesh; the starting values are sentinels that match nothing
    /// real, so the first UpdateText writes every property.
    /// </summary>
    private int m_lastKnownTMFontSize = -1;
    private float m_lastKnownTMCharacterSize = -1.0f;
    private Color m_lastKnownColor = new Color(0,0.01123f,0.0534f);
    private string m_lastKnownWrappedText = "&#^#@%!#%";//use senseless unlikely string
	
	/// <summary>
	/// Public Interface
	/// </summary>
    public Vector2 Size
    {
        get
        {
            return m_size;    
        }
        
        set
        {
            m_size = value;
            markDirty();
        }
    }
    
    public string Text
    {
        get
        {
            return m_text;    
        }
        
        set
        {
            m_text = value;
            markDirty();
        }
    }
    
    public bool Localize
    {
        get
        {
            return m_localize;
        }
        
        set
        {
            // Does not mark dirty, so in play mode the change appears only at the next redraw
            // caused by another property.
            m_localize = value;
        }
    }
    
    public float FontSize
    {
        get
        {
            return m_fontSize;    
        }
        
        set
        {
            m_fontSize = value;
            markDirty();
        }
    }
    
    public float FontSharpness
    {
        get
        {
            return m_fontSharpness;    
        }
        
        set
        {
            m_fontSharpness = value;
            markDirty();
        }
    }

    public Color Color
    {
        get
        {
            return m_color;    
        }
        
        set
        {
            m_color = value;
            markDirty();
        }
    }
    
    public TextAlignment Alignment
    {
        get
        {
            return m_alignment;    
        }
        
        set
        {
            m_alignment = value;
            markDirty();
        }
    }
    
    public int MaxLines
    {
        get
        {
            return m_maxLines;    
        }
        
        set
        {
            m_maxLines = value;
            markDirty();
        }
    }
    
    public bool ShrinkToFit
    {
        get
        {
            return m_shrinkToFit;    
        }
        
        set
        {
            m_shrinkToFit = value;
            markDirty();
        }
    }
    
    void Awake()
    {
        // Requires a child named TextMesh carrying a TextMesh component.
        m_textMesh = transform.FindChild("TextMesh").GetComponent<TextMesh>();
        m_dirty = true;
        
        m_lastKnownTMFontSize = -1;
        m_lastKnownTMCharacterSize = -1.0f;
        m_lastKnownColor = new Color(0,0.01123f,0.0534f);
        m_lastKnownWrappedText = "&#^#@%!#%";//use senseless unlikely string
    }
    
    public void UpdateText()
    {
		// not dirty anymore            
        m_dirty = false;

        // Binary search over font size between 1 and m_fontSize; the first try is the full size,
        // and the tolerance is 1% of the range, for example about 0.23 for size 24.
        float candidateFontSize = m_fontSize;
        float lowerBound = 1.0f;
        float upperBound = m_fontSize;

        string newWrappedText = string.Empty;
        int numSearches = 0;
        int maxSearches = 7;
        float tolerance = (upperBound - lowerBound) * 0.01f;
        
        string localizedText = m_text;                                                   
        if (m_localize)
        {
            localizedText = Localization.Instance.Get(m_text);
        }
        while (true)
        {
            numSearches++;
            
            float targetWidth = m_size.x;                        
            float lineWidth = targetWidth * 100f;//< 1/100 scale
            
            float localFontSize = candidateFontSize;

            // Example: candidate 24 with sharpness 1 gives fontSize 24 and characterSize
            // 24/(10*24)=0.1, while sharpness 2 gives fontSize 48 and characterSize 0.05, which is
            // the same visible size.
            float fontSharpness = candidateFontSize * m_fontSharpness;                                 
            int fontSizeInt = (int)(fontSharpness + 0.5f);        
            
            float newCharSize = localFontSize / (TextMeshPixPerWorld * fontSizeInt);
            // Every pass writes its size to the TextMesh, so whichever candidate the loop ends on
            // is the one left applied.
            if (newCharSize != m_lastKnownTMCharacterSize)
            {
                m_textMesh.characterSize = newCharSize;
                m_lastKnownTMCharacterSize = newCharSize;
            }
            
            int newFontSizeInt = (int)fontSizeInt;
            if (newFontSizeInt != m_lastKnownTMFontSize)
            {
                m_textMesh.fontSize = (int)fontSizeInt;
                m_lastKnownTMFontSize = newFontSizeInt;
            }
            
            if (m_lastKnownColor != m_color)
            {
                m_textMesh.color = m_color;
                m_lastKnownColor = m_color;
            }                
            
            
            // Wrapping measures glyphs at fontSizeInt, so the box width is scaled by fontSizeInt /
            // candidate; for example, width 4 becomes 400, and at candidate 24 with fontSizeInt 48
            // the wrap width is 800.
            TextWrapper.Stats stats;
            newWrappedText = TextWrapper.WrapText(localizedText,                                                   
                                                   lineWidth * fontSizeInt / localFontSize, //< scale proportional to text mesh line width
                                                   m_textMesh.font, 
                                                   fontSizeInt, 
                                                   m_textMesh.fontStyle, out stats);
            
            // Missing glyphs leave the label dirty so LateUpdate redraws on a later frame; the
            // flag was cleared at the top, so this sets it again.
            if (stats.MissingChars)
            {
                m_dirty = true;
            }
            
            // After maxSearches passes the loop stops on whatever size the last pass used, which
            // is lowerBound if the seventh pass failed.
            if (numSearches > maxSearches)
            {
                break;
            }
            else if ((m_maxLines > 0) || (m_shrinkToFit))
            {
                // Estimated height is lines times candidate/100 times 1.15 times the mesh's own
                // lineSpacing; for example, 3 lines at 24 with lineSpacing 1 give 0.828 and fit a
                // height of 1.0, while 4 lines give 1.104 and force a shrink.
                float nextIteratedAmount = stats.NumLines * localFontSize / 100f * TextMeshLineSpacing * m_textMesh.lineSpacing;
                if (((m_maxLines > 0) && (stats.NumLines > m_maxLines)) ||
                    ((m_shrinkToFit) && (nextIteratedAmount > m_size.y)))
                {
                    // Too big: the candidate becomes the new upper bound and the midpoint is tried
                    // next, so a failing 24 leads to 12.5. On the last allowed pass it drops to
                    // lowerBound, the largest size known to fit, or 1.
                    if (numSearches < maxSearches)
                    {
                        upperBound = candidateFontSize;
                        candidateFontSize = (lowerBound + upperBound)*0.5f;
                    }
                    else
                    {
                        candidateFontSize = lowerBound;
                    }
                }
                else if ((numSearches < maxSearches) && 
                         (Mathf.Abs(candidateFontSize - upperBound) > tolerance))
                {
                    // Fits but may be smaller than needed: raise the lower bound and try halfway
                    // to the upper, so a fitting 12.5 leads to 18.25. The search stops once within
                    // tolerance of the upper bound, which happens at once when the full size fits
                    // on the first pass.
                    lowerBound = candidateFontSize;
                    candidateFontSize = (lowerBound + upperBound)*0.5f;                                            
                }
                else
                {
                    break;
                }
            }
            else
            {
                // break out if we not auto scaling
                break;
            }
        }
        
        
        // The text is assigned only when the wrapped result changed.
        if (!m_lastKnownWrappedText.Equals(newWrappedText))
        {
            m_textMesh.text = newWrappedText;
            m_lastKnownWrappedText = newWrappedText; 
        }
        m_textMesh.alignment = m_alignment;        
        m_textMesh.anchor = TextAnchor.UpperCenter;
        
        
        Vector3 offset = new Vector3(0.0f, 0.0f, 0.0f);       
        // With a top anchor, the text starts at the box's top edge, half the height above the
        // label's origin, and grows downward; centered text stays at x 0.
        m_textMesh.transform.localPosition = new Vector3(offset.x, 
                                                          offset.y + m_size.y*0.5f, 0.0f);
        
        // justification
        if (m_alignment == TextAlignment.Left)
        {
            // Why doesnt text mesh anchor left alignment?
            m_textMesh.anchor = TextAnchor.UpperLeft;            
            Vector3 tmp = m_textMesh.transform.localPosition;
            // Left and right alignment move the anchor to the matching box edge, half the width
            // from the origin.
            tmp.x = -m_size.x * 0.5f;
            m_textMesh.transform.localPosition = tmp;            
        }
        else if (m_alignment == TextAlignment.Right)
        {
            m_textMesh.anchor = TextAnchor.UpperRight;
            Vector3 tmp = m_textMesh.transform.localPosition;
            tmp.x = m_size.x * 0.5f;
            m_textMesh.transform.localPosition = tmp;            
        }
    }
    
    void Update()
    {
    }
    
    void LateUpdate()
    {
        // In the editor UpdateText runs every frame, because serialized fields edited in the
        // inspector bypass markDirty.
        if (Application.isPlaying)
        {        
            if (m_dirty)
            {
                // Cleared before the call so UpdateText can set it again, for example when glyphs
                // are missing.
                m_dirty = false;                                            
                UpdateText();
            }
        }
        else
        {
            UpdateText();
        }
    }
    
    // editor use only
    void OnDrawGizmos()
    {
        // Outlines the box with corners at plus and minus half the size around the local origin,
        // transformed to world space so rotation and scale show.
        Gizmos.color = Color.green;
        Vector3 offset = new Vector3(0.0f, 0.0f, 0.0f);
        Vector3 p0 = offset + new Vector3(-m_size.x*0.5f, +m_size.y*0.5f, 0.0f);
        Vector3 p1 = offset + new Vector3(+m_size.x*0.5f, +m_size.y*0.5f, 0.0f);
        Vector3 p2 = offset + new Vector3(+m_size.x*0.5f, -m_size.y*0.5f, 0.0f);
        Vector3 p3 = offset + new Vector3(-m_size.x*0.5f, -m_size.y*0.5f, 0.0f);
        
        Vector3 wp0 = (Vector3)transform.localToWorldMatrix.MultiplyPoint(p0);
        Vector3 wp1 = (Vector3)transform.localToWorldMatrix.MultiplyPoint(p1);
        Vector3 wp2 = (Vector3)transform.localToWorldMatrix.MultiplyPoint(p2);
        Vector3 wp3 = (Vector3)transform.localToWorldMatrix.MultiplyPoint(p3);
        
        Gizmos.DrawLine(wp0, wp1);
        Gizmos.DrawLine(wp1, wp2);
        Gizmos.DrawLine(wp2, wp3);
        Gizmos.DrawLine(wp3, wp0);
    }
    
    private void markDirty()
    {
        m_dirty = true;
    }
}
