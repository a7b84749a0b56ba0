/*
 * Animation events set the Animator's playback speed to the event's float, to 1, or to
 * storedSpeed; _speed is read once at Start, so later outside speed changes are not seen.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class SetAnimSpeed : MonoBehaviour 
{
	Animator _animator;
	float _speed;

	public float storedSpeed = 1;

    void Start()
	{
		_animator = GetComponent<Animator>();
		_speed = _animator.speed;
	}

	void SetSpeedToFloat( float n )
	{
		if( n != _speed ){
			_animator.speed = n;
		}
		_speed = n;
	}
		
	public void SetSpeed( AnimationEvent e )
	{
		SetSpeedToFloat( e.floatParameter );
	}

	public void ResetSpeed( AnimationEvent e )
	{
		SetSpeedToFloat( 1 );
	}

	public void SetToStoredSpeed( AnimationEvent e )
	{
		SetSpeedToFloat( storedSpeed );
	}
}
