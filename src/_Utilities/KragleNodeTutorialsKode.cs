/*
 * Extends the Kragle script interpreter with tutorial commands for battles. TryCallGlobalFunction
 * matches a function name against a fixed set and checks the parameter count and runtime types. It
 * then drives the board, HUD, effects, minigame or simulation through the SimulationMaster and
 * BattleTutorialManager, and names it does not know go to the base class. TryCallUnitFunction
 * answers queries about one unit looked up by id. Both log and return false when arguments do not
 * match, and otherwise return true with the void value unless a query fills returnValue, so both
 * references must be assigned before any script call.
 */
using System.Collections.Generic;
using UnityEngine;
using PlayerIOClient;

public class KragleNodeTutorialsKode : KragleNodeKode
{
    //
    //  Members
    //

    //  Runtime - Misc
    protected SimulationMaster m_simulationMaster;
    /// <summary>
    /// Receives the pre-battle hold flag and pointer targeting, and owns the named effect table
    /// that StartEffect and EndEffect share.
    /// </summary>
    protected BattleTutorialManager m_tutorialManager;

    //
    //  Constructor
    //
    public KragleNodeTutorialsKode()
    {
        //  Runtime - Misc
        m_simulationMaster = null;
        m_tutorialManager = null;
    }

    //
    //  Accessors
    //
    public SimulationMaster SimulationMaster { get { return m_simulationMaster; } set { m_simulationMaster = value; } }
    public BattleTutorialManager TutorialManager { get { return m_tutorialManager; } set { m_tutorialManager = value; } }

    //
    //  Methods - Kode API
    //

