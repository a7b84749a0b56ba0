using UnityEngine;

// Tentacle latches onto the unit, pulling it away from it's starting location.

public class TentacleGripEffect : SpecialEffectBase
{
    public delegate void TentacleDelegate();
    public event TentacleDelegate OnTentacleSlammedUnit;

    [SerializeField]
    private Transform           m_cardVoodooDoll;       
    [SerializeField]
    private Transform           m_casterVoodooDoll;     
    [SerializeField]
    private Transform           m_tentacleStretch;
    [SerializeField]
    private GameObject          m_slamDownEffect;
    [SerializeField]
    private float[]             m_stretchScales;        // Y scale to use for the tentacle indexed by elevation diff between caster and target
	
    // LERP / animatable fields
    [HideInInspector]
    public float                AnimatableVoodooSocketTween;    // 0..1
    [HideInInspector]
    public float                AnimatableStretchTween;         // 0..1

    // Dynamic rotations
    private Quaternion          m_enemySideCounterRotation; // Extra amount to rotate all cards on one side to compensate for array of VoodooSocket transforms.

    // Cards
    private UnitCard            m_casterUnitCard;       
    private UnitCard            m_targetUnitCard;       
    private Vector3             m_targetUnitStartPosition;      
    private Vector3             m_targetUnitEndPosition;        

    // Internal    
    private Vector3             m_currentTweenPointWorld;
    private Vector3             m_originalCasterPosition;
    private Quaternion          m_originalCasterRotation;
    private Quaternion          m_originalTargetRotationWorld;      // Same as casters actually..

    private Quaternion          m_casterCardSocketRotation;         // Effective local rotation added to caster's vooodoo doll rotation                
    private Quaternion          m_targetCardSocketRotation;

    // Tentacle stretch
    private float               m_stretchStart;
    private float               m_stretchEnd;


    protected override void Awake()
    {
        base.Awake();
        m_enemySideCounterRotation = Quaternion.Euler(0.0f, 0.0f, 180.0f);
    }

    public void SetCardsAndPositions(UnitCard casterUnitCard, UnitCard targetUnitCard, Vector3 targetStartPosition, Vector3 targetEndPosition)
    {
        // GetUnit may return null. Either result being null leaves that card's socket rotation at
        // identity.
        UnitInstance casterUnitInst = m_simulationMaster.BattleSimulation.GetUnit(casterUnitCard.UnitId);
        UnitInstance targetUnitInst = m_simulationMaster.BattleSimulation.GetUnit(targetUnitCard.UnitId);

        m_casterUnitCard = casterUnitCard;
        m_targetUnitCard = targetUnitCard;
        m_targetUnitStartPosition = targetStartPosition;
        m_targetUnitEndPosition = targetEndPosition;

        // The tween begins at the target's start position, turned from board-local into world
        // space, so at a socket tween of 0 the card sits on its start tile.
        m_currentTweenPointWorld = m_simulationMaster.GameBoard.transform.localToWorldMatrix.MultiplyPoint(m_targetUnitStartPosition);
        
        // Cache original transformations.
        m_originalCasterPosition = m_casterUnitCard.transform.localPosition;
        m_originalCasterRotation = m_casterUnitCard.transform.localRotation;
        m_originalTargetRotationWorld = m_targetUnitCard.transform.rotation;        // Assume attacker and target have same
        
        // If units are on enemy team then find the "effective" rotations we want from our voodoo doll
        m_casterCardSocketRotation = Quaternion.identity; 
        m_targetCardSocketRotation = Quaternion.identity; 
        // The rule is asymmetric: the caster is flipped when it is not a player unit, and the
        // target is flipped when it is one.
        if (casterUnitInst != null && !casterUnitInst.IsPlayerUnit)
        {
            m_casterCardSocketRotation = m_enemySideCounterRotation;
        }
        if (targetUnitInst != null && targetUnitInst.IsPlayerUnit)
        {
            m_targetCardSocketRotation = m_enemySideCounterRotation;
        }
    }

