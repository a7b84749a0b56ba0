/*
 * Keeps one animator parameter as a float and pushes it to the Animator only when it changes,
 * during Update or LateUpdate as m_updatePhase selects; it also keeps a separate list of unique
 * string flags.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Animator))]
public class SetAnimParameter : MonoBehaviour 
{
	public enum ParameterType { Float, Integer, Boolean, Trigger }
	public enum UpdatePhase { Update, LateUpdate }

    [SerializeField]
    UpdatePhase m_updatePhase = UpdatePhase.Update;

	public string parameterName = string.Empty;
	public ParameterType parameterType;
	public float parameterValue;
	float previousValue;	
	List<string> flags = new List<string>();

	void Start()
	{
		// Syncing here means the starting inspector value is never sent.
		previousValue = parameterValue;
	}

    void Update()
    {
        if(m_updatePhase == UpdatePhase.Update)
        {
            HandleUpdate();
        }        
    }

    void LateUpdate()
    {
        if(m_updatePhase == UpdatePhase.LateUpdate)
        {
            HandleUpdate();
        }
    }

    void HandleUpdate()
    {
		// Setting the same value again sends nothing, so to fire a Trigger a second time the value
		// must go through zero first, for example 1, then 0, then 1.
		if(previousValue != parameterValue)
		{
			switch(parameterType)
			{
				case ParameterType.Float : previousValue = parameterValue; GetComponent<Animator>().SetFloat(parameterName,parameterValue); break;
				// Integer values are rounded, so 2.6 is sent as 3, and Boolean values are true for
				// any nonzero value.
				case ParameterType.Integer : previousValue = parameterValue; GetComponent<Animator>().SetInteger(parameterName,Mathf.RoundToInt(parameterValue)); break;
				case ParameterType.Boolean : previousValue = parameterValue; GetComponent<Animator>().SetBool(parameterName,parameterValue == 0 ? false : true); break;
				case ParameterType.Trigger : previousValue = parameterValue; if(parameterValue != 0) { GetComponent<Animator>().SetTrigger(parameterName); } break;
			}
		}
    }

	public void SetBool( bool value )
	{
		SetValue( value ? 1.0f : 0.0f );
	}

	public void SetValue( float value )
	{
		parameterValue = value;
	}

	public bool HasFlag( string s )
	{
		return flags.Contains(s);
	}

	public void AddFlag( string s )
	{
		if(!HasFlag(s))
		{
			flags.Add(s);
		}
	}

	public void RemoveFlag( string s )
	{
		// Removes every copy of the flag, not just the first.
		while(HasFlag(s))
		{
			flags.Remove(s);
		}
	}
}
