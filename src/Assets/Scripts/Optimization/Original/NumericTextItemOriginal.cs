/*
 * Produces one piece of text for a given progress t: either fixed literal text or a number
 * interpolated between a minimum and a maximum.
 */
using System;
using UnityEngine;

[System.Serializable]
public class NumericTextItemOriginal
{
	public enum Type
	{
		Integer,
		Float
	}

	[SerializeField]
	private Type m_type = NumericTextItemOriginal.Type.Integer;
	
	[SerializeField]
	private float m_min = 0f;
	
	[SerializeField]
	private float m_max = 100f;

	private string m_text = string.Empty;

	[HideInInspector]
	public float t;

	public string text
	{
		get
		{
			// A non-empty literal takes priority over the numeric settings. Mathf.Lerp clamps t to
			// 0..1. Integer rounds and groups digits: 0 to 2000 at t 0.5 gives 1000, shown as
			// "1,000" where the culture uses commas.
			if( !string.IsNullOrEmpty( m_text ) )
				return m_text;
			else if( m_type == Type.Float )
				return Mathf.Lerp( m_min, m_max, t ).ToString();
			else if( m_type == Type.Integer )
				return string.Format( "{0:n0}", Mathf.RoundToInt( Mathf.Lerp( m_min, m_max, t ) ) );

			return string.Empty;
		}
	}

	public NumericTextItemOriginal()
	{

	}

	public NumericTextItemOriginal( string textString )
	{
		m_text = textString;
	}

	public NumericTextItemOriginal( float min, float max )
	{
		m_type = Type.Float;
		m_min = min;
		m_max = max;
	}

	public NumericTextItemOriginal( int min, int max )
	{
		m_type = Type.Integer;
		m_min = min;
		m_max = max;
	}

	/// <summary>
	/// Copies every field, so each animator works on its own item.
	/// </summary>
	public NumericTextItemOriginal( NumericTextItemOriginal numericTextItem )
	{
		m_type = numericTextItem.m_type;
		m_min = numericTextItem.m_min;
		m_max = numericTextItem.m_max;
		m_text = numericTextItem.m_text;
		t = numericTextItem.t;
	}

	public string GetText( float t )
	{
		this.t = t;

		return text;
	}
}
