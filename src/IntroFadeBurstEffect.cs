using UnityEngine;

/// <summary>
/// Special effect on Intro: A burst or particles from the center of the screen
/// </summary>
public class IntroFadeBurstEffect : SpecialEffectBase
{
    [SerializeField]
    private GameObject m_particlePrefab;
    [SerializeField]
    private Transform m_particleParent;

    /// <summary>
    /// Play the particle burst
    /// </summary>
    public void StartEffect()
    {
        GetComponent<Animator>().SetTrigger("Start");
    }

    /// <summary>
    /// Spawn a particle burst
    /// </summary>
    public void SpawnParticleAnimationCB()
    {
        // With no prefab assigned, nothing spawns.
        if (m_particlePrefab != null)
        {
            var particleAnimation = GameUtil.InstantiateScale(m_particlePrefab);
            // Setting parent keeps world position, so localPosition is zeroed to place the burst
            // at m_particleParent's origin.
            particleAnimation.transform.parent = m_particleParent;
            particleAnimation.transform.localPosition = Vector3.zero;
        }
    }
}
