/*
 * Plays a burst of rays from its transform and removes them afterwards. Start creates a random
 * number of HitEffectRay objects from the configured ranges. Update advances every ray that is not
 * yet Complete; once none are left, it kills them all and, if configured, destroys its own
 * GameObject. Create builds one at a position from code and fills its fields before Start runs.
 */
using UnityEngine;

public class HitEffectController : MonoBehaviour 
{
	[SerializeField]
	private Material m_material;

	[SerializeField]
	private int m_minNumberOfRays = 10;
	
	[SerializeField]
	private int m_maxNumberOfRays = 10;

	[SerializeField]
	private float m_minDuration = 0.5f;

	[SerializeField]
	private float m_maxDuration = 0.75f;
	
	[SerializeField]
	private float m_minWidth = .001f;

	[SerializeField]
	private float m_maxWidth = .1f;
	
	[SerializeField]
	private float m_minLength = 1f;

	[SerializeField]
	private float m_maxLength = 3f;
	
	[SerializeField]
	private Color m_startColor;
	
	[SerializeField]
	private Color m_endColor;

	[SerializeField]
	private bool m_is2D = false;

	[SerializeField]
	private bool m_destroyOnComplete = true;

	private HitEffectRay[] m_rays = new HitEffectRay[ 0 ];

	// Use this for initialization
	void Start () 
	{
		// Random.Range on ints excludes the maximum unless it equals the minimum, so 10 and 10
		// give exactly 10 rays and 5 and 8 give 5 to 7. Zero rays leaves Update idle, so the
		// object is never destroyed.
		m_rays = new HitEffectRay[ UnityEngine.Random.Range( m_minNumberOfRays, m_maxNumberOfRays ) ];

		for( int i = 0; i < m_rays.Length; i++ )
			m_rays[i] = new HitEffectRay( transform, m_material, m_startColor, m_endColor, m_is2D, m_minDuration, m_maxDuration, m_minWidth, m_maxWidth, m_minLength, m_maxLength );
	}

	void Update()
	{
		// Wait for the last ray to finish, then destroy
		if( m_rays.Length > 0 )
		{
			// Ends true when at least one ray was still running and was updated this frame. A ray
			// that reaches Complete during that update still counts, so teardown happens on the
			// next frame.
			bool complete = false;
			foreach( HitEffectRay ray in m_rays )
			{
				if( ray.HitEffectRayState != HitEffectRay.State.Complete )
				{
					ray.Update();
					complete = true;
				}
			}

			if( !complete )
			{
				// Each ray is killed and released, and the empty array keeps later frames out of
				// this block.
				for( int i = m_rays.Length-1; i >= 0; i-- )
				{
					m_rays[i].Kill();
					m_rays[i] = null;
				}
				m_rays = new HitEffectRay[ 0 ];

				if( m_destroyOnComplete )
					Destroy( gameObject );
			}
		}
	}

	public static HitEffectController Create( Vector3 position, int minRays, int maxRays, float minDuration, float maxDuration, float minWidth, float maxWidth, float minLength, float maxLength, Material material, Color startColor, Color endColor, bool is2D, bool destroyOnComplete )
	{
		// Start runs later, before the object's first Update, so the fields set below are the ones
		// Start reads.
		HitEffectController hitEffectController = new GameObject().AddComponent<HitEffectController>();
		hitEffectController.m_minNumberOfRays = minRays;
		hitEffectController.m_maxNumberOfRays = maxRays;
		hitEffectController.m_minDuration = minDuration;
		hitEffectController.m_maxDuration = maxDuration;
		hitEffectController.m_minWidth = minWidth;
		hitEffectController.m_maxWidth = maxWidth;
		hitEffectController.m_minLength = minLength;
		hitEffectController.m_maxLength = maxLength;
		hitEffectController.m_material = material;
		hitEffectController.m_startColor = startColor;
		hitEffectController.m_endColor = endColor;
		hitEffectController.m_is2D = is2D;
		hitEffectController.m_destroyOnComplete = destroyOnComplete;
		hitEffectController.transform.position = position;

		return hitEffectController;
	}
}