    //  Calls functions not associated with a specific object.
    protected override bool TryCallGlobalFunction(string functionName, List<System.Object> parameters, out System.Object returnValue)
    {
        // Branches that only perform an action leave this void value; UnitExists is the only
        // global function that replaces it.
        returnValue = KragleExecutableBase.VoidReturnValue;

        //  Check for an endpoint...
        if (functionName == "UnitExists")
        {
            //  Validate parameters
            if (parameters.Count == 1 && parameters[0] is uint)
            {
                uint unitId = (uint)parameters[0];
                // Returns a bool that is true when the board finds a card for the id.
                returnValue = m_simulationMaster.GameBoard.GetUnitCard(unitId) != null;
            }
            else
            {
                Debug.LogError("UnitExists requires 1 UnitId parameter");
                return false;
            }
        }
        else if (functionName == "SetCanStartBattle")
        {
            //  Validate parameters
            if (parameters.Count == 1 && parameters[0] is bool)
            {
                // Inverted: allowing the battle to start clears the manager's hold.
                m_tutorialManager.HoldBeforeBattleStart = !((bool)parameters[0]);
            }
            else
            {
                Debug.LogError("SetCanStartBattle requires 1 bool parameter");
                return false;
            }
        }
        else if (functionName == "EnableInputBlockExceptOnUnit")
        {
            //  Validate parameters
            if (parameters.Count == 1 && parameters[0] is uint)
            {
                UnitCard unitCard = m_simulationMaster.GameBoard.GetUnitCard((uint)parameters[0]);
                // An unknown unit leaves the blocker untouched and still reports success.
                if (unitCard != null)
                {
                    TilePosition target = unitCard.TilePosition;

                    // Converts the tile's board-local rect to canvas units. Both corners go from
                    // local to world space, then to viewport coordinates in 0..1, then are scaled
                    // by the canvas size. For viewport corners (0.25, 0.4) and (0.35, 0.5) on a
                    // 1920 by 1080 canvas, the hole is x 480, y 432, width 192, height 108.
                    Rect localHoleRect = unitCard.GameBoard.GetLocalRectForTile(target.boardIndex, target.Position);
                    Matrix4x4 localToWorldMatrix = unitCard.GameBoard.transform.localToWorldMatrix;
                    Camera camera = m_simulationMaster.BattleCamera;
                    Vector3 minPointScreenNormalized = camera.WorldToViewportPoint(localToWorldMatrix.MultiplyPoint(new Vector3(localHoleRect.xMin, localHoleRect.yMin, 0)));
                    Vector3 maxPointScreenNormalized = camera.WorldToViewportPoint(localToWorldMatrix.MultiplyPoint(new Vector3(localHoleRect.xMax, localHoleRect.yMax, 0)));
                    // Scales by the canvas RectTransform size rather than screen pixels, so the
                    // hole is expressed in the same units as the canvas.
                    Vector2 uiResolution = (m_simulationMaster.BattleUI.UICanvas.transform as RectTransform).sizeDelta;
                    float x = minPointScreenNormalized.x * uiResolution.x;
                    float y = minPointScreenNormalized.y * uiResolution.y;
                    float width = (maxPointScreenNormalized.x - minPointScreenNormalized.x) * uiResolution.x;
                    float height = (maxPointScreenNormalized.y - minPointScreenNormalized.y) * uiResolution.y;
                    Rect displayHoleRect = new Rect(x, y, width, height);

                    m_simulationMaster.BattleUI.InputBlocker.gameObject.SetActive(true);
                    m_simulationMaster.BattleUI.InputBlocker.SetHole(displayHoleRect);
                }
            }
            else
            {
                Debug.LogError("EnableInputBlockExceptOnUnit requires 1 UnitId parameter");
                return false;
            }
        }
        else if (functionName == "EnableInputBlock")
        {
            if (parameters.Count == 0)
            {
                m_simulationMaster.BattleUI.InputBlocker.gameObject.SetActive(true);
                // A zero-size hole at the origin leaves no gap, so the blocker covers all input.
                m_simulationMaster.BattleUI.InputBlocker.SetHole(new Rect(0, 0, 0, 0));
            }
            else
            {
                Debug.LogError("EnableInputBlock requires 0 parameters");
                return false;
            }
        }
        else if (functionName == "DisableInputBlock")
        {
            if (parameters.Count == 0)
            {
                m_simulationMaster.BattleUI.InputBlocker.gameObject.SetActive(false);
            }
            else
            {
                Debug.LogError("DisableInputBlock requires 0 parameters");
                return false;
            }
        }
        else if (functionName == "ShowPointer")
        {
            // Takes a pointer index and a target tag, plus an optional third int action index that
            // defaults to -1; any parameters beyond these are ignored.
            if (parameters.Count >= 2 && parameters[0] is int && parameters[1] is string)
            {
                //  Get the tutorial pointer
                int pointerIndex = (int)parameters[0];
                string targetTag = (string)parameters[1];
                int actionIndex = -1;
                if (parameters.Count >= 3 && parameters[2] is int)
                {
                    actionIndex = (int)parameters[2];
                }

                TutorialPointer[] pointers = m_simulationMaster.BattleUI.TutorialPointers;
                TutorialPointer targetPointer = null;
                // An out-of-range index leaves no pointer, and the call still succeeds without
                // doing anything.
                if (pointerIndex >= 0 && pointerIndex < pointers.Length)
                {
                    targetPointer = pointers[pointerIndex];
                }

                if (targetPointer != null)
                {
                    targetPointer.gameObject.SetActive(true);
                    m_tutorialManager.PointAtTarget(targetPointer, targetTag, actionIndex);
                }
            }
            else
            {
                Debug.LogError("ShowPointer requires 0 parameters");
                return false;
            }
        }
        else if (functionName == "HidePointer")
        {
            if (parameters.Count == 1 && parameters[0] is int)
            {
                //  Get the tutorial pointer
                int pointerIndex = (int)parameters[0];
                
                TutorialPointer[] pointers = m_simulationMaster.BattleUI.TutorialPointers;
                TutorialPointer targetPointer = null;
                // As with ShowPointer, an out-of-range index is ignored and the call succeeds.
                if (pointerIndex >= 0 && pointerIndex < pointers.Length)
                {
                    targetPointer = pointers[pointerIndex];
                }

                if (targetPointer != null)
                {
                    targetPointer.gameObject.SetActive(false);
                }
            }
            else
            {
                Debug.LogError("ShowPointer requires 0 parameters");
                return false;
            }
        }
        else if (functionName == "StartEffect")
        {
            // The parameters are effect name, prefab name and unit id; a call with more than three
            // is accepted and the extras are ignored.
            if (parameters.Count >= 3 && parameters[0] is string && parameters[1] is string && parameters[2] is uint)
            {
                string effectNodeName = (string)parameters[0];
                string effectPrefab = (string)parameters[1];
                uint unitId = (uint)parameters[2];

                // Effect names are unique keys. A second start under a live name only warns and
                // still reports success, as does a failed creation.
                if (!m_tutorialManager.ActiveEffects.ContainsKey(effectNodeName))
                {
                    SpecialEffectBase effect = m_simulationMaster.EffectFactory.CreateNewEffect<SpecialEffectBase>(effectPrefab);
                    if (effect != null)
                    {
                        effect.PositionOverCard(unitId, 0);
                        // Recorded under its name so EndEffect can find it.
                        m_tutorialManager.ActiveEffects.Add(effectNodeName, effect);
                    }
                    else
                    {
                        Debug.LogError("Could not create effect with prefab " + effectPrefab);
                    }
                }
                else
                {
                    Debug.LogWarning("There is already an effect by name " + effectNodeName);
                }
            }
            else
            {
                Debug.LogError("StartEffect requires string, string, UnitId parameters");
                return false;
            }
        }
        else if (functionName == "EndEffect")
        {
            if (parameters.Count == 1 && parameters[0] is string)
            {
                string effectName = (string)parameters[0];
                SpecialEffectBase effect = null;
                // An unknown name does nothing and still succeeds.
                if (m_tutorialManager.ActiveEffects.TryGetValue(effectName, out effect))
                {
                    effect.ProgrammaticFinish();
                    // Removal frees the name for a later StartEffect.
                    m_tutorialManager.ActiveEffects.Remove(effectName);
                }
            }
            else
            {
                Debug.LogError("EndEffect requires 1 string parameter");
                return false;
            }
        }
        else if (functionName == "SetMinigameFrozen")
        {
            if (parameters.Count == 1 && parameters[0] is bool)
            {
                bool freeze = (bool)parameters[0];
                // Applies only when the current minigame is a GenericMinigame; otherwise the call
                // is a no-op that still succeeds.
                GenericMinigame minigame = m_simulationMaster.MinigameManager.CurrentMinigame as GenericMinigame;
                if (minigame != null)
                {
                    minigame.FreezeTime = freeze;
                }
            }
            else
            {
                Debug.LogError("SetMinigameFrozen requires 1 bool parameter");
                return false;
            }
        }
        else if (functionName == "MarkMinigame")
        {
            if (parameters.Count == 0)
            {
                GenericMinigame minigame = m_simulationMaster.MinigameManager.CurrentMinigame as GenericMinigame;
                if (minigame != null)
                {
                    //  Mark this attempt right...
                    minigame.DoProgramaticMark();
                }
            }
            else
            {
                Debug.LogError("MarkMinigame requires 0 parameters");
                return false;
            }
        }
        else if (functionName == "SetSuperPoints")
        {
            // Accepts whatever IsFxOrInt allows and converts it through AsFx; the value reaches
            // the simulation as a meter command token after a cast to uint.
            if (parameters.Count == 1 && IsFxOrInt(parameters[0]))
            {
                Fx points = AsFx(parameters[0]);

                m_simulationMaster.RunCommand(CommandTokenUtil.CreateMeterToken((uint)points));

                // Re-reads player 0's hit streak and super points after the command, so the meter
                // shows the simulation's values.
                BattlePlayer player = m_simulationMaster.BattleSimulation.GetPlayer(0);
                m_simulationMaster.BattleUI.SetHitStreak((int)player.HitStreak, player.SuperPoints);
            }
            else
            {
                Debug.LogError("SetSuperPoints requires 1 int parameter");
                return false;
            }
        }
        else if (functionName == "SetMovementAllowed")
        {
            if (parameters.Count == 1 && parameters[0] is bool)
            {
                m_simulationMaster.GameBoard.MovementAllowed = (bool)parameters[0];
            }
            else
            {
                Debug.LogError("SetMovementAllowed requires 1 bool parameter");
                return false;
            }
        }
        else if (functionName == "SetHorizontalMovementAllowed")
        {
            if (parameters.Count == 1 && parameters[0] is bool)
            {
                m_simulationMaster.GameBoard.HorizontalMovementAllowed = (bool)parameters[0];
            }
            else
            {
                Debug.LogError("SetHorizontalMovementAllowed requires 1 bool parameter");
                return false;
            }
        }
        else if (functionName == "EnableUniquelyAllowedMovement")
        {
            if (parameters.Count == 2 && parameters[0] is uint && parameters[1] is TilePosition)
            {
                m_simulationMaster.GameBoard.UniqueMoveAllowedUnit = (uint)parameters[0];
                // Only the tile's Position is stored; its board index is dropped.
                m_simulationMaster.GameBoard.UniqueMoveAllowedDestination = ((TilePosition)parameters[1]).Position;
            }
            else
            {
                Debug.LogError("SetMovementAllowed requires UnitId, TilePosition parameters");
                return false;
            }
        }
        else if (functionName == "DisableUniquelyAllowedMovement")
        {
            if (parameters.Count == 0)
            {
                // Unit 0 and destination (-1, -1) are the values written to clear the unique move.
                m_simulationMaster.GameBoard.UniqueMoveAllowedUnit = 0;
                m_simulationMaster.GameBoard.UniqueMoveAllowedDestination = new Vector2i(-1, -1);
            }
            else
            {
                Debug.LogError("DisableUniquelyAllowedMovement requires 0 parameters");
                return false;
            }
        }
        else if (functionName == "SetMovementPassThroughTile")
        {
            if (parameters.Count >= 1 && parameters[0] is bool)
            {
                bool enable = (bool)parameters[0];
                Vector2i? passThroughTile = null;
                if (parameters.Count >= 2 && parameters[1] is TilePosition)
                {
                    passThroughTile = ((TilePosition)parameters[1]).Position;
                }
                // False clears the pass-through tile even if one is given; true without a valid
                // second tile also stores null.
                m_simulationMaster.GameBoard.UniquePassThroughTile = enable ? passThroughTile : null;
            }
            else
            {
                Debug.LogError("SetMovementPassThroughTile requires bool and Tile parameter");
                return false;
            }
        }
        else if (functionName == "SetCommandQueuedFeedbackVisible")
        {
            if (parameters.Count == 1 && parameters[0] is bool)
            {
                // Inverted: visible feedback means the master's hide flag is false.
                m_simulationMaster.HideCommandQueueFeedback = !((bool)parameters[0]);
            }
            else
            {
                Debug.LogError("SetCommandQueuedFeedbackVisible requires 1 bool parameter");
                return false;
            }
        }
        else if (functionName == "SetSimulationPaused")
        {
            if (parameters.Count == 1 && parameters[0] is bool)
            {
                // Toggles only when the HUD's pause state differs from the request, so asking for
                // the current state does nothing.
                if (m_simulationMaster.BattleUI.IsPaused != ((bool)parameters[0]))
                {
                    m_simulationMaster.TogglePause();
                }
            }
            else
            {
                Debug.LogError("SetSimulationPaused requires 1 bool parameter");
                return false;
            }
        }
        else
        {
            //  Unknown global call
            return base.TryCallGlobalFunction(functionName, parameters, out returnValue);
        }

        // Reached after every handled name, including branches that only logged a warning or did
        // nothing.
        return true;
    }

