using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base class controller for special effects like Fireball.
/// 
/// Special effects should be light weight representations of state change, for example, 
/// don't do things like spawn units - just visual things like weapons, particle effects, and feedback.
/// Key points are to use the exposed functions to set the host/target(s) for the effect, or explicit tile(s) 
/// the effect is directed at. Then use the specialized tween controllers to specify the local points on
/// the host/target (for example: GROUNDED, or TOP) that the effect should work with to provide feedback on
/// what is happening to the card. See the SCP_ExplosionEffect as an example of this. It kicks of the AOE
/// explode effect in an overhead area away from the card(s), and then internally TAKES control of the card
/// tween stack(s)to Dampin and Bounce the card.
/// For Attacking, See SCP_SlashAttackEffect, which performs the effect directly over the card to perfrom 
/// seperate attacking and damaging components.
/// In general never destroy the game objects of these effects, instead they will be kept track of and put in 
/// a recycling bin once bound to a simulation master ui.
/// </summary>
public class SpecialEffectBase : MonoBehaviour 
{
    /// <summary>
    /// This is a function to call when the effect is nearly finished,
    /// which means it should be ok to start any tweening back to
    /// any original state.
    /// </summary>
    public delegate void SpecialEffectDelegate();
    /// <summary>
    /// Raised by nearlyFinishEffect, which finishEffect calls only if it has not already run for
    /// this use. So subscribers hear it once per use, and always before OnEffectFinished. Cleanup
    /// drops all subscribers.
    /// </summary>
    public event SpecialEffectDelegate OnEffectNearlyFinished;

    /// <summary>
    /// This is a function to call when the effect is actually finished.
    /// Generally restart any worldstate at this point, like recycling
    /// the effect object.
    /// </summary>
    public event SpecialEffectDelegate OnEffectFinished;

    /// <summary>
    /// This is a function to call whenever the effect has a non-standard
    /// event it wants to relay.
    /// </summary>
    public delegate void SpecialEffectEventDelegate(string eventName);
    /// <summary>
    /// Raised from OnEffectEventAnimationCB with whatever name the caller passes. Cleanup drops all
    /// subscribers.
    /// </summary>
    public event SpecialEffectEventDelegate OnEffectEvent;

    /// <summary>
    /// Permissions on setting in replay vs. sim.  Should generally try to keep these
    /// the exact same so that it's easy for the two to be aligned if need be.
    /// </summary>
    protected SimulationMaster m_simulationMaster;
    public SimulationMaster SimulationMaster
    {
        get { return m_simulationMaster; }
        set { m_simulationMaster = value; }
    }

    /// <summary>
    /// An effect can directly specifiy that it will spawn on top of the host
    /// instead of spawning analagous to the target.
    /// </summary>
    [SerializeField] protected bool m_spawnDirectlyOnHostCard = false;

    /// <summary>
    /// Voodoo doll functionality to setup the effect to make it
    /// look interacts with the host and target cards directly visually.
    /// The transform used should be a child (childed to parent) of the
    /// host/target cards when set/setup.
    /// </summary>
    [SerializeField] protected Transform m_voodooDollTransform;
    public enum VoodooDollDropOffPoint
    {
        Unchanged,
        TargetTile
    };
    [SerializeField] protected VoodooDollDropOffPoint m_hostVoodooDollDropOff = VoodooDollDropOffPoint.Unchanged;

    [SerializeField] protected Transform m_targetVoodooDollTransform;
    [SerializeField] protected VoodooDollDropOffPoint m_targetVoodooDollDropOff = VoodooDollDropOffPoint.Unchanged;

    /// <summary>
    /// Rotated effects should seperate the rotatable elements to a rotatable child
    /// and offer that transform here instead of the effects transform, (not the host)
    /// to point at the target.
    /// </summary>
    [SerializeField] protected Transform m_faceTargetTransform;

    /// <summary>
    /// Some effects can auto determine whether the player is the host,
    /// defaulting the effect to be rotated if the non-player is the host
    /// thus setting the direction of the effect.
    /// </summary>
    [SerializeField] protected bool m_autoRotate = false;

