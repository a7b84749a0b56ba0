/*
 * Carries the style, description text and result object that SimplePopup.Initialize reads to
 * configure itself. A null Output means button presses report nothing.
 */
using UnityEngine;

public class SimplePopupParameters : StateParameters 
{
	private SimplePopup.Style m_style;
	private string m_descriptionText;
	private SimplePopupOutput m_output;

	public SimplePopupParameters()
		: base()
	{

	}

	public SimplePopup.Style Style
	{
		get
		{
			return m_style;
		}
		set
		{
			m_style = value;
		}
	}

	public string DescriptionText
	{
		get
		{
			return m_descriptionText;
		}
		set
		{
			m_descriptionText = value;
		}
	}

	public SimplePopupOutput Output
	{
		get
		{
			return m_output;
		}
		set
		{
			m_output = value;
		}
	}
}