    //  Calls functions on node descendants specific to a unitId.
    protected override bool TryCallUnitFunction(uint unitId, string functionName, List<System.Object> parameters, out System.Object returnValue)
    {
        returnValue = KragleExecutableBase.VoidReturnValue;

        //  Get the unit
        UnitCard unitCard = m_simulationMaster.GameBoard.GetUnitCard(unitId);
        // The unit is resolved before the name is checked, so even an unknown function on a
        // missing unit logs the missing-unit error.
        if (unitCard == null)
        {
            Debug.LogError("UnitCard is null: " + unitId + " cannot call function " + functionName);
            return false;
        }

        // These names are matched only in this class; an unknown name returns false without
        // logging and without reaching the base class.
        if (functionName == "GetTile")
        {
            if (parameters.Count == 0)
            {
                returnValue = unitCard.TilePosition;
            }
            else
            {
                Debug.LogError("GetTile requires no parameters");
                return false;
            }
        }
        else if (functionName == "GetBoard")
        {
            if (parameters.Count == 0)
            {
                // The board index is returned as an int, unlike GetTile, which returns the whole
                // TilePosition.
                returnValue = (int)unitCard.TilePosition.boardIndex;
            }
            else
            {
                Debug.LogError("GetBoard requires no parameters");
                return false;
            }
        }
        else if (functionName == "GetType")
        {
            if (parameters.Count == 0)
            {
                // The unit type comes back as its enum name string.
                returnValue = unitCard.UnitType.ToString();
            }
            else
            {
                Debug.LogError("GetType requires no parameters");
                return false;
            }
        }
        else
        {
            //  Not a known function.
            return false;
        }

        return true;
    }
    
}