    /// <summary>
    /// Movement tweens back between two transforms (preferably ones parented under the effect
    /// object) over time to create a movement effect.  Impact is when it reaches the endpoint.
    /// You can also specify a distance from the target to not quite hit it, and instead can
    /// automatically stop at a bit of a distance early.  This can create nicer looking effects
    /// visually and can be better match the "Impact" time for the animation of the target 
    /// getting hit.  Many effects can leverage this impact time, such as stretching the
    /// attack transform over the length of the wait time.
    /// </summary>
    [SerializeField] protected Transform m_movementTransform;
    [SerializeField] protected Transform m_movementTransform1;
    [SerializeField] protected Transform m_movementTransform2;
    [SerializeField] protected Transform m_movementTransform3;
    [SerializeField] protected Transform m_movementTransform4;
    [SerializeField] protected Transform m_movementTransformSecondary;
    /// <summary>
    /// Pulls the movement end point back toward the start along the host-to-target line. Example:
    /// start (0,0,0), end (10,0,0) and 2 gives (8,0,0). If start and end coincide, the direction
    /// normalizes to zero and nothing is pulled back.
    /// </summary>
    [SerializeField] protected float m_distanceFromEnd;

    /// <summary>
    /// Stretch tweens are used to allow an effect result from the difference of
    /// impact time between the host and target.  For example, the soul lance
    /// is a beam effect that starts small, and stretches to the distance between
    /// the units over time.
    /// We provide a baseline tween to compare against for stretch values.  For
    /// example, fireball stretches from 1 to the distance between the host and
    /// target over time, with the baseline being 1 as well.  
    /// If you have a start not of 1, then 1 could stretch to 5, and 5 would be
    /// the baseline.
    /// This functionality may change in the future.
    /// </summary>
    [SerializeField] protected Transform m_stretchTransform;
    /// <summary>
    /// The end Y scale is the host-to-target distance divided by this. Example: distance 5 and
    /// baseline 1 give Y 5; distance 5 and baseline 2 give 2.5. Zero or negative baselines give 1.
    /// </summary>
    [SerializeField] protected float m_stretchBaseline = 1f;

    /// <summary>
    /// Specialized tween controllers to handle not just the positions, but also
    /// scaling and effects like low amplitude bouncing that are interesting to do
    /// with cards that represent fighters ;)
    /// </summary>
    protected UnitCard.TweenController m_voodooDollTween = null;
    /// <summary>
    /// These are created per use in SetupHostVoodooDoll and SetupTargetVoodooDoll. They are
    /// released and nulled in ReleaseHostTween and ReleaseTargetTween, so non-null means this
    /// effect still holds the card's tween.
    /// </summary>
    protected UnitCard.TweenController m_targetVoodooDollTween = null;

    /// <summary>
    /// Instantiated materials are used when signaling a tweenable glow effect,
    /// where constant recycling and reconstructing s bad.
    /// </summary>
    [SerializeField] protected Renderer[] m_instantiateMaterials;

    /// <summary>
    /// Tween switches to on off different effects, as well as values to tween them between.
    /// </summary>
    [SerializeField][HideInInspector] protected float m_animatableVoodooDollTween = 1f;
    [SerializeField][HideInInspector] protected float m_animatableTargetVoodooDollTween = 1f;

    /// <summary>
    /// UpdateTweens reads these every LateUpdate as blend factors between the stored start and end
    /// values. At 1, each driven transform sits at its end point.
    /// </summary>
    [SerializeField][HideInInspector] protected float m_animatableMovementTween = 1f;
    [SerializeField][HideInInspector] protected float m_animatableMovementTweenOne = 1f;
    [SerializeField][HideInInspector] protected float m_animatableMovementTweenTwo = 1f;
    [SerializeField][HideInInspector] protected float m_animatableMovementTweenThree = 1f;
    [SerializeField][HideInInspector] protected float m_animatableMovementTweenFour = 1f;
    [SerializeField][HideInInspector] protected float m_animatableMovementTweenSecondary = 1f;

    [SerializeField][HideInInspector] protected float m_animatableLookAtTween = 1f;
    [SerializeField][HideInInspector] protected float m_animatableStretchTween = 1f;

    protected UnitCard m_hostCard;
    protected UnitCard m_targetCard;
    protected TilePosition? m_targetTile = null;
    protected TilePosition? m_secondaryTargetTile = null;
    protected Transform m_voodooDollBindee = null;
    protected Transform m_targetVoodooDollBindee = null;

    protected Vector3 m_movementStartWorld;
    protected Vector3 m_movementEndWorld;
    protected Vector3 m_movementEndWorldSecondary;

