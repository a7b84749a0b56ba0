/*
 * Moves one satellite transform around a center on a randomly tilted circle. The constructor
 * builds a chain of three helper GameObjects: a container at the center with a random tilt, a
 * spinning sphere under it, and a target placed radius units along the sphere's local x. Each
 * UpdateOrbit call spins the sphere from the elapsed time and pulls the satellite toward the
 * moving target. While hasTrail is set, it may also drop a clone of the trail particle system.
 * Cleanup destroys the helpers but not the satellite.
 */
using UnityEngine;

public class EvolveOrbitOriginal
{
	private const float TRAIL_SPAWN_INTERVAL = 0.005f;

	private Transform m_satellite;

    private Transform m_satelliteTarget;
	
	private Transform m_orbitSphereContainer;
	
	private Transform m_orbitSphere;
	
	public float speed = 1f;

	public bool hasTrail = true;

	public bool isOrbiting = true;

	private float m_startTime;
	
	private float m_trailStartTime;
	
	private Vector3 m_startPosition;
	
	/// <summary>
	/// Either -1 or 1, picked at random, so about half the orbits spin the other way.
	/// </summary>
	private float m_direction;
	
	private float m_radius;
	
	private ParticleSystem m_satelliteTrail;
	
	private Color m_satelliteTrailColor;

	private Color m_originalSatelliteTrailColor;
	
	public EvolveOrbitOriginal( Transform satellite, Transform center, float radius, ParticleSystem satelliteTrail, Color satelliteTrailColor )
	{
		m_satellite = satellite;

        m_orbitSphereContainer = new GameObject().transform;

        m_orbitSphere = new GameObject().transform;

        m_satelliteTarget = new GameObject().transform;
		
		m_radius = radius;
		
		m_satelliteTrail = satelliteTrail;
		
		m_satelliteTrailColor = satelliteTrailColor;

		m_originalSatelliteTrailColor = satelliteTrailColor;
		
		m_orbitSphereContainer.position = center.position;
		
		// A random pitch and yaw give each orbit its own plane through the center.
		m_orbitSphereContainer.eulerAngles = new Vector3( Random.value * 360f, Random.value * 360f, 0f );
		
		m_orbitSphere.parent = m_orbitSphereContainer;
		
		m_orbitSphere.localPosition = Vector3.zero;
		
		m_satelliteTarget.parent = m_orbitSphere;
		
		m_satelliteTarget.localPosition = new Vector3( m_radius, 0f, 0f );
		
		m_direction = Random.value < 0.5f ? -1f : 1f;
		
		// The approach in UpdateOrbit interpolates from this fixed start, not from the satellite's
		// current position.
		m_startPosition = m_satellite.position;
		
		m_startTime = Time.time;

		m_trailStartTime = Time.time;
	}

	public bool satelliteVisible
	{
		get { return m_satellite.gameObject.activeSelf; }
		set { m_satellite.gameObject.SetActive( value ); }
	}

	public Color color
	{
		get { return m_satelliteTrailColor; }
		set	{ m_satelliteTrailColor = value; }
	}

	public Color originalColor
	{
		get { return m_originalSatelliteTrailColor; }
	}
	
	public float radius
	{
		get { return m_radius; }
		set
		{ 
			m_radius = value;
		}
	}
	
	public void UpdateOrbit()
	{
		float stateTime = Time.time - m_startTime;
		
		// Reapplying the radius on every call is what makes the radius setter take effect.
		m_satelliteTarget.localPosition = new Vector3( m_radius, 0f, 0f );
		
		if( isOrbiting )
			m_orbitSphere.localEulerAngles = new Vector3( 0f, stateTime * 200f * m_direction * speed, 0f );
		
		// At 0.75 s t is 0.5, so the satellite sits halfway between its start and the target's
		// current position; from 1.5 s on it sticks to the target.
		float t = stateTime / 1.5f;
		
		if( t >= 1f )
		{
			m_satellite.position = m_satelliteTarget.position;
		}
		else
		{
			m_satellite.position = m_startPosition + ( m_satelliteTarget.position - m_startPosition ) * t;
		}

		if( hasTrail && ( Time.time - m_trailStartTime > TRAIL_SPAWN_INTERVAL ) )
		{
			// Each clone is placed at the satellite and tinted with the current color, which
			// callers may change between calls.
			ParticleSystem trailClone = (Object.Instantiate( m_satelliteTrail.gameObject ) as GameObject).GetComponent<ParticleSystem>();
			trailClone.startColor = m_satelliteTrailColor;
			trailClone.transform.position = m_satellite.position;
			m_trailStartTime = Time.time;
		}
	}

	public void Cleanup()
	{
		Object.Destroy( m_orbitSphereContainer.gameObject );
		Object.Destroy( m_orbitSphere.gameObject );
		Object.Destroy( m_satelliteTarget );
	}
}
