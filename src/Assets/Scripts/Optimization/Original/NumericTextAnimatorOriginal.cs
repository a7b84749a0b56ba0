/*
 * Shows text built from literal pieces and animated numbers, all driven by one value t. Start
 * splits the template at each placeholder into literal items and inserts copies of the configured
 * numeric items in order. PrintText joins every item's text for the current t, and Update reprints
 * only when t has changed.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[RequireComponent( typeof( Text ) )]
public class NumericTextAnimatorOriginal : MonoBehaviour
{
	[SerializeField]
	[TextArea( 3, 10 )]
	private string text = string.Empty;

	[SerializeField]
	private string numericTextPlaceholder = "###";

	[SerializeField]
	private List<NumericTextItemOriginal> m_numericTextItems = new List<NumericTextItemOriginal>();

	[HideInInspector]
	public float t;

	private List<NumericTextItemOriginal> m_textItems = new List<NumericTextItemOriginal>();

	private float m_previousT = 0f;
	private Text m_textComponent;

	// Use this for initialization
	void Start () 
	{
		m_textComponent = GetComponent<Text>();

		while( !string.IsNullOrEmpty( text ) )
		{
			// Example: "Gold: ### / ###" with one numeric item becomes "Gold: ", a copy of that
			// item, and " / ". The second placeholder has no item left, so it prints nothing. Both
			// the template and the configured list are used up here.
			int numericTextStartIndex = text.IndexOf( numericTextPlaceholder );
			if( numericTextStartIndex >= 0 )
			{
				m_textItems.Add( new NumericTextItemOriginal( text.Substring( 0, numericTextStartIndex ) ) );
				if( m_numericTextItems.Count > 0 )
				{
					m_textItems.Add( new NumericTextItemOriginal( m_numericTextItems[ 0 ] ) );
					m_numericTextItems.RemoveAt( 0 );
				}
				text = text.Substring( numericTextStartIndex + numericTextPlaceholder.Length );
			}
			else
			{
				m_textItems.Add( new NumericTextItemOriginal( text ) );
				text = string.Empty;
			}
		}

		PrintText();
	}

	void Update()
	{
		if( t != m_previousT )
			PrintText();
	}

	private void PrintText()
	{
		m_previousT = t;
		
		string textToPrint = string.Empty;
		foreach( NumericTextItemOriginal textItem in m_textItems )
			textToPrint += textItem.GetText( t );
		
		m_textComponent.text = textToPrint;
	}
}