    protected float m_lookAtStartRadians;
    protected float m_lookAtEndRadians;

    protected Vector3 m_stretchStartLocal;
    protected Vector3 m_stretchEndLocal;

    protected bool m_isRotated = false;
    /// <summary>
    /// Guards nearlyFinishEffect from running twice when finishEffect follows it. Reconstruct
    /// resets it for the next use.
    /// </summary>
    protected bool m_calledNearlyDone = false;
    /// <summary>
    /// The factory uses this as the recycle bin key. If it is empty, RecycleEffect destroys the
    /// object instead of pooling it.
    /// </summary>
    protected string m_sourcePrefabPath = string.Empty;
    public string SourcePrefabPath
    {
        get { return m_sourcePrefabPath; }
        set { m_sourcePrefabPath = value; }
    }

    /// <summary>
    /// Provide access to the movment transform for things like scrolling UVs
    /// of thrown bullets/beams/whatever.
    /// </summary>
    public Transform MovementTransform
    {
        get { return m_movementTransform; }
        set { m_movementTransform = value; }
    }

    public Transform VoodooDollTransform
    {
        get { return m_voodooDollTransform; }
        set { m_voodooDollTransform = value; }
    }

    public Transform TargetVoodooDollTransform
    {
        get { return m_targetVoodooDollTransform; }
        set { m_targetVoodooDollTransform = value; }
    }

    #region MonoBehaviour Interface
    /// <summary>
    /// Awake runs once per instance, not once per recycle. Anything set here is not reapplied when
    /// the effect is reused.
    /// </summary>
    protected virtual void Awake()
    {
        // instantiate materials takes values from the original material so that
        // when recycled they will re-instantiate properly again.
        if (m_instantiateMaterials != null)
        {
            foreach (Renderer rend in m_instantiateMaterials)
            {
                if (rend != null)
                {
                    // Reading Renderer.materials hands back per-renderer copies, and assigning
                    // them back keeps those copies. Tweening a glow then changes only this
                    // instance, not the shared prefab material.
                    rend.materials = rend.materials;
                }
            }
        }

        // Reset the animatable tweens, since prefab values may have been serialized differently.
        m_animatableVoodooDollTween = 1f;
        m_animatableTargetVoodooDollTween = 1f;

        m_animatableMovementTween = 1f;
        m_animatableMovementTweenOne = 1f;
        m_animatableMovementTweenTwo = 1f;
        m_animatableMovementTweenThree = 1f;
        m_animatableMovementTweenFour = 1f;
        m_animatableMovementTweenSecondary = 1f;

        m_animatableLookAtTween = 1f;
        m_animatableStretchTween = 1f;
    }

    protected virtual void Start()
    {
    }

    /// <summary>
    /// The factory calls this on every hand-out, new or recycled, after SimulationMaster is set.
    /// Only targeting state is reset. Animatable tween values and the computed start and end points
    /// keep their last values until LoadFromData or the animation overwrites them.
    /// </summary>
    public virtual void Reconstruct()
    {
        m_calledNearlyDone = false;
        m_isRotated = false;
        m_hostCard = null;
        m_targetCard = null;
        m_targetTile = null;
        m_secondaryTargetTile = null;
    }

