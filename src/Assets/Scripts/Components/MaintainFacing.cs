/*
 * Resets the object's forward direction every frame to the one it had when it started.
 */
using UnityEngine;

public class MaintainFacing : MonoBehaviour 
{
	Vector3 m_lookAt;
	
	void Start()
	{
		m_lookAt = transform.forward;
	}
	
	void Update()
	{
		transform.forward = m_lookAt;
	}

}
