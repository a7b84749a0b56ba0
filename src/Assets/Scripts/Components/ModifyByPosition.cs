/*
 * Drives this object's scale, rotation and renderer colour from its world position along chosen
 * axes. For each property, GetT maps one coordinate linearly so that axisMin gives 0 and axisMax
 * gives 1. The property then blends its min and max values by that fraction. Scale and rotation
 * are applied on top of the values captured in Start.
 */
using UnityEngine;

public class ModifyByPosition : MonoBehaviour 
{
	
	public enum Axis
	{
		X,
		Y,
		Z
	};
	
	public Axis scaleAxis = Axis.Z;
	public float scaleAxisMin = -1.0f;
	public float scaleAxisMax = 1.0f;
	public float minScale = 1.0f;
	public float maxScale = 1.0f;
	
	public Axis rotationAxis = Axis.Z;
	public float rotationAxisMin = -1.0f;
	public float rotationAxisMax = 1.0f;
	public Vector3 minRotation = Vector3.zero;
	public Vector3 maxRotation = Vector3.zero;
	
	public Axis colorAxis = Axis.Z;
	public float colorAxisMin = -1.0f;
	public float colorAxisMax = 1.0f;
	public Color minColor = Color.clear;
	public Color maxColor = Color.clear;

	Vector3 _originalScale;
	Vector3 _originalRotation;
	
	void Start()
	{
		_originalScale = transform.localScale;
		_originalRotation = transform.eulerAngles;
	}
	
	void Update()
	{
		float t = GetT( scaleAxis, scaleAxisMin, scaleAxisMax );
		// Mathf.Lerp clamps t to 0..1, so outside the range the scale stays at minScale or
		// maxScale times the original; e.g. z = 0 with range -1..1 gives t = 0.5.
		transform.localScale = _originalScale * Mathf.Lerp( minScale, maxScale, t );
		
		// only set rotation if we're not using AlwaysFaceCamera
		if( GetComponent<AlwaysFaceCamera>() == null )
		{
			transform.eulerAngles = ( _originalRotation + desiredRotation );
		}

		if( GetComponent<Renderer>() )
		{
			t = GetT( colorAxis, colorAxisMin, colorAxisMax );
			// Color.Lerp also clamps t, so the colour stops at minColor or maxColor outside the
			// range.
			renderer.material.SetColor( "_Color", Color.Lerp( minColor, maxColor, t ) );
		}
	}

	/// <summary>
	/// Unlike scale and colour, this blend is not clamped, so positions outside
	/// rotationAxisMin..rotationAxisMax extrapolate past minRotation or maxRotation.
	/// </summary>
	public Vector3 desiredRotation
	{
		get
		{
			float t = GetT( rotationAxis, rotationAxisMin, rotationAxisMax );
			return( minRotation + ( maxRotation - minRotation ) * t );
		}
	}
	
	/// <summary>
	/// Returns (coordinate - axisMin) / (axisMax - axisMin) for the world position, unclamped; e.g.
	/// x = 0.5 with -1..1 gives 0.75. axisMax must differ from axisMin.
	/// </summary>
	float GetT( Axis axis, float axisMin, float axisMax )
	{
		if( axis == Axis.X )
		{
			return( ( transform.position.x - axisMin ) / ( axisMax - axisMin ) );
		}
		else if( axis == Axis.Y )
		{
			return( ( transform.position.y - axisMin ) / ( axisMax - axisMin ) );
		}
		else // Z axis
		{
			return( ( transform.position.z - axisMin ) / ( axisMax - axisMin ) );
		}
	}
}