    // NOTE: Ok when assuming parentspace = targetSpace (transform.parent)
    public virtual void LoadFromData(Dictionary<string, object> data)
    {
        // find the actual units and/or tile.
        GameBoardVisual board = m_simulationMaster.GameBoard;

        uint hostId;
        if (JSONUtil.TryGetUintFromJSON(data, "host", out hostId))
        {
            m_hostCard = board.GetUnitCard(hostId);
        }

        uint targetId;
        if (JSONUtil.TryGetUintFromJSON(data, "target", out targetId))
        {
            m_targetCard = board.GetUnitCard(targetId);
        }

        object o;
        if (data.TryGetValue("tile", out o))
        {
            if (o is TilePosition)
            {
                m_targetTile = (TilePosition)o;
            }
            else
            {
                Debug.LogError("targetTile can only accept TilePosition, not " + o.GetType());
            }
        }
        if (data.TryGetValue("secondaryTile", out o))
        {
            if (o is TilePosition)
            {
                m_secondaryTargetTile = (TilePosition)o;
            }
            else
            {
                Debug.LogError("secondaryTile can only accept TilePosition, not " + o.GetType());
            }
        }

        // move effect in between the two units
        Vector3 hostLocalPos = Vector3.zero;
        // Host position falls back to the target tile, then to the board origin (Vector3.zero).
        if (m_hostCard != null)
        {
            hostLocalPos = m_hostCard.transform.localPosition;
        }
        else if (m_targetTile.HasValue)
        {
            TilePosition sp = m_targetTile.Value;
            hostLocalPos = board.GetLocalPositionForTile(sp.boardIndex, new Vector2i(sp.x, sp.y));
        }

        // Target position falls back to the target tile, then to the host position. With only a
        // host, host and target coincide and the direction is zero.
        Vector3 targetLocalPos = hostLocalPos;
        if (m_targetCard != null)
        {
            targetLocalPos = m_targetCard.transform.localPosition;
        }
        else if (m_targetTile.HasValue)
        {
            TilePosition tp = m_targetTile.Value;
            targetLocalPos = board.GetLocalPositionForTile(tp.boardIndex, new Vector2i(tp.x, tp.y));
        }

        // Without a secondary tile, the secondary end is the same as the target.
        Vector3 secondaryTargetLocalPos = targetLocalPos;
        if(m_secondaryTargetTile.HasValue)
        {
            TilePosition tp = m_secondaryTargetTile.Value;
            secondaryTargetLocalPos = board.GetLocalPositionForTile(tp.boardIndex, new Vector2i(tp.x, tp.y));
        }

        // worldPositionStays is false, so the local positions below are taken directly as
        // board-local values.
        this.transform.SetParent(board.transform, false);
        if (m_spawnDirectlyOnHostCard)
            this.transform.localPosition = hostLocalPos;
        else
            this.transform.localPosition = board.MoveLocalPointToZLayer(hostLocalPos, -0.4f);

        // A recycled effect may still carry the 180-degree rotation from an earlier
        // SetRotated(true). Reconstruct clears only the flag, so the rotation is reset here.
        this.transform.localRotation = Quaternion.identity;

        // Voodoo Doll Setup
        if (m_voodooDollTransform != null && m_hostCard != null)
        {
            // The tween controllers are created while m_isRotated is false. SetRotated below
            // updates their CounterRotate, so the two steps may run in either order.
            SetupHostVoodooDoll(m_hostCard);
        }
        if (m_targetVoodooDollTransform != null && m_targetCard != null)
        {
            SetupTargetVoodooDoll(m_targetCard);
        }

        // Auto Rotation.
        if (m_autoRotate)
        {
            // Rotate when the host is not a player unit. With no host card, rotate when the target
            // tile lies on a board index other than 0.
            if ((m_hostCard != null && !m_hostCard.IsPlayerUnit)
                || (m_hostCard == null && m_targetTile.HasValue && m_targetTile.Value.boardIndex != 0))
            {
                SetRotated(true);
            }
        }

        // Special effects are always forced to stay about the board so the Animation and VoodooDoll can
        // take over the cards (which air higher) without getting clipped.  Hosts and targets
        // are forced to have the same offset since forward effects want to hit in sequence with
        // other effects. (Actually may not!)  It will be easier if we can force a minumum 
        // time for the effect and have that be dependent on the elapsed tween to the target.
        Vector3 originPointLayered = board.MoveLocalPointToZLayer(hostLocalPos, -0.2f);
        Vector3 targetPointLayered = board.MoveLocalPointToZLayer(targetLocalPos, -0.2f);
        Vector3 secondaryTargetPointLayered = board.MoveLocalPointToZLayer(secondaryTargetLocalPos, -0.2f);
        // SetupMovement also pushes these points into every SpecialEffectMovementTween under this
        // object. Every movement transform and the secondary end share the same layered height.
        SetupMovement(originPointLayered, targetPointLayered, secondaryTargetPointLayered);

        // Rotation Setup
        if (m_faceTargetTransform != null)
        {
            // Search for 0.
            Vector3 dir = targetLocalPos - hostLocalPos;
            // When host and target coincide there is no direction, and the look-at angles keep
            // their previous values.
            if (dir.sqrMagnitude > 0f)
            {
                float start = 0f;

                // Look At = -x,y
                float end = Mathf.Atan2(-dir.x, dir.y);
                if (m_isRotated)
                {
                    // Adds half a turn to match the 180-degree root rotation applied by
                    // SetRotated, so the child still points at the target.
                    start += Mathf.PI;
                    end += Mathf.PI;
                }
                m_lookAtStartRadians = start;
                m_lookAtEndRadians = end;
            }
        }

        // Stretch Setup
        if (m_stretchTransform != null)
        {
            // Scale the effect based on distance between the two cards roughly mimic's the
            // tween movement vector extents (not it's length, so no extra height other than it
            // naturally eats up.
            Vector3 distance = targetLocalPos - hostLocalPos;
            float localDistance = distance.magnitude;
            m_stretchStartLocal = new Vector3(1f, 1f, 1f);
            // Example: host and target 3 apart with baseline 1.5 give an end scale of (1, 2, 1).
            m_stretchEndLocal = new Vector3(1f, (m_stretchBaseline > 0f) ? (localDistance / m_stretchBaseline) : 1f, 1f);
        }
    }

