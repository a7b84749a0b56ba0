/*
 * Adds per-frame tweaks to a ParticleSystem on the same object: forcing a start colour, steering
 * particles toward a target over their lifetime, clamping particle position and velocity per axis,
 * and destroying the object once the system has finished. LateUpdate runs these in a fixed order
 * after making sure the component reference and a particle buffer exist. Steering and clamping
 * each read the live particles into the shared m_particles buffer, change them and write them
 * back, so the clamp, which runs second, limits any velocity the steering set.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ExtraParticleBehaviour : MonoBehaviour {

    [System.Serializable]
    public struct FLOAT_RANGE
    {
        public float min;
        public float max;
    }

    private ParticleSystem m_particleSystem;

    /// <summary>
    /// Reused buffer for GetParticles, regrown whenever maxParticles exceeds its length.
    /// </summary>
    private ParticleSystem.Particle[] m_particles;

    public bool setStartColor = false;

    public Color startColor = Color.white;

    public bool autoDestroy = false;

    public bool constrainPositionX = false;
    public bool constrainPositionY = false;
    public bool constrainPositionZ = false;

    public bool constrainVelocityX = false;
    public bool constrainVelocityY = false;
    public bool constrainVelocityZ = false;

    /// <summary>
    /// With an axis enabled and the default 0..0 range, that component is pinned to 0.
    /// </summary>
    public FLOAT_RANGE constrainPositionRangeX = new FLOAT_RANGE { min = 0, max = 0 };
    public FLOAT_RANGE constrainPositionRangeY = new FLOAT_RANGE { min = 0, max = 0 };
    public FLOAT_RANGE constrainPositionRangeZ = new FLOAT_RANGE { min = 0, max = 0 };

    public FLOAT_RANGE constrainVelocityRangeX = new FLOAT_RANGE { min = 0, max = 0 };
    public FLOAT_RANGE constrainVelocityRangeY = new FLOAT_RANGE { min = 0, max = 0 };
    public FLOAT_RANGE constrainVelocityRangeZ = new FLOAT_RANGE { min = 0, max = 0 };

    public enum TRANSFORM_SPACE { Local, World };

    public bool targetPositionOverTime = false;

    public TRANSFORM_SPACE targetPositionSpace = TRANSFORM_SPACE.Local;

    public Vector3 targetPosition = Vector3.zero;

    /// <summary>
    /// Start and end times are fractions of each particle's lifetime, with 0 at birth and 1 at
    /// death.
    /// </summary>
    public float targetPositionVelocityStartTime = 0;

    public float targetPositionVelocity = 5;

    public float targetPositionVelocityEndTime = 1;

    private void InitializeIfNeeded()
    {
        if (m_particleSystem == null)
            m_particleSystem = GetComponent<ParticleSystem>();
        // GetParticles returns no more particles than the array holds, so the buffer must be at
        // least maxParticles long.
        if (m_particles == null || m_particles.Length < m_particleSystem.maxParticles)
            m_particles = new ParticleSystem.Particle[m_particleSystem.maxParticles];
        // Reapplied whenever the system's start colour differs, so any other change to it is
        // undone on the next frame.
        if (startColorNeedsToBeInitialized == true)
            InitializeStartColor();
    }

	private void LateUpdate ()
    {
        InitializeIfNeeded();

        UpdateTargetPosition();

        UpdateConstrainAxis();

        UpdateAutoDestroy();
	}

    /// <summary>
    /// True only when the option is on, the system is known and its start colour differs from
    /// startColor.
    /// </summary>
    private bool startColorNeedsToBeInitialized
    {
        get
        {
            if (setStartColor == true && m_particleSystem != null && startColor != m_particleSystem.startColor)
                return true;
            return false;
        }
    }

    private void InitializeStartColor()
    {
        if (setStartColor == true && m_particleSystem != null)
            m_particleSystem.startColor = startColor;
    }

    private void UpdateAutoDestroy()
    {
        // IsAlive becomes false once the system has stopped emitting and has no live particles
        // left.
        if (autoDestroy == true && m_particleSystem.IsAlive() == false)
            Destroy(gameObject);
    }

    private void UpdateConstrainAxis()
    {
        if (constrainPositionX == true || constrainPositionY == true || constrainPositionZ == true || constrainVelocityX == true || constrainVelocityY == true || constrainVelocityZ == true)
        {
            int numParticlesAlive = m_particleSystem.GetParticles(m_particles);
            if (m_particles != null)
            {
                for (int i = 0; i < numParticlesAlive; i++)
                {
                    Vector3 position = m_particles[i].position;
                    if (constrainPositionX == true)
                        position.x = Mathf.Clamp(position.x, constrainPositionRangeX.min, constrainPositionRangeX.max);
                    if (constrainPositionY == true)
                        position.y = Mathf.Clamp(position.y, constrainPositionRangeY.min, constrainPositionRangeY.max);
                    if (constrainPositionZ == true)
                        position.z = Mathf.Clamp(position.z, constrainPositionRangeZ.min, constrainPositionRangeZ.max);
                    m_particles[i].position = position;

                    Vector3 velocity = m_particles[i].velocity;
                    if (constrainVelocityX == true)
                        velocity.x = Mathf.Clamp(velocity.x, constrainVelocityRangeX.min, constrainVelocityRangeX.max);
                    if (constrainVelocityY == true)
                        velocity.y = Mathf.Clamp(velocity.y, constrainVelocityRangeY.min, constrainVelocityRangeY.max);
                    if (constrainVelocityZ == true)
                        velocity.z = Mathf.Clamp(velocity.z, constrainVelocityRangeZ.min, constrainVelocityRangeZ.max);
                    m_particles[i].velocity = velocity;
                }
                m_particleSystem.SetParticles(m_particles, numParticlesAlive);
            }
        }
    }

    private void UpdateTargetPosition()
    {
        if (targetPositionOverTime == true)
        {
            Vector3 targetPosition = this.targetPosition;
            // World treats the field as a point local to this transform and converts it to world
            // coordinates; Local uses it as written.
            if (targetPositionSpace == TRANSFORM_SPACE.World)
                targetPosition = transform.TransformPoint(targetPosition);

            int numParticlesAlive = m_particleSystem.GetParticles(m_particles);
            if (m_particles != null)
            {
                for (int i = 0; i < numParticlesAlive; i++)
                {
                    // Fraction of life elapsed: a startLifetime of 2 with 1.5 remaining gives
                    // 0.25.
                    float normalizedStart = Mathf.Clamp((m_particles[i].startLifetime - m_particles[i].lifetime) / m_particles[i].startLifetime, 0, 1);

                    if (normalizedStart < targetPositionVelocityStartTime)
                        continue;

                    // With the default end time of 1 this branch never runs, since the value above
                    // is clamped to at most 1.
                    if (normalizedStart > targetPositionVelocityEndTime)
                    {
                        m_particles[i].velocity = (targetPosition - m_particles[i].position).normalized * targetPositionVelocity;
                    }
                    else if (normalizedStart < 0.5f)
                    {
                        // Speed eases toward half its current value: at 0.25, 1-cos(PI/4) is about
                        // 0.29, so this frame's speed is about 0.85 of the last, and the effect
                        // compounds frame after frame.
                        float normalizedDelta = Mathf.Clamp(1 - Mathf.Cos(normalizedStart * Mathf.PI), 0, 1);
                        m_particles[i].velocity = m_particles[i].velocity.normalized * Mathf.Lerp(m_particles[i].velocity.magnitude, m_particles[i].velocity.magnitude * 0.5f, normalizedDelta);
                    }
                    else
                    {
                        // Heads straight at the target, with speed rising from a quarter to full:
                        // at 0.75, sin(PI/4) is about 0.71, so with velocity 5 the speed is 1.25 +
                        // 3.75 * 0.71, about 3.9.
                        float normalizedDelta = Mathf.Clamp(Mathf.Sin((normalizedStart - 0.5f) * Mathf.PI), 0, 1);
                        m_particles[i].velocity = (targetPosition - m_particles[i].position).normalized * Mathf.Lerp(targetPositionVelocity * 0.25f, targetPositionVelocity, normalizedDelta);
                    }
                }
                m_particleSystem.SetParticles(m_particles, numParticlesAlive);
            }
        }
    }
}
