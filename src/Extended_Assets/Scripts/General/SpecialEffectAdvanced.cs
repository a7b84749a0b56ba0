/*
 * Plays a board effect between a host card and a target card and drives its parts each frame.
 * LoadFromData reads unit ids and tiles from a dictionary and computes start and end values for
 * movement, facing and stretch. LateUpdate then blends each pair by an animated 0-to-1 field. It
 * can also bind a tween controller on each card ("voodoo doll") so the card moves with the effect.
 * finishEffect always runs the nearly-finished step first, which releases those tweens, and
 * Cleanup drops every reference and subscriber.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpecialEffectAdvanced : MonoBehaviour
{
    public event SpecialEffectAdvanced.SpecialEffectDelegate OnEffectNearlyFinished;

    public event SpecialEffectAdvanced.SpecialEffectDelegate OnEffectFinished;

    public event SpecialEffectAdvanced.SpecialEffectEventDelegate OnEffectEvent;

    /// <summary>
    /// Must be set before LoadFromData or any PositionOverCard call, since both read the game board
    /// through it; Cleanup sets it back to null.
    /// </summary>
    public SimulationMaster SimulationMaster
    {
        get
        {
            return m_simulationMaster;
        }

        set
        {
            m_simulationMaster = value;
        }
    }

    public string SourcePrefabPath
    {
        get
        {
            return m_sourcePrefabPath;
        }

        set
        {
            m_sourcePrefabPath = value;
        }
    }

    /// <summary>
    /// Reading Renderer.materials in Unity hands back per-renderer copies, so assigning them back
    /// keeps changes to these renderers off the shared materials.
    /// </summary>
    protected virtual void Awake()
    {
        // Fix materials - certain parts in SimulationMaster needs to be instantiated to not derail
        if (m_instantiateMaterials != null)
        {
            foreach (var renderer in m_instantiateMaterials)
            {
                renderer.materials = renderer.materials;
            }
        }
    }

    /// <summary>
    /// Resets the per-run flags on an instance that is being reused, so the nearly-finished step
    /// can fire again and rotation starts unrotated.
    /// </summary>
    public virtual void Reconstruct()
    {
        // Added due to recycling
        m_calledNearlyDone = false;
        m_isRotated = false;
    }

    /// <summary>
    /// Keys "host" and "target" hold unit ids. "hostTile" and "targetTile" are used only if they
    /// hold a Vector2i and the matching card was found. A tile sits on board 0 for player units and
    /// on EnemyBoardIndex otherwise. Missing keys leave a card null, and each feature below that
    /// needs that card is skipped.
    /// </summary>
    public virtual void LoadFromData(Dictionary<string, object> data)
    {
        var localGameBoard = m_simulationMaster.GameBoard;
        UnitCard hostUnitCard = null;
        UnitCard targetUnitCard = null;
        var hostTileLocalPos = Vector3.zero;
        var targetTileLocalPos = Vector3.zero;
        uint uintValue;
        if (JSONUtil.TryGetUintFromJSON(data, "host", out uintValue))
        {
            hostUnitCard = localGameBoard.GetUnitCard(uintValue);
        }

        if (JSONUtil.TryGetUintFromJSON(data, "target", out uintValue))
        {
            targetUnitCard = localGameBoard.GetUnitCard(uintValue);
        }

        object locationValue;
        if (data.TryGetValue("hostTile", out locationValue) &&
            locationValue is Vector2i)
        {
            var tilePos = (Vector2i)locationValue;
            if (hostUnitCard != null)
            {
                hostTileLocalPos =
                    localGameBoard.GetLocalPositionForTile(
                        hostUnitCard.IsPlayerUnit ? 0 : localGameBoard.EnemyBoardIndex, tilePos);
            }
            else
            {
                Debug.LogError("Cannot use hostTile without an actual host card");
            }
        }

        if (data.TryGetValue("targetTile", out locationValue) &&
            locationValue is Vector2i)
        {
            var tilePos = (Vector2i)locationValue;
            if (targetUnitCard != null)
            {
                targetTileLocalPos =
                    localGameBoard.GetLocalPositionForTile(
                        targetUnitCard.IsPlayerUnit ? 0 : localGameBoard.EnemyBoardIndex, tilePos);
            }
            else
            {
                Debug.LogError("Cannot use targetTile without an actual target card");
            }
        }

        // Fallback on doll positions if no tiles are specified. The effect may still not want to use them
        var hostCallbackWorldPos = hostTileLocalPos;
        // A tile that resolves to exactly Vector3.zero counts as no tile, so the card's own local
        // position is used instead.
        if (hostCallbackWorldPos == Vector3.zero && hostUnitCard != null)
        {
            hostCallbackWorldPos = hostUnitCard.transform.localPosition;
        }

        var targetCallbackWorldPos = targetTileLocalPos;
        if (targetCallbackWorldPos == Vector3.zero && targetUnitCard != null)
        {
            targetCallbackWorldPos = targetUnitCard.transform.localPosition;
        }

        // Configure voodoo dolls
        if ((m_voodooDollTransform != null) && (hostUnitCard != null))
        {
            SetupHostVoodooDoll(hostUnitCard);
        }

        if ((m_targetVoodooDollTransform != null) && (targetUnitCard != null))
        {
            SetupTargetVoodooDoll(targetUnitCard);
        }

        // Check rotation
        if (m_autoRotate && (hostUnitCard != null))
        {
            if (!hostUnitCard.IsPlayerUnit)
            {
                SetRotated(true);
            }
        }

        // Movement
        if (m_movementTransform != null)
        {
            // Both ends are pushed to the same z layer (-0.2), so only x and y decide the path.
            var startWorldPos = localGameBoard.MoveLocalPointToZLayer(hostCallbackWorldPos, -0.2f);
            var endWorldPos = localGameBoard.MoveLocalPointToZLayer(targetCallbackWorldPos, -0.2f);
            SetupMovement(startWorldPos, endWorldPos);
        }

        // Rotation
        if (m_faceTargetTransform != null)
        {
            // Get direction vector
            var delta = targetCallbackWorldPos - hostCallbackWorldPos;
            // A host and target at the same point give no direction, so the previous facing values
            // are kept.
            if (delta.sqrMagnitude > 0)
            {
                float baseValue = 0f;
                // The angle is measured from the +Y axis, turning counterclockwise. For example,
                // delta (0,1) gives 0, and delta (1,0) gives Atan2(-1,0) = -PI/2, which is -90
                // degrees and points local up toward +X.
                var targetValue = Mathf.Atan2(-delta.x, delta.y);

                // Compensate for entire object rotation when factoring in countered rotation values
                if (m_isRotated)
                {
                    baseValue += Mathf.PI;
                    targetValue += Mathf.PI;
                }

                m_lookAtStartRadians = baseValue;
                m_lookAtEndRadians = targetValue;
            }
        }

        // Stretch logic
        if (m_stretchTransform != null)
        {
            // Check how long stretch is, and how long the stretch is scale can allow for
            var delta = targetCallbackWorldPos - hostCallbackWorldPos;
            var stretchLength = delta.magnitude;

            m_stretchStartLocal = new Vector3(1f, 1f, 1f);
            // Only local Y is stretched. For example, baseline 2 and a distance of 5 give a Y
            // scale of 2.5. A baseline of zero or less leaves the scale at 1.
            m_stretchEndLocal = new Vector3(
                1f,
                m_stretchBaseline > 0 ? (stretchLength / m_stretchBaseline) : 1f,
                1f
            );
        }
    }

    /// <summary>
    /// Creates a tween controller on the card and keeps it until ReleaseHostTween. Calling this
    /// again replaces the stored controller without releasing the old one.
    /// </summary>
    public void SetupHostVoodooDoll(UnitCard bindee)
    {
        m_voodooDollBindee = bindee.transform;
        m_voodooDollTween = bindee.CreateTweenController();
        m_voodooDollTween.CounterRotate = Quaternion.Euler(0, 0, m_isRotated ? 180 : 0);
    }

    public void SetupTargetVoodooDoll(UnitCard bindee)
    {
        m_targetVoodooDollBindee = bindee.transform;
        m_targetVoodooDollTween = bindee.CreateTweenController();
        m_targetVoodooDollTween.CounterRotate = Quaternion.Euler(0, 0, m_isRotated ? 180 : 0);
    }

    public void SetRotated(bool rotated)
    {
        m_isRotated = rotated;
        transform.localRotation = Quaternion.Euler(0, 0, rotated ? 180 : 0);

        var countRotation = Quaternion.Euler(0, 0, rotated ? 180 : 0);
        if (m_voodooDollTween != null)
        {
            m_voodooDollTween.CounterRotate = countRotation;
        }

        if (m_targetVoodooDollTween != null)
        {
            m_targetVoodooDollTween.CounterRotate = countRotation;
        }
    }

    public void SetupMovement(Vector3 startWorld, Vector3 endWorld)
    {
        // Movement axis
        var axis = endWorld - startWorld;

        // Parameters
        m_movementStartWorld = startWorld;
        // Pulls the end point back toward the start by m_distanceFromEnd. For example, start
        // (0,0,0), end (10,0,0) and distance 2 give an end of (8,0,0). If start equals end, the
        // normalized axis is zero and the end stays put.
        m_movementEndWorld = endWorld - (axis.normalized * m_distanceFromEnd);
    }

    /// <summary>
    /// Unity runs LateUpdate after the frame's animation is evaluated, so the animated fields read
    /// here are that frame's values.
    /// </summary>
    protected virtual void LateUpdate()
    {
        UpdateTweens();
    }

    private void UpdateTweens()
    {
        // Movement
        if (m_movementTransform != null)
        {
            var movePos = MathUtil.LerpVectorNoClamp(
                m_movementStartWorld,
                m_movementEndWorld,
                m_animatableMovementTween
            );
            m_movementTransform.position = movePos;
        }

        // Rotation
        if (m_faceTargetTransform != null)
        {
            // Plain linear blend: a tween of 0 gives the start angle and 1 gives the end angle. It
            // is converted to degrees for Quaternion.Euler.
            var tween = m_animatableLookAtTween;
            var lookAtRadians =
                (m_lookAtEndRadians * tween) +
                (m_lookAtStartRadians * (1f - tween));
            m_faceTargetTransform.localRotation = Quaternion.Euler(
                0, 0, (lookAtRadians * Mathf.Rad2Deg)
            );
        }

        // Stretch
        if (m_stretchTransform != null)
        {
            var stretchScale = MathUtil.LerpVectorNoClamp(
                m_stretchStartLocal,
                m_stretchEndLocal,
                m_animatableStretchTween
            );
            m_stretchTransform.localScale = stretchScale;
        }

        // Voodoo dolls
        if (m_voodooDollTween != null)
        {
            // The doll value is only handed to the controller. The card re-evaluates its tween
            // stack only when the controller still has a host.
            m_voodooDollTween.TweenValue = m_animatableVoodooDollTween;
            if (m_voodooDollTween.Host != null)
            {
                m_voodooDollTween.Host.EvaluateTweenStack();
            }
        }

        if (m_targetVoodooDollTween != null)
        {
            m_targetVoodooDollTween.TweenValue = m_animatableTargetVoodooDollTween;
            if (m_targetVoodooDollTween.Host != null)
            {
                m_targetVoodooDollTween.Host.EvaluateTweenStack();
            }
        }
    }

    /// <summary>
    /// Default layer -0.4 puts the effect in front of the -0.2 layer used for movement paths.
    /// </summary>
    public void PositionOverCard(uint unitId)
    {
        PositionOverCard(unitId, -0.4f);
    }

    public void PositionOverCard(uint unitId, float layer)
    {
        // An id with no matching card leaves the effect where it is. The UnitCard overloads do no
        // null check, so the card must exist.
        var target = m_simulationMaster.GameBoard.GetUnitCard(unitId);
        if (target != null)
        {
            PositionOverCard(target, layer);
        }
    }

    public void PositionOverCard(UnitCard card)
    {
        PositionOverCard(card, -0.4f);
    }

    public void PositionOverCard(UnitCard card, float layer)
    {
        // Reparenting to the board first lets the board-local card position be used directly as
        // localPosition.
        transform.parent = m_simulationMaster.GameBoard.transform;
        transform.localPosition = m_simulationMaster.GameBoard.MoveLocalPointToZLayer(
            card.transform.localPosition,
            layer
        );
    }

    protected virtual void OnEffectEventAnimationCB(string eventName)
    {
        if (OnEffectEvent != null)
        {
            OnEffectEvent(eventName);
        }
    }

    /// <summary>
    /// Does nothing once the host tween has been released.
    /// </summary>
    public void TakeControlOfHostTweenAnimationCB()
    {
        if (m_voodooDollTween != null)
        {
            m_voodooDollTween.TakeExclusiveControl();
        }
    }

    public void TakeControlOfTargetTweenAnimationCB()
    {
        if (m_targetVoodooDollTween != null)
        {
            m_targetVoodooDollTween.TakeExclusiveControl();
        }
    }

    public void ReleaseHostTween()
    {
        if (m_voodooDollTween != null)
        {
            m_voodooDollTween.Release();
            // Clearing the field makes repeat calls harmless and stops UpdateTweens from driving
            // the card.
            m_voodooDollTween = null;
        }
    }

    public void ReleaseTargetTween()
    {
        if (m_targetVoodooDollTween != null)
        {
            m_targetVoodooDollTween.Release();
            m_targetVoodooDollTween = null;
        }
    }

    /// <summary>
    /// After this, SimulationMaster must be set again before the effect is loaded or positioned.
    /// </summary>
    public virtual void Cleanup()
    {
        ReleaseHostTween();
        ReleaseTargetTween();

        // Remove references
        m_voodooDollBindee = null;
        m_targetVoodooDollBindee = null;

        // Remove delegates
        OnEffectFinished = null;
        OnEffectNearlyFinished = null;
        OnEffectEvent = null;

        m_simulationMaster = null;
    }

    /// <summary>
    /// Tweens are released before subscribers are told, so they see the cards already free of the
    /// effect.
    /// </summary>
    protected virtual void nearlyFinishEffect()
    {
        ReleaseHostTween();
        ReleaseTargetTween();

        m_calledNearlyDone = true;

        if (OnEffectNearlyFinished != null)
        {
            OnEffectNearlyFinished();
        }
    }

    protected virtual void finishEffect()
    {
        // Guarantees the nearly-finished step and its event come before OnEffectFinished, and run
        // only once per run.
        if (!m_calledNearlyDone)
        {
            nearlyFinishEffect();
        }

        if (OnEffectFinished != null)
        {
            OnEffectFinished();
        }
        Debug.LogError("TODO - reenable factory recycle (uncomment line below)");
    }

    protected SimulationMaster m_simulationMaster;

    protected string m_sourcePrefabPath = string.Empty;

    [SerializeField] protected Transform m_voodooDollTransform;

    [SerializeField] protected Transform m_targetVoodooDollTransform;

    [SerializeField] protected Transform m_faceTargetTransform;

    [SerializeField] protected bool m_autoRotate;

    [SerializeField] protected Transform m_movementTransform;

    /// <summary>
    /// World distance trimmed off the end of the movement path.
    /// </summary>
    [SerializeField] protected float m_distanceFromEnd;

    [SerializeField] protected Transform m_stretchTransform;

    /// <summary>
    /// Distance that counts as an unstretched Y scale of 1.
    /// </summary>
    [SerializeField] protected float m_stretchBaseline = 1f;

    [SerializeField] protected Renderer[] m_instantiateMaterials;

    protected Transform m_voodooDollBindee;

    protected Transform m_targetVoodooDollBindee;

    protected UnitCard.TweenController m_voodooDollTween;

    protected UnitCard.TweenController m_targetVoodooDollTween;

    /// <summary>
    /// The animatable fields default to 1, so with nothing changing them every part sits at its end
    /// value.
    /// </summary>
    [HideInInspector] [SerializeField] protected float m_animatableVoodooDollTween = 1f;

    [HideInInspector] [SerializeField] protected float m_animatableTargetVoodooDollTween = 1f;

    [HideInInspector] [SerializeField] protected float m_animatableMovementTween = 1f;

    protected Vector3 m_movementStartWorld;

    protected Vector3 m_movementEndWorld;

    [SerializeField] [HideInInspector] protected float m_animatableLookAtTween = 1f;

    protected float m_lookAtStartRadians;

    protected float m_lookAtEndRadians;

    [HideInInspector] [SerializeField] protected float m_animatableStretchTween = 1f;

    protected Vector3 m_stretchStartLocal;

    protected Vector3 m_stretchEndLocal;

    protected bool m_isRotated;

    /// <summary>
    /// Set by nearlyFinishEffect and reset by Reconstruct, so finishEffect does not release tweens
    /// or raise the event twice.
    /// </summary>
    protected bool m_calledNearlyDone;

    public delegate void SpecialEffectDelegate();

    public delegate void SpecialEffectEventDelegate(string eventName);
}