    public void SetupHostVoodooDoll(UnitCard bindee)
    {
        m_voodooDollBindee = bindee.transform;
        m_voodooDollTween = bindee.CreateTweenController();
        m_voodooDollTween.CounterRotate = Quaternion.Euler(0, 0, m_isRotated ? 180 : 0);
        m_voodooDollTween.VoodooDollTransform = m_voodooDollTransform;
    }

    public void SetupTargetVoodooDoll(UnitCard bindee)
    {
        m_targetVoodooDollBindee = bindee.transform;
        m_targetVoodooDollTween = bindee.CreateTweenController();
        m_targetVoodooDollTween.CounterRotate = Quaternion.Euler(0, 0, m_isRotated ? 180 : 0);
        m_targetVoodooDollTween.VoodooDollTransform = m_targetVoodooDollTransform;
    }

    /// <summary>
    /// Can be called before or after voodoo dolls are set up. It updates the counter-rotation of
    /// any live tween controllers, so card visuals stay upright under a rotated effect.
    /// </summary>
    public void SetRotated(bool rotated)
    {
        m_isRotated = rotated;
        transform.localRotation = Quaternion.Euler(0, 0, (rotated ? 180 : 0));
        Quaternion counter = Quaternion.Euler(0, 0, m_isRotated ? 180 : 0);
        if (m_voodooDollTween != null)
        {
            m_voodooDollTween.CounterRotate = counter;
        }
        if (m_targetVoodooDollTween != null)
        {
            m_targetVoodooDollTween.CounterRotate = counter;
        }
    }

    public void SetupMovement(Vector3 startWorld, Vector3 endWorld, Vector3 endWorldSecondary)
    {
        Vector3 toTarget = endWorld - startWorld;
        m_movementStartWorld = startWorld;
        // See m_distanceFromEnd. The secondary end is never pulled back.
        m_movementEndWorld = endWorld - (toTarget.normalized * m_distanceFromEnd);
        m_movementEndWorldSecondary = endWorldSecondary;
        // The default GetComponentsInChildren skips inactive objects. Tweens under inactive
        // children keep their old points.
        SpecialEffectMovementTween[] movementTweens = GetComponentsInChildren<SpecialEffectMovementTween>();
        int numMovementTweens = movementTweens.Length;
        for(int i = 0; i < numMovementTweens; i++)
        {
            movementTweens[i].SetABC(m_movementStartWorld, m_movementEndWorld, m_movementEndWorldSecondary);
        }
    }

    protected virtual void Update()
    { }

    protected virtual void LateUpdate()
    {
        // Runs in LateUpdate so animatable values the Animator wrote this frame are applied in the
        // same frame.
        UpdateTweens();
    }