    public void SetStretchDiff(int yTileDiffStart, int yTileDiffEnd)
    {
        // Look up value for stretch
        m_stretchStart = 1.0f;
        m_stretchEnd = 1.0f;
        // An elevation difference that is negative or past the table's end falls back to a scale
        // of 1.0. With three entries, a difference of 3 gives 1.0.
        if (yTileDiffStart >= 0 && yTileDiffStart < m_stretchScales.Length)
        {
            m_stretchStart = m_stretchScales[yTileDiffStart];
        }
        if (yTileDiffEnd >= 0 && yTileDiffEnd < m_stretchScales.Length)
        {
            m_stretchEnd = m_stretchScales[yTileDiffEnd];
        }
    }

    /// <summary>
    /// This runs in LateUpdate so that the animated tween fields for this frame are already set
    /// when they are applied.
    /// </summary>
    protected override void LateUpdate()
    {
        base.LateUpdate();

        // Cards - position and rotation
        Vector3 cardPos = Vector3.Lerp(m_currentTweenPointWorld, m_cardVoodooDoll.position, AnimatableVoodooSocketTween);
        // The start rotation is the target's cached world rotation. The end is the doll's rotation
        // plus the socket flip, so at a tween of 1 the card matches the doll.
        Quaternion cardRot = Quaternion.Lerp(m_originalTargetRotationWorld, m_cardVoodooDoll.rotation * m_targetCardSocketRotation, AnimatableVoodooSocketTween);

        m_targetUnitCard.transform.position = cardPos;
        m_targetUnitCard.transform.rotation = cardRot;

        // The caster snaps to its doll every frame, with no blend.
        m_casterUnitCard.transform.position = m_casterVoodooDoll.position;
        m_casterUnitCard.transform.rotation = m_casterVoodooDoll.rotation * m_casterCardSocketRotation;

        // Tentacle stretch
        float y = Mathf.Lerp(m_stretchStart, m_stretchEnd, AnimatableStretchTween);

        if (m_tentacleStretch != null)
        {
            // Only Y is scaled; the X and Z scale stay as they are.
            m_tentacleStretch.localScale = MathUtil.ChangeY(m_tentacleStretch.transform.localScale, y);
        }
    }

    // Tween callback on "startHit"
    private void SetTweenPointToEndAnimationCB()
    {
        // The start of the blend moves to the end tile, so when the socket tween falls back toward
        // 0 the card lands at the end position, not the start.
        m_currentTweenPointWorld = m_simulationMaster.GameBoard.transform.localToWorldMatrix.MultiplyPoint(m_targetUnitEndPosition);
    }

    // Tween callback on "stopKnock"
    private void OnTentacleKnockedAnimationCB()
    {
    }

    // Tween callback on "endHit"
    private void PlaySlamOnTargetAnimationCB()
    {
        // On target...
        if(m_slamDownEffect != null)
        {
            // The slam effect has no parent. It is placed at the target card's world position at
            // the moment of the slam.
            GameObject slamFx = Object.Instantiate(m_slamDownEffect) as GameObject;
            slamFx.transform.position = m_targetUnitCard.transform.position;
        }

        // Trigger event
        if(OnTentacleSlammedUnit != null)
        {
            OnTentacleSlammedUnit();
        }
    }
    public override void Cleanup()
    {
        // Restore transform on cards
        if(m_targetUnitCard != null)
        {
            // The target is left at its end position, not where it started, because the grip
            // relocates it.
            m_targetUnitCard.transform.localPosition    = m_targetUnitEndPosition;  
            m_targetUnitCard.transform.rotation         = m_originalTargetRotationWorld;
        }

        if(m_casterUnitCard != null)
        {
            m_casterUnitCard.transform.localPosition    = m_originalCasterPosition;
            m_casterUnitCard.transform.localRotation    = m_originalCasterRotation;
        }

        m_casterUnitCard                = null;
        m_targetUnitCard                = null;
        // Subscribers are dropped, so handlers attached for this grip are never called after
        // cleanup.
        OnTentacleSlammedUnit           = null;

        base.Cleanup();
    }
}
