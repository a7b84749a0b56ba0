/*
 * Drives two scripted sequences, fusion and level-up, on a unit with an Animator. StartFusion or
 * StartLevelUp disables the Animator, builds one EvolveOrbitOriginal per eligible material
 * transform and enters the first state. Update then runs a state machine: each state's progress t
 * goes from 0 to 1 over stateDuration and feeds eased curves that move the orbits, cloud and unit.
 * Once t reaches 1, StartState picks the next state. The final state of each sequence cleans up
 * the orbits, re-enables the Animator with a trigger and returns to None, where only the separate
 * units shake still runs.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent( typeof( Animator ) )]
public class EvolveTestControllerOriginal : MonoBehaviour
{
	private const float UNITS_SHAKE_INTERVAL = 0.03f;
	private const int UNITS_SHAKE_COUNT = 10;
	private const float UNITS_SHAKE_OFFSET = 0.02f;

	private const float ORBIT_RADIUS = 3.5f;
	private const float ORBIT_COLLAPSE_RADIUS = 1f;

	private const float GET_KNOCKED_INTERVAL = 0.4f;
	private const float GET_KNOCKED_DURATION = 0.4f;
	private const float GET_KNOCKED_AMOUNT = 20f;

	private const float CLOUD_LARGE_SCALE = 7.60904f;
	private const float CLOUD_BULGE_SCALE = 8.3f;

	private const float CARD_COMPLETE_SCALE = 3f;

	[SerializeField]
	private Transform m_mainUnit;

	[SerializeField]
	private Transform m_knockedAround;

	[SerializeField]
	private Transform[] m_evolveMaterials = new Transform[0];

	[SerializeField]
	private Color[] m_evolveMaterialColors = new Color[0];

	[SerializeField]
	private ParticleSystem m_evolveMaterialTrail;

	[SerializeField]
	private Transform m_cloud;

	[SerializeField]
	private Transform[] m_shakeables = new Transform[0];
	
	/// <summary>
	/// Null until StartFusion or StartLevelUp runs; before that m_state is None, and the switch in
	/// Update has no case for None, so the list is never touched.
	/// </summary>
	private List<EvolveOrbitOriginal> m_orbits;

	private enum State
	{
		None,
		FuseGetReady,
		FuseSpin,
		FuseCloudStart,
		FuseCloud,
		FusePreCollapse,
		FuseCloudCollapse,
		FuseVoid,
		FuseBang,
		LevelUpGetReady,
		LevelUpSpin,
		LevelUpPlummet,
		LevelUpEnd
	}

	private State m_state;
	private float m_stateStartTime;

	/// <summary>
	/// -1 means no shake is running. ShakeUnits sets it to 0, and each tick counts up, so 9 ticks
	/// apply random offsets and the tenth tick sets -1 and puts every shakeable back at its zero
	/// local position.
	/// </summary>
	private int m_unitsShakeCount = -1;
	private float m_unitsShakeDuration;
	private float m_unitsShakeStartTime;

	private float m_getKnockedStartTime;
	private Vector3 m_getKnockedStartRotation;
	private Vector3 m_getKnockedOriginalRotation;

	private Vector3 m_cloudStartScale;

	private Vector3 m_mainUnitStartScale;

	/// <summary>
	/// Base seconds divided by the state's speed factor: with SetFuseSpinSpeed(2), FuseSpin lasts 1
	/// s instead of 2. A speed of 0 gives an infinite duration, so t stays 0 and the state never
	/// ends. None and FuseBang return 0 and do not use t.
	/// </summary>
	private float stateDuration
	{
		get
		{
			switch( m_state )
			{
			case State.FuseGetReady: return 0.5f / m_fuseGetReadySpeed;
			case State.FuseSpin: return 2f / m_fuseSpinSpeed;
			case State.FuseCloudStart: return 0.75f / m_fuseCloudStartSpeed;
			case State.FuseCloud: return 1f / m_fuseCloudSpeed;
			case State.FusePreCollapse: return 0.5f / m_fusePreCollapseSpeed;
			case State.FuseCloudCollapse: return 0.1f / m_fuseCollapseSpeed;
			case State.FuseVoid: return 0.1f / m_fuseVoidSpeed;
			case State.LevelUpGetReady: return 0.5f / m_levelUpGetReadySpeed;
			case State.LevelUpSpin: return 0.75f / m_levelUpSpinSpeed;
			case State.LevelUpPlummet: return 0.15f / m_levelUpPlummetSpeed;
			case State.LevelUpEnd: return 1f;
			default: return 0f;
			}
		}
	}

	private float m_fuseGetReadySpeed = 1f;
	private float m_fuseSpinSpeed = 1f;
	private float m_fuseCloudStartSpeed = 1f;
	private float m_fuseCloudSpeed = 1f;
	private float m_fusePreCollapseSpeed = 1f;
	private float m_fuseCollapseSpeed = 1f;
	private float m_fuseVoidSpeed = 1f;
	
	private float m_levelUpGetReadySpeed = 1f;
	private float m_levelUpSpinSpeed = 1f;
	private float m_levelUpPlummetSpeed = 1f;
	
	private void Update()
	{
		// Ticks are at least 0.03 s apart, and each axis gets an offset between -0.02 and 0.02.
		if( m_unitsShakeCount > -1 && ( Time.time - m_unitsShakeStartTime > UNITS_SHAKE_INTERVAL ) )
		{
			m_unitsShakeCount = ( ( m_unitsShakeCount + 1 < UNITS_SHAKE_COUNT ) ? m_unitsShakeCount + 1 : -1 );
			foreach( Transform shakeable in m_shakeables )
				shakeable.localPosition = ( m_unitsShakeCount == -1 ? Vector3.zero : new Vector3( -UNITS_SHAKE_OFFSET + UNITS_SHAKE_OFFSET * Random.value * 2f, -UNITS_SHAKE_OFFSET + UNITS_SHAKE_OFFSET * Random.value * 2f, -UNITS_SHAKE_OFFSET + UNITS_SHAKE_OFFSET * Random.value * 2f ) );
				
			m_unitsShakeStartTime = Time.time;
		}

		// t is not clamped, so in the frame a state ends it can pass 1 and the eased values below
		// go slightly past their end values.
		float stateTime = Time.time - m_stateStartTime;
		float t = stateTime / stateDuration;
		
		// All three run from 0 to 1; at t = 0.5, fastToSlow is about 0.71, slowToFast about 0.29,
		// and fastToSlowToFast, which is (1 − cos tπ)/2, is exactly 0.5.
		float fastToSlow = Mathf.Sin( t * Mathf.PI / 2f );
		float slowToFast = 1f - Mathf.Cos( t * Mathf.PI / 2f );
		float fastToSlowToFast = 1f - ( Mathf.Cos( t * Mathf.PI ) / 2f + 0.5f );
		
		switch( m_state )
		{
		case State.FuseGetReady:
			foreach( EvolveOrbitOriginal orbit in m_orbits )
				orbit.UpdateOrbit();
			
			if( t >= 1f )
			{
				// Starting the knock at the original rotation keeps the first 0.4 s of the spin
				// still before the first random knock.
				m_getKnockedStartRotation = m_getKnockedOriginalRotation;
				m_getKnockedStartTime = Time.time;
				StartState( State.FuseSpin );
			}
			break;
			
		case State.FuseSpin:
			foreach( EvolveOrbitOriginal orbit in m_orbits )
			{
				// Orbit speed ramps from 1 to 2 over the spin.
				orbit.speed = 1f + slowToFast;
				orbit.UpdateOrbit();
			}
			
			// Within 0.4 s of the last knock, the transform eases from the knocked rotation back
			// to the original. After 0.4 s it snaps to a new rotation up to 20 degrees off the
			// original on each axis, and the timer restarts.
			if( Time.time - m_getKnockedStartTime < GET_KNOCKED_DURATION )
			{
				float tGetKnockedStart = Mathf.Sin( ( Time.time - m_getKnockedStartTime ) / GET_KNOCKED_DURATION * Mathf.PI * 0.5f );
				m_knockedAround.localEulerAngles = m_getKnockedStartRotation + ( m_getKnockedOriginalRotation - m_getKnockedStartRotation ) * tGetKnockedStart;
			}
			else if( Time.time - m_getKnockedStartTime < GET_KNOCKED_DURATION )
			{
				m_knockedAround.localEulerAngles = m_getKnockedOriginalRotation;
			}
			else if( Time.time - m_getKnockedStartTime > GET_KNOCKED_DURATION )
			{
				m_getKnockedStartRotation = m_getKnockedOriginalRotation + new Vector3( -GET_KNOCKED_AMOUNT + GET_KNOCKED_AMOUNT * Random.value * 2f, -GET_KNOCKED_AMOUNT + GET_KNOCKED_AMOUNT * Random.value * 2f, -GET_KNOCKED_AMOUNT + GET_KNOCKED_AMOUNT * Random.value * 2f );
				m_knockedAround.localEulerAngles = m_getKnockedStartRotation;
				m_getKnockedStartTime = Time.time;
			}
			
			// The captured cloud and main unit scales are the start values for FuseCloudStart;
			// undoing the knock makes later states begin from the rest rotation.
			if( t >= 1f )
			{
				m_cloud.gameObject.SetActive( true );
				m_cloudStartScale = m_cloud.localScale;
				m_knockedAround.localEulerAngles = m_getKnockedOriginalRotation;
				
				m_mainUnitStartScale = m_mainUnit.localScale;
				
				StartState( State.FuseCloudStart );
			}
			break;
			
		case State.FuseCloudStart:
			foreach( EvolveOrbitOriginal orbit in m_orbits )
			{
				// Speed ramps from 2 to 4 while each trail color fades from the orbit's own color
				// to white.
				orbit.speed = 2f + slowToFast * 2f;
				orbit.color = Color.Lerp( orbit.originalColor, Color.white, slowToFast );
				orbit.UpdateOrbit();
			}
			
			// The cloud grows to the large scale, and the main unit shrinks to 20% of its captured
			// scale, since start + (0.2·start − start)·f equals start·(1 − 0.8f).
			m_cloud.localScale = m_cloudStartScale + ( Vector3.one * CLOUD_LARGE_SCALE - m_cloudStartScale ) * fastToSlowToFast;
			
			m_mainUnit.localScale = m_mainUnitStartScale + ( m_mainUnitStartScale * 0.2f - m_mainUnitStartScale ) * fastToSlowToFast;
			
			// The second material's alpha follows the same curve; with fewer than two materials
			// this is skipped.
			if( m_knockedAround.renderer.materials.Length > 1 )
			{
				Color knockedAroundCol = m_knockedAround.renderer.materials[1].color;
				knockedAroundCol.a = fastToSlowToFast;
				m_knockedAround.renderer.materials[1].color = knockedAroundCol;
			}
			
			if( t >= 1f )
				StartState( State.FuseCloud );
			break;
			
		case State.FuseCloud:
			foreach( EvolveOrbitOriginal orbit in m_orbits )
			{
				// Speed rises linearly from 4 to 6 and the radius eases from 3.5 to 1; satellites
				// are hidden once t reaches 0.8.
				orbit.speed = 4f + t * 2f;
				orbit.radius = Mathf.Lerp( ORBIT_RADIUS, ORBIT_COLLAPSE_RADIUS, fastToSlowToFast );
				orbit.satelliteVisible = ( t < 0.8f );
				orbit.UpdateOrbit();
			}
			
			if( t >= 1f )
			{
				// At the end the main unit is hidden and the second material's alpha is forced to
				// 0.
				m_mainUnit.gameObject.SetActive( false );
				
				if( m_knockedAround.renderer.materials.Length > 1 )
				{
					Color knockedAroundCol = m_knockedAround.renderer.materials[1].color;
					knockedAroundCol.a = 0f;
					m_knockedAround.renderer.materials[1].color = knockedAroundCol;
				}
				
				StartState( State.FusePreCollapse );
			}
			break;
			
		case State.FusePreCollapse:
			// Scales the cloud from the large scale, where FuseCloudStart ended, easing out to the
			// bulge scale.
			m_cloud.localScale = Vector3.one * ( CLOUD_LARGE_SCALE + ( CLOUD_BULGE_SCALE - CLOUD_LARGE_SCALE ) * fastToSlow );
			
			if( t >= 1f )
				StartState( State.FuseCloudCollapse );
			break;
			
		case State.FuseCloudCollapse:
			// Eases in from the bulge scale to 0 over 0.1 s at speed 1; then the cloud is
			// deactivated.
			m_cloud.localScale = Vector3.one * CLOUD_BULGE_SCALE * ( 1f - slowToFast );
			
			if( t >= 1f )
			{
				m_cloud.gameObject.SetActive( false );
				StartState( State.FuseVoid );
			}
			break;
			
		case State.FuseVoid:
			// A pause of 0.1 s at speed 1, with cloud and main unit hidden, before both are
			// reactivated.
			if( t >= 1f )
			{
				m_cloud.gameObject.SetActive( true );
				m_mainUnit.gameObject.SetActive( true );
				
				StartState( State.FuseBang );
			}
			break;
			
		// Lasts a single frame: the orbit helpers are destroyed, the Animator is re-enabled and
		// triggered, and the state returns to None.
		case State.FuseBang:
			foreach( EvolveOrbitOriginal orbit in m_orbits )
				orbit.Cleanup();

			m_orbits.Clear();
				
			GetComponent<Animator>().enabled = true;
			GetComponent<Animator>().SetTrigger( "DoFuseBang" );
			
			StartState( State.None );
			break;
			
		case State.LevelUpGetReady:
			foreach( EvolveOrbitOriginal orbit in m_orbits )
				orbit.UpdateOrbit();
			
			if( t >= 1f )
			{
				m_getKnockedStartRotation = m_getKnockedOriginalRotation;
				m_getKnockedStartTime = Time.time;
				StartState( State.LevelUpSpin );
			}
			break;
			
		case State.LevelUpSpin:
			foreach( EvolveOrbitOriginal orbit in m_orbits )
			{
				// Level-up spin ramps orbit speed from 1 to 3.
				orbit.speed = 1f + slowToFast * 2f;
				orbit.UpdateOrbit();
			}
			
			if( Time.time - m_getKnockedStartTime < GET_KNOCKED_DURATION )
			{
				float tGetKnockedStart = Mathf.Sin( ( Time.time - m_getKnockedStartTime ) / GET_KNOCKED_DURATION * Mathf.PI * 0.5f );
				m_knockedAround.localEulerAngles = m_getKnockedStartRotation + ( m_getKnockedOriginalRotation - m_getKnockedStartRotation ) * tGetKnockedStart;
			}
			else if( Time.time - m_getKnockedStartTime < GET_KNOCKED_DURATION )
			{
				m_knockedAround.localEulerAngles = m_getKnockedOriginalRotation;
			}
			else if( Time.time - m_getKnockedStartTime > GET_KNOCKED_DURATION )
			{
				m_getKnockedStartRotation = m_getKnockedOriginalRotation + new Vector3( -GET_KNOCKED_AMOUNT + GET_KNOCKED_AMOUNT * Random.value * 2f, -GET_KNOCKED_AMOUNT + GET_KNOCKED_AMOUNT * Random.value * 2f, -GET_KNOCKED_AMOUNT + GET_KNOCKED_AMOUNT * Random.value * 2f );
				m_knockedAround.localEulerAngles = m_getKnockedStartRotation;
				m_getKnockedStartTime = Time.time;
			}
			
			if( t >= 1f )
			{
				m_cloud.gameObject.SetActive( true );
				m_cloudStartScale = m_cloud.localScale;
				m_knockedAround.localEulerAngles = m_getKnockedOriginalRotation;
				
				m_mainUnitStartScale = m_mainUnit.localScale;
				
				// With no eligible orbits, the plummet states are skipped.
				if( m_orbits.Count > 0 )
					StartState( State.LevelUpPlummet );
				else
					StartState( State.LevelUpEnd );
			}
			break;
			
		case State.LevelUpPlummet:
			// Only the first orbit in the list plummets: its trail turns on and its radius eases
			// in from 3.5 to 1 over 0.15 s at speed 1, while the others keep circling.
			m_orbits[0].hasTrail = true;
			m_orbits[0].radius = Mathf.Lerp( ORBIT_RADIUS, ORBIT_COLLAPSE_RADIUS, slowToFast );
			
			foreach( EvolveOrbitOriginal orbit in m_orbits )
				orbit.UpdateOrbit();
			
			if( t >= 1f )
			{
				// The finished orbit is hidden and dropped from the list. Re-entering
				// LevelUpPlummet restarts the timer for the next orbit, so three orbits take 0.45
				// s at speed 1.
				m_orbits[0].satelliteVisible = false;
				m_orbits.RemoveAt( 0 );
				
				if( m_orbits.Count > 0 )
					StartState( State.LevelUpPlummet );
				else
					StartState( State.LevelUpEnd );
			}
			break;
			
		case State.LevelUpEnd:
			// Both transitions into LevelUpEnd check that the list is empty, so this loop has
			// nothing left to clean up.
			foreach( EvolveOrbitOriginal orbit in m_orbits )
				orbit.Cleanup();

			m_orbits.Clear();
				
			GetComponent<Animator>().enabled = true;
			GetComponent<Animator>().SetTrigger( "DoLevelUp" );
			GetComponent<Animator>().SetFloat( "LevelUpType", 4 );
			
			StartState( State.None );
			break;
		}
	}
	
	/// <summary>
	/// Starts or restarts the units shake; Update performs the ticks.
	/// </summary>
	public void ShakeUnits()
	{
		m_unitsShakeCount = 0;
		m_unitsShakeStartTime = Time.time;
	}
	
	/// <summary>
	/// Only material transforms with no children, or whose first child is active, get an orbit.
	/// Colors come from m_evolveMaterialColors by index, falling back to white where that array is
	/// shorter. The Animator stays off until FuseBang enables it.
	/// </summary>
	public void StartFusion()
	{
		GetComponent<Animator>().enabled = false;
		
		m_orbits = new List<EvolveOrbitOriginal>();

		for( int i = 0; i < m_evolveMaterials.Length; i++ )
		{
			if( m_evolveMaterials[i].childCount == 0 || m_evolveMaterials[i].GetChild( 0 ).gameObject.activeSelf )
				m_orbits.Add( new EvolveOrbitOriginal( m_evolveMaterials[i], m_mainUnit, ORBIT_RADIUS, m_evolveMaterialTrail, i < m_evolveMaterialColors.Length ? m_evolveMaterialColors[i] : Color.white ) );
		}
		
		// The current rotation becomes the rest pose that every knock eases back to.
		m_getKnockedOriginalRotation = m_knockedAround.localEulerAngles;
		m_getKnockedStartRotation = Vector3.zero;
		m_getKnockedStartTime = Time.time;
		
		StartState( State.FuseGetReady );
	}
	
	/// <summary>
	/// Uses the same orbit selection as StartFusion, but every orbit starts without a trail;
	/// LevelUpPlummet turns the trail on for the orbit that plummets.
	/// </summary>
	public void StartLevelUp()
	{
		GetComponent<Animator>().enabled = false;
		
		m_orbits = new List<EvolveOrbitOriginal>();
		
		for( int i = 0; i < m_evolveMaterials.Length; i++)
		{
			if( m_evolveMaterials[i].childCount == 0 || m_evolveMaterials[i].GetChild(0).gameObject.activeSelf )
			{
				m_orbits.Add( new EvolveOrbitOriginal( m_evolveMaterials[i], m_mainUnit, ORBIT_RADIUS, m_evolveMaterialTrail, i < m_evolveMaterialColors.Length ? m_evolveMaterialColors[i] : Color.white ) );
				m_orbits[ m_orbits.Count - 1].hasTrail = false;
			}
		}
		
		m_getKnockedOriginalRotation = m_knockedAround.localEulerAngles;
		m_getKnockedStartRotation = Vector3.zero;
		m_getKnockedStartTime = Time.time;
		
		StartState( State.LevelUpGetReady );
	}
	
	/// <summary>
	/// Switching state restarts the shared timer, so t for the new state starts at 0.
	/// </summary>
	private void StartState( State state )
	{
		m_state = state;
		m_stateStartTime = Time.time;
	}
	
	/// <summary>
	/// Each speed setter divides one state's base duration in stateDuration; changing it while that
	/// state runs rescales t at once.
	/// </summary>
	public void SetFuseGetReadySpeed( float value )
	{
		m_fuseGetReadySpeed = value;
	}
	
	public void SetFuseSpinSpeed( float value )
	{
		m_fuseSpinSpeed = value;
	}
	
	public void SetFuseCloudStartSpeed( float value )
	{
		m_fuseCloudStartSpeed = value;
	}
	
	public void SetFuseCloudSpeed( float value )
	{
		m_fuseCloudSpeed = value;
	}
	
	public void SetFusePreCollapseSpeed( float value )
	{
		m_fusePreCollapseSpeed = value;
	}
	
	public void SetFuseCollapseSpeed( float value )
	{
		m_fuseCollapseSpeed = value;
	}
	
	public void SetFuseVoidSpeed( float value )
	{
		m_fuseVoidSpeed = value;
	}
	
	
	public void SetLevelUpGetReadySpeed( float value )
	{
		m_levelUpGetReadySpeed = value;
	}
	
	public void SetLevelUpSpinSpeed( float value )
	{
		m_levelUpSpinSpeed = value;
	}
	
	public void SetLevelUpPlummetSpeed( float value )
	{
		m_levelUpPlummetSpeed = value;
	}
	
	/// <summary>
	/// Indices outside the array are ignored; otherwise the shakeable's active state flips.
	/// </summary>
	public void ToggleShakeableVisibility( int index )
	{
		if( index >= 0 && index < m_shakeables.Length )
			m_shakeables[index].gameObject.SetActive( !m_shakeables[index].gameObject.activeSelf );
	}
	
	public void SetAnimationSpeed( float value )
	{
	}
}
