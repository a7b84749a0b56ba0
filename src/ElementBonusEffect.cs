/*
 * Shows a damage-effectiveness popup over a target card. It places itself on the game board above
 * the card's tile, shows the damage type's icon on every sprite renderer, fires the animation for
 * the effectiveness level and tints both text labels with that type's material. Awake fills the
 * labels with localized text and caches the Animator that SetupEffect later triggers.
 */
using UnityEngine;
using TMPro;

public class ElementBonusEffect : SpecialEffectBase
{
    [SerializeField]
    private TextMeshPro m_superEffectiveTextLabel;
    [SerializeField]
    private TextMeshPro m_notEffectiveTextLabel;
    [SerializeField]
    private SpriteRenderer[] m_elementSpriteRenderers;
    [SerializeField]
    private UnitCard.ElementVariations m_iconVariation;
    /// <summary>
    /// Vertical shift in board-local space; SetupEffect flips its sign for cards in row 2.
    /// </summary>
    [SerializeField]
    private float m_effectivenessYOffset = -0.2f;

    [SerializeField]
    private Material m_fireTextMaterial;
    [SerializeField]
    private Material m_waterTextMaterial;
    [SerializeField]
    private Material m_natureTextMaterial;
    [SerializeField]
    private Material m_lightTextMaterial;
    [SerializeField]
    private Material m_darkTextMaterial;

    private Animator m_animator;

    protected override void Awake()
    {
        base.Awake();

        m_animator = GetComponent<Animator>();

        m_superEffectiveTextLabel.text = Localization.Instance.Get("strSuperEffective");
        m_notEffectiveTextLabel.text = Localization.Instance.Get("strNotEffective");
    }

    public override void Reconstruct()
    {
        base.Reconstruct();
    }

    public void SetupEffect(UnitCard targetCard, DamageType damageType, TypeEffectiveness effectiveness)
    {
        // Reparents without keeping the world position, so the local position set below is
        // measured in board space.
        transform.SetParent(m_simulationMaster.GameBoard.transform, false);
        Vector3 tilePosition = m_simulationMaster.GameBoard.GetLocalPositionForTile(targetCard.TilePosition);
        Vector3 zSortedLocalPoint = m_simulationMaster.GameBoard.MoveLocalPointToZLayer(tilePosition, -1.2f);

        // Example: with the default -0.2, a player unit outside row 2 moves down by 0.2; in row 2
        // the offset becomes 0.2 and moves it up. Opponent units get the opposite shift in each
        // case.
        if (targetCard.TilePosition.Position.y == 2)
        {
            m_effectivenessYOffset = -m_effectivenessYOffset;
        }

        if (targetCard.IsPlayerUnit)
        {
            zSortedLocalPoint.y += m_effectivenessYOffset;
        }
        else
        {
            zSortedLocalPoint.y -= m_effectivenessYOffset;
        }

        transform.localPosition = zSortedLocalPoint;

        Sprite elementIcon = m_iconVariation.GetSpriteForType(damageType);

        foreach (SpriteRenderer renderer in m_elementSpriteRenderers)
        {
            renderer.sprite = elementIcon;
        }

        TilePosition position = targetCard.TilePosition;
        // The top row on board 0 uses an upward variant of the not-effective animation, while the
        // top row on any other board uses a downward variant of the super-effective one.
        if (effectiveness == TypeEffectiveness.NotEffective)
        {
            bool isTopCardAndOnPlayersBoard = position.Position.y == 2 && position.boardIndex == 0;
            m_animator.SetTrigger(isTopCardAndOnPlayersBoard ? "PlayNotEffectiveUp" : "PlayNotEffective");
        }
        else if (effectiveness == TypeEffectiveness.SuperEffective)
        {
            bool isTopCardAndOnOpponentBoard = position.Position.y == 2 && position.boardIndex != 0;
            m_animator.SetTrigger(isTopCardAndOnOpponentBoard ? "PlaySuperEffectiveDown" : "PlaySuperEffective");
        }
        else
        {
            m_animator.SetTrigger("PlayNormalEffective");
        }

        // Damage types without a case leave the material null, and that null is assigned to both
        // labels.
        Material material = null;
        switch (damageType)
        {
            case DamageType.Fire:
                material = m_fireTextMaterial;
                break;

            case DamageType.Water:
                material = m_waterTextMaterial;
                break;

            case DamageType.Nature:
                material = m_natureTextMaterial;
                break;

            case DamageType.Light:
                material = m_lightTextMaterial;
                break;

            case DamageType.Dark:
                material = m_darkTextMaterial;
                break;
        }

        m_notEffectiveTextLabel.fontMaterial = material;
        m_superEffectiveTextLabel.fontMaterial = material;
    }
}
