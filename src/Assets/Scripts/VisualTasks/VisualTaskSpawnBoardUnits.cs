/*
 * Plays the intro that brings a board's units onto the battlefield as a timed sequence. Start
 * turns command queueing off and builds the sequence enumerator; Update waits out each delay it
 * yields and then advances it. Ordinary enemies slide in one after another. Every player unit, and
 * any elite or boss enemy, gets an intro card that floats to a spot on an ellipse and then slams
 * onto its tile. Per-card state lives in CardSequenceController, whose Done flag the sequence
 * polls before turning queueing back on.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class VisualTaskSpawnBoardUnits : AbstractVisualTask
{
    private const float IntroCardPlayerBurstTime = 1.0f;
    private const float IntroCardEnemyBurstTime = 0.6f;
    private const float IntroCardEnemyOffsetTime = 0.25f;
    private const float IntroFirstSlamDelayTime = 0.4f;
    private const float IntroSubsequentSlamDelayTime = 0.2f;
    private const float IntroDefaultSpawnOffsetTime = 0.15f;

    private const float CardEnemyIntroYOffset = 4f;
    /// <summary>
    /// Extra spread angle in degrees, indexed by the number of fly-in cards: two cards start at 90
    /// so they sit left and right, three start at 45, and counts of nine or more get 0.
    /// </summary>
    private float[] CardSpreadAngleOffsets = new float[] { 0, 0, 90, 45, 0, 0, 0, 0, 0};
    private const float CardGroundZLayer = 0.0f;
    private const float MaxCardFloatZLayer = -3f;
    private const float SingleCardFloatZLayer = -4f;
    private const float CardFloatRadiusSpread = 1.1f;
    private const float CardTiltPct = 0.125f;
    /// <summary>
    /// Per-card depth nudges indexed by card order and scaled by CardZOffsetMagnitude: card 1 moves
    /// -0.05, card 2 +0.05, card 3 -0.1, and cards past the ninth get none.
    /// </summary>
    private float[] CardZOffsets = new float[] { 0, -1f, 1f, -2f, 2f, -3f, 3f, -4f, 4f};
    private float CardZOffsetMagnitude = 0.05f;
    private const int UnitSlideInCameraShakeIntensity = 1;
    private const int NormalSlamCameraShakeIntensity = 2;
    private const int LastUnitSlamCameraShakeIntensity = 3;

    /// <summary>
    /// One controller per fly-in card. DoCardFlyIns replaces the whole list; when no unit flies in
    /// it stays the empty list from the constructor, so the slam steps do nothing.
    /// </summary>
    private List<CardSequenceController> m_cardControllers;

    private IEnumerator<float> m_sequenceEnumerator;
    private float m_timeDelay;
    
    private uint m_boardIndex;
    
    public VisualTaskSpawnBoardUnits(uint boardIndex)
    {
        m_boardIndex = boardIndex;
        m_cardControllers = new List<CardSequenceController>();
    }

    public override void Start()
    {
        m_simulationMaster.SetCommandQueueingEnabled(false);
        m_sequenceEnumerator = DoSequenceMain();
    }

    /// <summary>
    /// Runs DoSequenceMain as a hand-driven coroutine. A yielded 0.15 lets about 0.15 s of frames
    /// pass before the next MoveNext, and 0 advances on the next frame. When the enumerator ends it
    /// is cleared, and the following Update marks the task done, so Start must have run first.
    /// </summary>
    public override void Update()
    {
        if (m_sequenceEnumerator != null)
        {
            if (m_timeDelay > 0)
            {
                m_timeDelay -= Time.deltaTime;
            }

            if (m_timeDelay <= 0)
            {
                if (m_sequenceEnumerator.MoveNext())
                {
                    float delay = m_sequenceEnumerator.Current;
                    m_timeDelay = delay;
                }
                else
                {
                    m_sequenceEnumerator = null;
                }
            }
        }
        else
        {
            MarkDone();
        }
    }

    private IEnumerator<float> DoSequenceMain()
    {
        GameBoardVisual gameBoard = m_simulationMaster.GameBoard;
        // Runs before any unit card lookup below, and every unit's card gets StartPreSpawn before
        // any spawn animation begins.
        gameBoard.SpawnCardsForBoard(m_boardIndex);
        BattleBoard board = m_simulationMaster.BattleSimulation.GetBoard(m_boardIndex);

        List<UnitInstance> units = m_simulationMaster.BattleSimulation.ScriptHelpers.GetUnitsOnBoard(board);

        List<UnitInstance> normalSpawnUnits = new List<UnitInstance>();
        List<UnitInstance> flyinSpawnUnits = new List<UnitInstance>();

        // On a player board every unit flies in; on an enemy board only Elite and Boss tier units
        // fly in, and the rest use the plain slide-in spawn.
        if (board.IsPlayerBoard)
        {
            flyinSpawnUnits.AddRange(units);
        }
        else
        {
            for (int i = 0; i < units.Count; i++)
            {
                UnitStrengthTier tier = units[i].StatsCard.StrengthTier;
                if (tier == UnitStrengthTier.Elite || tier == UnitStrengthTier.Boss)
                {
                    flyinSpawnUnits.Add(units[i]);
                }
                else
                {
                    normalSpawnUnits.Add(units[i]);
                }
            }
        }

        for (int i = 0; i < units.Count; i++)
        {
            gameBoard.GetUnitCard(units[i].Id).StartPreSpawn();
        }
        yield return 0;

        if (normalSpawnUnits.Count > 0)
        {
            IEnumerator<float> normals = DoCardNormalSpawns(normalSpawnUnits);
            while (normals.MoveNext()) { yield return normals.Current; }
        }

        if (flyinSpawnUnits.Count > 0)
        {
            IEnumerator<float> flyins = DoCardFlyIns(flyinSpawnUnits);
            while (flyins.MoveNext()) { yield return flyins.Current; }

            if (board.IsPlayerBoard)
            {
                yield return IntroCardPlayerBurstTime;
            }
            else
            {
                yield return IntroCardEnemyBurstTime;
            }
        }

        // Hack to sort the cards by z so the front ones fall on top of the others at the same time
        List<CardSequenceController> sortedList = new List<CardSequenceController>(m_cardControllers);

        // Puts larger FloatPos.z first, so the most negative z slams last: z values -3.05, -3 and
        // -2.95 slam in the order -2.95, -3, -3.05.
        sortedList.Sort(delegate(CardSequenceController x, CardSequenceController y) 
            {
                return (int)MathUtil.Sign(y.FloatPos.z - x.FloatPos.z);
            }
        );

        for (int i = 0; i < sortedList.Count; i++)
        {
            CardSequenceController controller = sortedList[i];
            // Each slam starts from wherever the card currently is and ends on the unit's tile,
            // rotating from the outward slam angle to the camera-facing float angle.
            controller.IntroCard.TweenStartPosition = controller.IntroCard.transform.localPosition;
            controller.IntroCard.TweenEndPosition = controller.GroundPos;
            
            controller.IntroCard.TweenStartQuaternion = controller.SlamRotation;
            controller.IntroCard.TweenEndQuaternion = controller.FloatRotation;
              
            // The flags passed are enemy board, first card and last card. The first slam is
            // followed by a 0.4 s wait, and each later one by 0.2 s.
            controller.IntroCard.DoSlam(!board.IsPlayerBoard, i == 0, i == (sortedList.Count - 1));
            if (i == 0)
            {
                yield return IntroFirstSlamDelayTime;
            }
            else
            {
                yield return IntroSubsequentSlamDelayTime;
            }
        }

        // Wait for all the Slams to be done
        for (int i = 0; i < m_cardControllers.Count; i++)
        {
            CardSequenceController controller = m_cardControllers[i];
            // Only OnSlamImpactDone sets Done, so the sequence waits here until every card's slam
            // impact has finished.
            while (controller.Done == false)
            {
                yield return 0;
            }
        }

        m_simulationMaster.SetCommandQueueingEnabled(true);
        yield return 0.3f;
    }

    private IEnumerator<float> DoCardNormalSpawns(List<UnitInstance> units)
    {
        GameBoardVisual gameBoard = m_simulationMaster.GameBoard;
        for (int i = 0; i < units.Count; i++)
        {
            UnitCard card = gameBoard.GetUnitCard(units[i].Id);
            card.DoSpawn();
            m_simulationMaster.BattleUI.CameraShaker.PlayShakeWithIntensity(UnitSlideInCameraShakeIntensity);
            yield return IntroDefaultSpawnOffsetTime;
        }
    }

    private IEnumerator<float> DoCardFlyIns(List<UnitInstance> units) 
    {
        GameBoardVisual gameBoard = m_simulationMaster.GameBoard;
        BattleBoard board = m_simulationMaster.BattleSimulation.GetBoard(m_boardIndex);
        bool isPlayer = board.IsPlayerBoard;

        Vector3 cameraLocalPos = m_simulationMaster.BattleCameraHolder.localPosition;

        m_cardControllers = new List<CardSequenceController>();
        for (int i = 0; i < units.Count; i++)
        {
            UnitInstance unit = units[i];
            CardSequenceController controller = new CardSequenceController();
            m_cardControllers.Add(controller);

            // numCardsT is 0 for one card, 0.5 for three and 1 for five or more. It gives the
            // shared float depth: -4, -3.5 and -3 respectively.
            float numCardsT = Mathf.Clamp((units.Count - 1f) / 4f, 0f, 1f);
            float floatZ = Mathf.Lerp(SingleCardFloatZLayer, MaxCardFloatZLayer, numCardsT);

            float zOffset = (i < CardZOffsets.Length ? CardZOffsets[i] : 0) * CardZOffsetMagnitude;

            float angleOffset = units.Count < CardSpreadAngleOffsets.Length ? CardSpreadAngleOffsets[units.Count] : 0;
            // The angle is in radians, measured from straight up toward +x: sin gives x and cos
            // gives y. Two cards get 90° and 270°, which places them at (1.1, 0) and (-1.1, 0).
            // The ellipse's y radius is 1.1 scaled by screen height over width.
            float radialAngle = ((360f * i / units.Count) + angleOffset) * Mathf.PI / 180f;
            Vector2 ellipseSize = new Vector2(CardFloatRadiusSpread, CardFloatRadiusSpread * Screen.height / Screen.width);

            if (units.Count < 1)
            {
                ellipseSize = Vector2.zero;
            }
            
            Vector3 preIntroPos = gameBoard.MoveLocalPointToZLayer(
                Vector3.zero, 
                floatZ + zOffset);
            Vector3 floatPos = new Vector3(
                Mathf.Sin(radialAngle) * ellipseSize.x, 
                Mathf.Cos(radialAngle) * ellipseSize.y,
                floatZ + zOffset);
            Vector3 groundPos = gameBoard.GetLocalPositionForTile(unit.Board.BoardIndex, unit.Position);

            if (!isPlayer)
            {
                preIntroPos.y += CardEnemyIntroYOffset;
            }

            float maxTilt = CardTiltPct;
            // Tilt is 0.125 of the angle's distance from the top, with its sign set by side: 90°
            // gives about +11.25° and 270° about -11.25°, turned about -z.
            float tiltAngle = radialAngle > Mathf.PI ? -((2 * Mathf.PI) - radialAngle) * maxTilt : radialAngle * maxTilt;
            Quaternion tiltQuat = Quaternion.AngleAxis(tiltAngle * 180 / 3.14f, new Vector3(0, 0, -1));

            Vector3 cardFaceVector = new Vector3(0, 0, -1);
            Vector3 toCamera = (cameraLocalPos - floatPos).normalized;
            // Turns the card face, which points along -z, toward the camera holder, and then adds
            // the tilt.
            Quaternion floatRotation = tiltQuat * Quaternion.FromToRotation(cardFaceVector, toCamera);

            // Mirrors the camera's depth through the float layer (2 * floatZ - camera z). For a
            // camera at (0,0,-10) and a float point at (1,0,-4), this gives direction (1,0,-6)
            // instead of the toward-camera (-1,0,-6), so the card leans outward for the slam.
            Vector3 backPoint = MathUtil.ChangeZ(cameraLocalPos, floatZ - cameraLocalPos.z + floatZ);
            Vector3 outfaceDir = (floatPos - backPoint).normalized;
            Quaternion slamRotation = tiltQuat * Quaternion.FromToRotation(cardFaceVector, outfaceDir);

            GameObject clone = GameUtil.InstantiateScale(m_simulationMaster.BattleAssets.IntroCardPrefab);
            IntroCard introCard = clone.GetComponent<IntroCard>();
            // The portrait loads asynchronously, so the intro card may start animating before the
            // callback assigns its CardPortrait.
            CardPortrait.CreateAsync(
                unit.MetaData.MetaId, 
                false, 
                false,
                true,
                m_simulationMaster,
                CreateCardPortraitAsyncCallback(introCard));
            introCard.transform.parent = gameBoard.transform;
            introCard.transform.localPosition = preIntroPos;

            introCard.TweenStartPosition = preIntroPos;
            introCard.TweenEndPosition = floatPos; 
                       
            controller.SlamShakeIntensity = (i == units.Count - 1) ? LastUnitSlamCameraShakeIntensity : NormalSlamCameraShakeIntensity;
            controller.CameraShaker = m_simulationMaster.BattleUI.CameraShaker;
            controller.IntroCard = introCard;
            controller.UnitCard = gameBoard.GetUnitCard(unit.Id);
            controller.PreIntroPos = preIntroPos;
            controller.FloatPos = floatPos;
            controller.GroundPos = groundPos;
            controller.FloatRotation = floatRotation;
            controller.SlamRotation = slamRotation;
            controller.Done = false;
            introCard.OnSlamDone += controller.OnSlamHitGroundDone;

            introCard.TweenStartQuaternion = Quaternion.identity;
            introCard.TweenEndQuaternion = controller.FloatRotation;

            // Player cards all start their intro in the same frame; enemy cards start 0.25 s
            // apart.
            if (isPlayer)
            {
                introCard.DoPlayerIntro();
            }
            else
            {
                introCard.DoEnemyIntro();
            }

            if (!isPlayer)
            {
                yield return IntroCardEnemyOffsetTime;
            }
        }
    }
    private CardPortrait.AsyncLoadCompleteDelegate CreateCardPortraitAsyncCallback(IntroCard introCard) 
    {
        return (CardPortrait cp) =>
        {
            introCard.CardPortrait = cp;
        };
    }

    /// <summary>
    /// Holds the state of one fly-in card: the positions and rotations its tweens use, its shake
    /// level, and the Done flag that DoSequenceMain polls.
    /// </summary>
    class CardSequenceController
    {
        public int SlamShakeIntensity;
        public Shaker CameraShaker;
        public IntroCard IntroCard;
        public UnitCard UnitCard;
        public Vector3 PreIntroPos;
        public Vector3 FloatPos;
        public Vector3 GroundPos;
        public Quaternion FloatRotation;
        public Quaternion SlamRotation;
        public bool Done;

        public CardSequenceController()
        {
            Done = false;
        }

        /// <summary>
        /// Subscribes to the unit card before starting its impact, so the finish is caught even if
        /// it fires during DoSlamImpact. It then plays the sound, drops the intro card reference
        /// and shakes the camera.
        /// </summary>
        public void OnSlamHitGroundDone()
        {
            IntroCard.OnSlamDone -= OnSlamHitGroundDone;
            UnitCard.OnSlamImpactFinished += OnSlamImpactDone;
            UnitCard.DoSlamImpact();
            GameMaster.Instance.DefaultSfxPlayer.PlaySound(UnitCard.GameBoard.SimulationMaster.BattleAssets.IntroCardSlamImpactSound);
            IntroCard = null;
            CameraShaker.PlayShakeWithIntensity(SlamShakeIntensity);
        }

        public void OnSlamImpactDone(UnitCard card)
        {
            UnitCard.OnSlamImpactFinished -= OnSlamImpactDone;
            Done = true;
        }
    }
}
