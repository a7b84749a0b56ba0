/*
 * Sets the world rotation to desiredRotation at start and every frame, replacing any other
 * rotation.
 */
using UnityEngine;

public class RotationController : MonoBehaviour 
{
	public Vector3 desiredRotation = Vector3.zero;

    // Use this for initialization
    void Start () 
	{
		transform.eulerAngles = desiredRotation;
	}

	void Update()
	{
		transform.eulerAngles = desiredRotation;
	}
}
