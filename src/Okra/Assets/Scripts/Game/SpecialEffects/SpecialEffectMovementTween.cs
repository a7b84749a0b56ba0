using UnityEngine;

/// <summary>
/// Basic movement tween to add control over special effects like fireball, to get them to
/// stretch and roll and squash (offhand stuff) between the two different units.
/// This gives much more control than a basic movement tween, since the support for
/// matching yourself to the host/target (within stretch tween) provides and element of
/// control over the "hit0 time" aka the impact point, in teh special effect based on what
/// the host/target transform points are.  For example take fireball, the stretch'd scale Y is
/// equal to the distance between the host/target.
/// </summary>
public class SpecialEffectMovementTween : MonoBehaviour 
{
    [SerializeField] protected Transform m_movementTransform;

    /// <summary>
    /// With the defaults AB 1 and BC 0, the transform sits at B.
    /// </summary>
    [SerializeField][HideInInspector] protected float m_animatableMovementTweenAB = 1f;
    /// <summary>
    /// Blends from the A-B point toward C. Example: AB 0.5 and BC 0.5 give the point halfway
    /// between the A-B midpoint and C.
    /// </summary>
    [SerializeField][HideInInspector] protected float m_animatableMovementTweenBC = 0f;


    protected Vector3 m_positionA;
    protected Vector3 m_positionB;
    protected Vector3 m_positionC;

    // Public:
    public void SetABC(Vector3 a, Vector3 b, Vector3 c)
    {
        m_positionA = a;
        m_positionB = b;
        m_positionC = c;
    }

    private void LateUpdate()
    {
        if (m_movementTransform != null)
        {
            Vector3 posAB = MathUtil.LerpVectorNoClamp(m_positionA, m_positionB, m_animatableMovementTweenAB);
            Vector3 posABC = MathUtil.LerpVectorNoClamp(posAB, m_positionC, m_animatableMovementTweenBC);
            m_movementTransform.position = posABC;
        }
    }
}
