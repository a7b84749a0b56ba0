/*
 * Copies the text of a target object's text component onto this object's own text component every
 * frame. Each side may be TextMesh Pro UI, TextMesh Pro, TextMesh or UI Text. Start looks up both
 * components, and each side records its kind in an enum so that myText and targetText can switch
 * to the matching field. Update copies while both sides are resolved and retries a missing side
 * only while the other side is resolved. When the target becomes null, Update either destroys this
 * object or resets both kinds.
 */
using TMPro;
using UnityEngine;
using Text = UnityEngine.UI.Text;

public class MatchText : MonoBehaviour 
{
	/// <summary>
	/// Which kind of text component was found; None means not found or reset, and it blocks
	/// copying.
	/// </summary>
	enum TextType
	{
		None,
		TextMeshProUGUI,
		TextMeshPro,
		TextMesh,
		Text,
	};

	public GameObject target;
	public bool destroySelfIfTargetIsNull;
	
	TextMeshProUGUI m_textMeshProUGUITarget = null;
	TextMeshPro m_textMeshProTarget = null;
	TextMesh m_textMeshTarget = null;
	Text m_textTarget = null;
	TextType m_textTypeTarget = TextType.None;

	TextMeshProUGUI m_textMeshProUGUI = null;
	TextMeshPro m_textMeshPro = null;
	TextMesh m_textMesh = null;
	Text m_text = null;
	TextType m_textType = TextType.None;
	
	void Start()
	{
		SetUpMyTextComponent();
		SetUpTargetTextComponent();
	}
	
	void Update()
	{
		// Copy only when both sides resolved to a text component.
		if( m_textType != TextType.None && m_textTypeTarget != TextType.None )
		{
			// A destroyed target compares equal to null through Unity's overloaded equality, so a
			// target destroyed after setup also lands in the branches below.
			if( target != null )
			{
				myText = targetText;
			}
			else if( destroySelfIfTargetIsNull )
			{
				Destroy( gameObject );
			}
			else
			{
				// With both kinds back at None, none of Update's branches match, so copying stops
				// on every later frame.
				m_textType = TextType.None;
				m_textTypeTarget = TextType.None;
			}
		}
		else if( m_textType != TextType.None )
		{
			// Own side found but the target had no text component; a component added to the target
			// later is picked up on the next frame.
			SetUpTargetTextComponent();
		}
		else if( m_textTypeTarget != TextType.None )
		{
			SetUpMyTextComponent();
		}
	}

	/// <summary>
	/// Reads or writes the text of this object's component chosen by m_textType; with None the
	/// getter returns an empty string and the setter does nothing.
	/// </summary>
	string myText 
	{
		get
		{
			switch( m_textType )
			{
				case TextType.TextMeshProUGUI: return m_textMeshProUGUI.text;
				case TextType.TextMeshPro: return m_textMeshPro.text;
				case TextType.TextMesh: return m_textMesh.text;
				case TextType.Text: return m_text.text;
			}
			return string.Empty;
		}
		set
		{
			switch( m_textType )
			{
				case TextType.TextMeshProUGUI: m_textMeshProUGUI.text = value; break;
				case TextType.TextMeshPro: m_textMeshPro.text = value; break;
				case TextType.TextMesh: m_textMesh.text = value; break;
				case TextType.Text: m_text.text = value; break;
			}
		}
	}

	/// <summary>
	/// Same dispatch for the target's component, keyed by m_textTypeTarget.
	/// </summary>
	string targetText
	{
		get
		{
			switch( m_textTypeTarget )
			{
				case TextType.TextMeshProUGUI: return m_textMeshProUGUITarget.text;
				case TextType.TextMeshPro: return m_textMeshProTarget.text;
				case TextType.TextMesh: return m_textMeshTarget.text;
				case TextType.Text: return m_textTarget.text;
			}
			return string.Empty;
		}
		set
		{
			switch( m_textTypeTarget )
			{
				case TextType.TextMeshProUGUI: m_textMeshProUGUITarget.text = value; break;
				case TextType.TextMeshPro: m_textMeshProTarget.text = value; break;
				case TextType.TextMesh: m_textMeshTarget.text = value; break;
				case TextType.Text: m_textTarget.text = value; break;
			}
		}
	}
	
	/// <summary>
	/// Takes the first text component on this object in the order TextMeshProUGUI, TextMeshPro,
	/// TextMesh, Text; finding none leaves m_textType unchanged. It only looks when target is set,
	/// so a null target at Start either destroys this object (flag set) or leaves both sides at
	/// None, after which Update never retries.
	/// </summary>
	void SetUpMyTextComponent()
	{
		if( target != null )
		{
			if( GetComponent<TextMeshProUGUI>() != null )
			{
				m_textMeshProUGUI = GetComponent<TextMeshProUGUI>();
				m_textType = TextType.TextMeshProUGUI;
			}
			else if( GetComponent<TextMeshPro>() != null )
			{
				m_textMeshPro = GetComponent<TextMeshPro>();
				m_textType = TextType.TextMeshPro;
			}
			else if( GetComponent<TextMesh>() != null )
			{
				m_textMesh = GetComponent<TextMesh>();
				m_textType = TextType.TextMesh;
			}
			else if( GetComponent<Text>() != null )
			{
				m_text = GetComponent<Text>();
				m_textType = TextType.Text;
			}
		}
		else if( destroySelfIfTargetIsNull )
		{
			Destroy( gameObject );
		}
	}
	
	/// <summary>
	/// Same priority order on the target object; does nothing when target is null, and unlike the
	/// own-side setup it never destroys anything.
	/// </summary>
	void SetUpTargetTextComponent()
	{
		if( target != null )
		{
			if( target.GetComponent<TextMeshProUGUI>() != null )
			{
				m_textMeshProUGUITarget = target.GetComponent<TextMeshProUGUI>();
				m_textTypeTarget = TextType.TextMeshProUGUI;
			}
			else if( target.GetComponent<TextMeshPro>() != null )
			{
				m_textMeshProTarget = target.GetComponent<TextMeshPro>();
				m_textTypeTarget = TextType.TextMeshPro;
			}
			else if( target.GetComponent<TextMesh>() != null )
			{
				m_textMeshTarget = target.GetComponent<TextMesh>();
				m_textTypeTarget = TextType.TextMesh;
			}
			else if( target.GetComponent<Text>() != null )
			{
				m_textTarget = target.GetComponent<Text>();
				m_textTypeTarget = TextType.Text;
			}
		}
	}
}
