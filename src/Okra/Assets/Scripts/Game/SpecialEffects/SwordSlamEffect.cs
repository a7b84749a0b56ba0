using UnityEngine;

/// <summary>
/// Sword slam is a special effect used by Paradise's Edge in which the unit card mimics
/// the special effect, instead of vice versa (voodoo dolls) so that shadows and other
/// card-specific elements render instead of being lost in effect world.
/// </summary>
public class SwordSlamEffect : SpecialEffectBase
{
    public event SpecialEffectDelegate OnSlamImpact;

    [SerializeField] private Transform m_cardVoodooDoll;
    private UnitCard m_unitCard;
    private Vector3 m_originalPosition;
    private Quaternion m_originalRotation;

    /// <summary>
    /// Must be called before the first LateUpdate, which reads the card without a null check.
    /// Records the card's local pose so Cleanup can restore it.
    /// </summary>
    public void SetCard(UnitCard card)
    {
        m_unitCard = card;
        m_originalPosition = m_unitCard.transform.localPosition;
        m_originalRotation = m_unitCard.transform.localRotation;
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        // Applied after base.LateUpdate so the card follows the doll pose computed this frame.
        // World values are copied, so the card's local pose drifts from its slot until Cleanup.
        m_unitCard.transform.position = m_cardVoodooDoll.position;
        m_unitCard.transform.rotation = m_cardVoodooDoll.rotation;
    }

    private void OnSlamImpactAnimationCB()
    {
        if (OnSlamImpact != null)
        {
            OnSlamImpact();
        }
    }

    /// <summary>
    /// The card is restored before base.Cleanup, since recycling happens right after.
    /// </summary>
    public override void Cleanup()
    {
        if (m_unitCard != null)
        {
            // Restore the card's original local placement, since the slam drives the card
            // in world space and does not return it to its local position by itself.
            m_unitCard.transform.localPosition = m_originalPosition;
            m_unitCard.transform.localRotation = m_originalRotation;
        }
        m_unitCard = null;

        // Drops subscribers so a reused instance cannot call its previous owner's handlers.
        OnSlamImpact = null;

        base.Cleanup();
    }
}
