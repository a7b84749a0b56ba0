/*
 * Applies one float to a named Animator parameter by its chosen type: Bool treats any nonzero
 * value as true, Int truncates the value, and Trigger sets on nonzero and resets on zero.
 */
using UnityEngine;

[System.Serializable]
public class AnimatorParameterTrigger
{
	public enum ParameterType
	{
		Trigger,
		Bool,
		Float,
		Int
	}

	public string parameterName;
	public ParameterType parameterType;

	public void Activate(Animator animator, float value)
	{
		switch (parameterType)
		{
		case ParameterType.Bool:
			animator.SetBool(parameterName, value != 0f);
			break;
		case ParameterType.Float:
			animator.SetFloat(parameterName, value);
			break;
		case ParameterType.Int:
			animator.SetInteger(parameterName, (int)value);
			break;
		default:
			if (value != 0f)
			{
				animator.SetTrigger(parameterName);
			}
			else
			{
				animator.ResetTrigger(parameterName);
			}
			break;
		}
	}
}