    private void UpdateTweens()
    {
        // Update Monobehaviour Tweens.
        if (m_movementTransform != null)
        {
            Vector3 position = MathUtil.LerpVectorNoClamp(m_movementStartWorld, m_movementEndWorld, m_animatableMovementTween);
            m_movementTransform.position = position;
        }
        if (m_movementTransform1 != null)
        {
            Vector3 position = MathUtil.LerpVectorNoClamp(m_movementStartWorld, m_movementEndWorld, m_animatableMovementTweenOne);
            m_movementTransform1.position = position;
        }
        if (m_movementTransform2 != null)
        {
            Vector3 position = MathUtil.LerpVectorNoClamp(m_movementStartWorld, m_movementEndWorld, m_animatableMovementTweenTwo);
            m_movementTransform2.position = position;
        }
        if (m_movementTransform3 != null)
        {
            Vector3 position = MathUtil.LerpVectorNoClamp(m_movementStartWorld, m_movementEndWorld, m_animatableMovementTweenThree);
            m_movementTransform3.position = position;
        }
        if (m_movementTransform4 != null)
        {
            Vector3 position = MathUtil.LerpVectorNoClamp(m_movementStartWorld, m_movementEndWorld, m_animatableMovementTweenFour);
            m_movementTransform4.position = position;
        }
        if (m_movementTransformSecondary != null)
        {
            Vector3 position = MathUtil.LerpVectorNoClamp(m_movementEndWorld, m_movementEndWorldSecondary, m_animatableMovementTweenSecondary);
            m_movementTransformSecondary.position = position;
        }
        if (m_faceTargetTransform != null)
        {
            float blend = m_animatableLookAtTween;
            // Plain linear blend between the two angles, with no wraparound. Example: start 0, end
            // -PI/2 and blend 0.5 give -PI/4.
            float angle = (m_lookAtEndRadians * blend) + (m_lookAtStartRadians * (1f - blend));
            m_faceTargetTransform.localRotation = Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg);
        }
        if (m_stretchTransform != null)
        {
            Vector3 scale = MathUtil.LerpVectorNoClamp(m_stretchStartLocal, m_stretchEndLocal, m_animatableStretchTween);
            m_stretchTransform.localScale = scale;
        }

