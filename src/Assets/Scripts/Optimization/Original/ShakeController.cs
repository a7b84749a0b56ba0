/*
 * Shakes its own transform in world or local space. Shake stores the current position and starts a
 * coroutine that jumps the transform to count random offsets around it, one per interval, then
 * puts it back. Setting trigger from false to true also starts a shake, and Reset stops it early
 * and restores the position.
 */
using UnityEngine;
using System.Collections;

public class ShakeController : MonoBehaviour 
{
	public bool trigger = false;
	public bool includeZ = false;
	public int count = 6;
	public float interval = 0.1f;
	public float distance = 0.5f;
	public bool worldSpace = true;
	
	private bool m_previousTrigger = false;
	private Vector3 m_originalPosition;
	private bool m_currentlyShaking = false;
	
	// Update is called once per frame
	void Update () 
	{
		// Only a change counts, so a shake starts once per false-to-true edge, not on every frame
		// trigger stays true.
		if( trigger != m_previousTrigger )
		{
			m_previousTrigger = trigger;
			
			if( trigger )
				Shake();
		}
	}
	
	public void Shake()
	{
		// Calls made during a shake are ignored, so the stored origin is never overwritten with an
		// offset position.
		if( !m_currentlyShaking )
		{
			if( worldSpace )
				m_originalPosition = transform.position;
			else
				m_originalPosition = transform.localPosition;
			
			StartCoroutine( "Shaking" );
		}
	}
	
	IEnumerator Shaking()
	{
		m_currentlyShaking = true;
		
		// With the defaults, 6 steps 0.1 s apart give about 0.6 s of shaking, each step up to 0.5
		// off the origin on x and y.
		for( int i = 0; i < count; i++ )
		{
			Vector3 newPosition = m_originalPosition;
			newPosition.x += ( -distance + ( distance * 2 * Random.value ) );
			newPosition.y += ( -distance + ( distance * 2 * Random.value ) );
			
			if( includeZ )
				newPosition.z += ( -distance + ( distance * 2 * Random.value ) );
			
			if( worldSpace )
				transform.position = newPosition;
			else
				transform.localPosition = newPosition;
			
			yield return new WaitForSeconds( interval );
		}
		
		if( worldSpace )
			transform.position = m_originalPosition;
		else
			transform.localPosition = m_originalPosition;
		
		m_currentlyShaking = false;
	}
	
	public void Reset()
	{
		trigger = false;
		m_previousTrigger = false;
		
		if( m_currentlyShaking )
		{
			// The coroutine was started by name, which is what allows it to be stopped by name
			// here.
			StopCoroutine( "Shaking" );
			
			if( worldSpace )
				transform.position = m_originalPosition;
			else
				transform.localPosition = m_originalPosition;
		}
		
		m_currentlyShaking = false;
	}}