        // Update VoodooDoll Tweens.
        if (m_voodooDollTween != null)
        {
            // The host card's tween stack is re-evaluated every frame, so the new TweenValue takes
            // effect immediately.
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
    #endregion

    #region Manual Setup Functions
    /// <summary>
    /// Position utility helpful for more customized effects that want to do things
    /// on multiple cards (i.e. beam that sweeps the entire board), or to create an effect
    /// on an isolated card, (coma effect).
    /// </summary>
    /// <param name="unitId"></param>
    public void PositionOverCard(uint unitId)
    {
        // -0.4 is the same layer LoadFromData uses when not spawning directly on the host.
        PositionOverCard(unitId, -0.4f);
    }
    public void PositionOverCard(uint unitId, float layer)
    {
        // An unknown unit id leaves the effect where it is.
        UnitCard collection = m_simulationMaster.GameBoard.GetUnitCard(unitId);
        if (collection != null)
        {
            PositionOverCard( collection, layer );
        }
    }
    public void PositionOverCard(UnitCard card)
    {
        PositionOverCard(card, -0.4f);
    }
    public void PositionOverCard(UnitCard card, float layer)
    {
        // Setting parent this way keeps world rotation and scale. Only localPosition is
        // overwritten below.
        this.transform.parent = m_simulationMaster.GameBoard.transform;
        this.transform.localPosition = m_simulationMaster.GameBoard.MoveLocalPointToZLayer(card.transform.localPosition, layer);
    }

    public void HandleTrigger(string trigger)
    {
        // Without an Animator, these parameter calls do nothing.
        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            animator.SetTrigger(trigger);
        }
    }
    public void HandleIntParam(string name, int value)
    {
        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            animator.SetInteger(name, value);
        }
    }
    public void HandleBoolParam(string name, bool value)
    {
        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            animator.SetBool(name, value);
        }
    }
    public void HandleFloatParam(string name, float value)
    {
        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            animator.SetFloat(name, value);
        }
    }

    protected virtual void OnEffectEventAnimationCB(string eventName)
    {
        if (OnEffectEvent != null)
        {
            OnEffectEvent(eventName);
        }
    }
    #endregion

    #region VoodooDoll Helpers

    /// <summary>
    /// TargetTile mode falls back to the original position when no target tile was given.
    /// </summary>
    protected Vector3 GetDropOffPosition(Vector3 original, VoodooDollDropOffPoint dropOffMode)
    {
        if (dropOffMode == VoodooDollDropOffPoint.Unchanged)
            return original;

        if (dropOffMode == VoodooDollDropOffPoint.TargetTile)
        {
            // You can only drop off a tile if the effect has a source t ehost.
            if (m_targetTile.HasValue)
                return m_simulationMaster.GameBoard.GetLocalPositionForTile(m_targetTile.Value);
        }
        return original;
    }

    /// <summary>
    /// The grounded pose is reset only when a host card is bound. It is written before
    /// TakeExclusiveControl so the card is grounded at the drop-off point once control is taken.
    /// Without a host tween this does nothing.
    /// </summary>
    public void TakeControlOfHostTweenAnimationCB()
    {
        if (m_voodooDollTween != null)
        {
            if (m_hostCard != null)
            {
                m_voodooDollTween.GroundedPositionWorld = GetDropOffPosition(m_voodooDollTween.GroundedPositionWorld, m_hostVoodooDollDropOff);
                m_voodooDollTween.GroundedRotationWorld = Quaternion.identity;
                m_voodooDollTween.GroundedScaleLocal = Vector3.one;
            }
            m_voodooDollTween.TakeExclusiveControl();
        }
    }

    public void TakeControlOfTargetTweenAnimationCB()
    {
        if (m_targetVoodooDollTween != null)
        {
            if (m_targetCard != null)
            {
                m_targetVoodooDollTween.GroundedPositionWorld = GetDropOffPosition(m_targetVoodooDollTween.GroundedPositionWorld, m_targetVoodooDollDropOff);
                m_targetVoodooDollTween.GroundedRotationWorld = Quaternion.identity;
                m_targetVoodooDollTween.GroundedScaleLocal = Vector3.one;
            }
            m_targetVoodooDollTween.TakeExclusiveControl();
        }
    }

    /// <summary>
    /// Re-aims the stretch end at the target tile instead of the target card. It needs both a tile
    /// and a host card; otherwise the end scale is unchanged.
    /// </summary>
    public void SetStretchTargetToTileAnimationCB()
    {
        if (m_targetTile.HasValue && m_hostCard != null)
        {
            Vector3 tileLocalPos = m_simulationMaster.GameBoard.GetLocalPositionForTile(m_targetTile.Value);
            Vector3 distance = tileLocalPos - m_hostCard.transform.localPosition;
            float localDistance = distance.magnitude;
            m_stretchEndLocal = new Vector3(1f, (m_stretchBaseline > 0f) ? (localDistance / m_stretchBaseline) : 1f, 1f);
        }
    }

    #endregion

    #region Cleanup/Finish
    /// <summary>
    /// Safe to call repeatedly. After the first call the field is null and later calls do nothing.
    /// </summary>
    public void ReleaseHostTween()
    {
        if (m_voodooDollTween != null)
        {
            m_voodooDollTween.Release();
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
    /// RecycleEffect calls this. Subscribers are dropped so a reused instance cannot call its
    /// previous owner's handlers. SimulationMaster is nulled, so it must be assigned again
    /// (CreateNewEffect does this) before LoadFromData or PositionOverCard.
    /// </summary>
    public virtual void Cleanup()
    {
        ReleaseHostTween();
        ReleaseTargetTween();

        m_hostCard = null;
        m_targetCard = null;
        m_targetTile = null;

        m_voodooDollBindee = null;
        m_targetVoodooDollBindee = null;

        OnEffectFinished = null;
        OnEffectNearlyFinished = null;
        OnEffectEvent = null;

        m_simulationMaster = null;
    }

    /// <summary>
    /// If the effect has finished enough to start reverting the original worldstate
    /// without affecting the rest of the effect.
    /// </summary>
    protected virtual void nearlyFinishEffect()
    {
        // Card tweens are released before subscribers are notified, so their handlers can tween
        // cards back without this effect still holding them.
        ReleaseHostTween();
        ReleaseTargetTween();

        m_calledNearlyDone = true;

        // Call delegates...
        if (OnEffectNearlyFinished != null)
        {
            OnEffectNearlyFinished();
        }
    }

    /// <summary>
    /// If the effect has finished enough to recycle it from memory.
    /// </summary>
    protected virtual void finishEffect()
    {
        // Normally we call a generic "NearlyFinishEffect" when tweens are done...
        // But if the effect didn't have tweens and simply ran to completion we'll call
        // NearlyFinish as part of Finish();
        if( !m_calledNearlyDone )
        {
            nearlyFinishEffect();
        }

        if (OnEffectFinished != null)
        {
            OnEffectFinished();
        }

        // Release the object back to the pool for possible re-use in the future...
        m_simulationMaster.EffectFactory.RecycleEffect( this );
    }

    /// <summary>
    /// In rare cases, the effect will be removed ahead of schedule
    /// when it's used to telegraph presentation inbetween simulation packets.
    /// </summary>
    public void ProgrammaticFinish()
    {
        finishEffect();
    }
    #endregion
}
