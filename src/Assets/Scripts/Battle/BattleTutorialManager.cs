/*
 * Runs scripted battle tutorials and positions a tutorial pointer. LoadTutorial looks up a mission
 * by id and fills a node factory with the core and tutorial script text. The factory gives every
 * custom "Kode" and "Dialog" node it builds the simulation master and this manager. The mission's
 * module is then loaded into a new KragleEnvironment. Battle code reports events through
 * OnTutorialEvent, which writes the event and its data into named environment values so that
 * script nodes react. OnJITTutorialEvent separately queues a just-in-time dialog when the current
 * stage fits that entry's range. SimulationMaster must be set before LoadTutorial, because the
 * factory takes the reference that is set at that moment.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleTutorialManager {
    public BattleTutorialManager() {
        m_simulationMaster = null;
        m_environment = null;
        m_active = false;
        m_skipIntro = false;
        m_holdBeforeBattleStart = false;
        m_mainUnitId = 0;

        // -1 means no mission is loaded. In OnJITTutorialEvent this stage passes only entries
        // whose MinStage and MaxStage are both negative.
        m_currentStage = -1;
        m_activeEffects = new Dictionary<string, SpecialEffectBase>();
    }

    public SimulationMaster SimulationMaster {
        get { return m_simulationMaster; }
        set { m_simulationMaster = value;  }
    }

    public bool TutorialActive {
        get { return m_active; }
        set { m_active = value;  }
    }

    public bool SkipIntro {
        get { return m_skipIntro; }
        set { m_skipIntro = value;  }
    }

    public bool HoldBeforeBattleStart {
        get { return m_holdBeforeBattleStart; }
        set { m_holdBeforeBattleStart = value; }
    }

    public Dictionary<string, SpecialEffectBase> ActiveEffects {
        get { return m_activeEffects; }
        set { m_activeEffects = value; }
    }

    /// <summary>
    /// An unknown id logs an error and returns before any state changes, so an inactive tutorial
    /// stays inactive. Otherwise the active flag, intro skip and stage are set before any script is
    /// read.
    /// </summary>
    public void LoadTutorial(string tutorialId) {
        TutorialManager.TutorialMission mission = GameMaster.Instance.TutorialManager.GetMission(tutorialId);

        if(mission == null) {
            Debug.LogError("Could not find tutorial mission " + tutorialId);
            return;
        }
        
        string moduleToLoad = mission.ScriptModule;
        m_active = true;
        m_skipIntro = true;
        m_currentStage = mission.Stage;

        string scriptsCore = GameMaster.Instance.FilePatcher.LoadStringFromFile("Common/GameData/KragleScriptsCore.txt");
        string scriptsTuts = GameMaster.Instance.FilePatcher.LoadStringFromFile("Common/GameData/KragleScriptsTutorials.txt");

        // The factory receives both references before any module is added, and every node it
        // creates later gets these same references.
        BattleTutorialKragleNodeFactory customNodeFactory = new BattleTutorialKragleNodeFactory();
        customNodeFactory.SimulationMaster = m_simulationMaster;
        customNodeFactory.TutorialManager = this;

        customNodeFactory.AddModulesFromScript(scriptsCore);
        customNodeFactory.AddModulesFromScript(scriptsTuts);

        // The environment is built only after both script texts are registered on the factory. A
        // second call replaces the previous environment with a new one.
        m_environment = new KragleEnvironment(customNodeFactory);
        m_environment.LoadModule(moduleToLoad);
    }

    public void LoadJITTs(int tutorialStage) {
    }

    /// <summary>
    /// Passes a null custom parameter, which suits the events that carry no unit data.
    /// </summary>
    public void OnTutorialEvent(string eventId) {
        OnTutorialEvent(eventId, null);
    }

    /// <summary>
    /// Does nothing until LoadTutorial has succeeded. Every event id is first written to the
    /// environment as a value of that same name, set to the trigger value. Ids without a branch
    /// below, such as TutorialEventDialogDismissed, get only this generic write.
    /// </summary>
    public void OnTutorialEvent(string eventId, object customParam) {
        if(m_active == false) {
            return;
        }

        if(m_environment != null) {
            m_environment.PropagateEnvironmentValue(eventId, m_environment.TriggerValue);

            if(eventId == TutorialEventPlayerSpawned) {
                // Copies the ids of board 0's units into a new list. The first entry becomes the
                // main unit that PointAtTarget uses for "MainUnit", "MainUnitATB" and
                // "MainUnitAbility". Those targets therefore rely on this event having already
                // fired.
                List<uint> unitIds = new List<uint>(m_simulationMaster.BattleSimulation.GetBoard(0).Units);
                // This is a brave assumption. The cutest, shiniest demon to save the world
                // will always appear in the player party because it knows who is best for the job.
                m_mainUnitId = unitIds[0];
                // The unit values are written before "inTrigger", so a node that acts on the
                // trigger already holds them.
                m_environment.PropagateEnvironmentValue("inUnitMain", m_mainUnitId);
                m_environment.PropagateEnvironmentValue("inUnitListParty", unitIds);
                m_environment.PropagateEnvironmentValue("inTrigger", m_environment.TriggerValue);
            }
            else if(eventId == TutorialEventEnemySpawned) {
                m_environment.PropagateEnvironmentValue("inTriggerEnemySpawned", m_environment.TriggerValue);
            }
            else if(eventId == TutorialEventUnitReady) {
                // The event's data goes out before its trigger, in the same order used by the
                // unit-related branches below. For example, a unit-ready event sets "inUnitReady"
                // to customParam, then fires "inTriggerUnitReady".
                m_environment.PropagateEnvironmentValue("inUnitReady", customParam);
                m_environment.PropagateEnvironmentValue("inTriggerUnitReady", m_environment.TriggerValue);
            }
            else if(eventId == TutorialEventUnitAttackStarted) {
                m_environment.PropagateEnvironmentValue("inUnitAttackStarted", customParam);
                m_environment.PropagateEnvironmentValue("inTriggerUnitAttackStarted", m_environment.TriggerValue);
            }
            else if(eventId == TutorialEventMinigameVisible) {
                m_environment.PropagateEnvironmentValue("inTriggerMinigameVisible", m_environment.TriggerValue);
            }
            else if(eventId == TutorialEventMinigameAtCrit) {
                m_environment.PropagateEnvironmentValue("inTriggerMinigameAtCrit", m_environment.TriggerValue);
            }
            else if(eventId == TutorialEventContextMenuShown) {
                m_environment.PropagateEnvironmentValue("inTriggerContextMenuShown", m_environment.TriggerValue);
            }
            else if(eventId == TutorialEventContextMenuHidden) {
                m_environment.PropagateEnvironmentValue("inTriggerContextMenuHidden", m_environment.TriggerValue);
            }
            else if(eventId == TutorialEventContextMenuAbility) {
                m_environment.PropagateEnvironmentValue("inTriggerContextMenuAbility", m_environment.TriggerValue);
            }
            else if(eventId == TutorialEventAbilityVisualsDone) {
                m_environment.PropagateEnvironmentValue("inTriggerAbilityVisualsDone", m_environment.TriggerValue);
            }
            else if(eventId == TutorialEventUnitDied) {
                m_environment.PropagateEnvironmentValue("inUnitDied", customParam);
                m_environment.PropagateEnvironmentValue("inTriggerUnitDied", m_environment.TriggerValue);
            }
            else if(eventId == TutorialEventUnitMoved) {
                m_environment.PropagateEnvironmentValue("inUnitMoved", customParam);
                m_environment.PropagateEnvironmentValue("inTriggerUnitMoved", m_environment.TriggerValue);
            }
            else if(eventId == TutorialEventContextMenuMove) {
                m_environment.PropagateEnvironmentValue("inUnitContextMove", customParam);
                m_environment.PropagateEnvironmentValue("inTriggerContextMove", m_environment.TriggerValue);
            }
            else if(eventId == TutorialEventTouchMenuOn) {
                m_environment.PropagateEnvironmentValue("inUnitTouchMenuOn", customParam);
                m_environment.PropagateEnvironmentValue("inTriggerTouchMenuOn", m_environment.TriggerValue);
            }
            else if(eventId == TutorialEventTouchMenuOff) {
                m_environment.PropagateEnvironmentValue("inTriggerTouchMenuOff", m_environment.TriggerValue);
            }
            else if(eventId == TutorialEventGameFinished) {
                m_environment.PropagateEnvironmentValue("inTriggerGameFinished", m_environment.TriggerValue);
            }
        }
    }

    /// <summary>
    /// Passes a null custom parameter. The JIT lookup below does not use customParam.
    /// </summary>
    public void OnJITTutorialEvent(string eventId) {
        OnJITTutorialEvent(eventId, null);
    }

    /// <summary>
    /// Does not check TutorialActive. A JIT entry is shown when its event id is found and the stage
    /// is in range. A negative MinStage or MaxStage means that side has no limit. MinStage is
    /// inclusive and MaxStage is exclusive, and a MaxStage limit also needs a loaded stage.
    /// Example: with MinStage 2 and MaxStage 5, stages 2 to 4 show the dialog, stage 5 does not,
    /// and stage -1 does not.
    /// </summary>
    public void OnJITTutorialEvent(string eventId, object customParam) {
        TutorialManager.TutorialJIT jitTutorial = GameMaster.Instance.TutorialManager.GetJITWithEventId(eventId);
        if(jitTutorial != null) {
            if(jitTutorial.MinStage < 0 || m_currentStage >= jitTutorial.MinStage) {
                if(jitTutorial.MaxStage < 0 || (m_currentStage >= 0 && m_currentStage < jitTutorial.MaxStage)) {
                    m_simulationMaster.EnqueueVisualTask(new VisualTaskJITTutorialDialog(jitTutorial.JITId));
                }
            }
        }
    }

    /// <summary>
    /// Scales the viewport point (0 to 1 from the bottom-left) by the canvas RectTransform's
    /// sizeDelta, taken as the canvas size. Depth is dropped. Example: viewport (0.5, 0.25) on a
    /// 1920x1080 canvas gives (960, 270).
    /// </summary>
    public Vector2 WorldSpaceToCanvasSpace(Vector3 worldSpacePos) {
        Camera uiCam = m_simulationMaster.BattleCamera;
        Vector3 viewportPos = uiCam.WorldToViewportPoint(worldSpacePos);
        Vector2 canvasSize = (m_simulationMaster.BattleUI.UICanvas.transform as RectTransform).sizeDelta;
        Vector2 canvasSpacePos = new Vector2(viewportPos.x * canvasSize.x, viewportPos.y * canvasSize.y);
        return canvasSpacePos;
    }

    /// <summary>
    /// Each target name is tested by its own if rather than an else chain, so the last match wins.
    /// An unknown or malformed name, or a minigame target with no GenericMinigame running, leaves
    /// the position and offset at zero. The pointer is still sent to the canvas origin in that
    /// case.
    /// </summary>
    public void PointAtTarget(TutorialPointer pointer, string target, int dir) {

        Vector2 canvasSize = (m_simulationMaster.BattleUI.UICanvas.transform as RectTransform).sizeDelta;
        Vector2 canvasSpacePos = Vector2.zero;
        float offsetInPx = 0.0f;

        // Main unit
        if(target == "MainUnit") {
            UnitCard unitCard = m_simulationMaster.GameBoard.GetUnitCard(m_mainUnitId);
            // The tile rect is in the board's local space. Its center goes through the board's
            // localToWorldMatrix to reach world space before the canvas conversion.
            Rect localRekt = unitCard.GameBoard.GetLocalRectForTile(unitCard.TilePosition.boardIndex, unitCard.TilePosition.Position);
            Matrix4x4 mat = unitCard.GameBoard.transform.localToWorldMatrix;
            Vector3 worldSpacePos = new Vector3(localRekt.center.x, localRekt.center.y, 0.0f);
            canvasSpacePos = WorldSpaceToCanvasSpace(mat.MultiplyPoint(worldSpacePos));
        }

        // ATB gauge of the main
        if(target == "MainUnitATB") { 
            UnitCard unitCard = m_simulationMaster.GameBoard.GetUnitCard(m_mainUnitId);
            Rect localRekt = unitCard.GameBoard.GetLocalRectForTile(unitCard.TilePosition.boardIndex, unitCard.TilePosition.Position);
            Matrix4x4 mat = unitCard.GameBoard.transform.localToWorldMatrix;
            // Shifts the point right by 0.4 of the tile width. The tile edge is at 0.5, so on a
            // 100-wide tile the point lands 40 units right of center, 10 short of the edge.
            Vector3 worldSpacePos = new Vector3(localRekt.center.x + localRekt.size.x * 0.4f, localRekt.center.y, 0.0f);
            canvasSpacePos = WorldSpaceToCanvasSpace(mat.MultiplyPoint(worldSpacePos));
        }

        // Minigame cursor
        if(target == "MinigameCursor") {
            GenericMinigame minigame = m_simulationMaster.MinigameManager.CurrentMinigame as GenericMinigame;
            // The cast yields null when the current minigame is not a GenericMinigame, and the
            // pointer then stays at zero.
            if(minigame != null) {
                // Only the two minigame targets set a pointer offset, at 10% of the canvas width
                // (192 px on a 1920-wide canvas). Every other target passes 0.
                offsetInPx = canvasSize.x * 0.1f;
                // Adds a small nudge of 0.4% of the canvas width to the cursor position, which is
                // about 7.7 px at 1920.
                canvasSpacePos = WorldSpaceToCanvasSpace(minigame.GetCursorWorldPos()) + new Vector2(canvasSize.x * 0.004f, 0.0f);
            }
        }

        // Minigame critical area
        if(target == "MinigameCritWindow") {
            GenericMinigame minigame = m_simulationMaster.MinigameManager.CurrentMinigame as GenericMinigame;
            if(minigame != null) {
                offsetInPx = canvasSize.x * 0.1f;
                canvasSpacePos = WorldSpaceToCanvasSpace(minigame.GetCritWindowWorldPos());
            }
        }

        // Super meter
        if(target == "SuperMeter") {
            // Raised by 20% of the canvas height above the meter, for example 216 px on a
            // 1080-high canvas.
            canvasSpacePos = WorldSpaceToCanvasSpace(m_simulationMaster.BattleUI.GetSuperMeterWorldSpacePos()) + new Vector2(0.0f, canvasSize.y * 0.2f);
        }

        // Hit/pass streak
        if(target == "StreakCounter") {
            canvasSpacePos = WorldSpaceToCanvasSpace(m_simulationMaster.BattleUI.GetHitStreakWorldSpacePos()) + new Vector2(canvasSize.x * 0.05f, 0.0f);
        }

        // Context menu unit button
        if(target == "MainUnitAbility") {
            UnitCard unitCard = m_simulationMaster.GameBoard.GetUnitCard(m_mainUnitId);
            Rect localRekt = unitCard.GameBoard.GetLocalRectForTile(unitCard.TilePosition.boardIndex, unitCard.TilePosition.Position);
            Matrix4x4 mat = unitCard.GameBoard.transform.localToWorldMatrix;
            Vector3 worldSpacePos = new Vector3(localRekt.center.x, localRekt.center.y, 0.0f);
            // Uses the same tile center as "MainUnit", raised by 10% of the canvas height.
            canvasSpacePos = WorldSpaceToCanvasSpace(mat.MultiplyPoint(worldSpacePos)) + new Vector2(0.0f, canvasSize.y * 0.1f);
        }

        // Closest tile to enemy
        if(target == "FrontTile") {
            // Fixed tile (1, 0) on board 0, converted the same way as a "Tile_x_y" target.
            Rect localRekt = m_simulationMaster.GameBoard.GetLocalRectForTile(0, new Vector2i(1, 0));
            Matrix4x4 mat = m_simulationMaster.GameBoard.transform.localToWorldMatrix;
            Vector3 worldSpacePos = new Vector3(localRekt.center.x, localRekt.center.y, 0.0f);
            canvasSpacePos = WorldSpaceToCanvasSpace(mat.MultiplyPoint(worldSpacePos));
        }

        // Furthest tile to enemy
        if(target == "BackTile") {
            // Fixed tile (1, 2) on board 0.
            Rect localRekt = m_simulationMaster.GameBoard.GetLocalRectForTile(0, new Vector2i(1, 2));
            Matrix4x4 mat = m_simulationMaster.GameBoard.transform.localToWorldMatrix;
            Vector3 worldSpacePos = new Vector3(localRekt.center.x, localRekt.center.y, 0.0f);
            canvasSpacePos = WorldSpaceToCanvasSpace(mat.MultiplyPoint(worldSpacePos));
        }


        if(target.StartsWith("Tile_")) {
            // "Tile_3_4" splits into three parts and points at tile (3, 4) on board 0. "Tile_3"
            // and "Tile_3_4_5" have the wrong part count, and "Tile_a_4" fails to parse, so all
            // three leave the position at zero.
            string[] words = target.Split('_');
            int x, y;
            if(words.Length == 3 && int.TryParse(words[1], out x) && int.TryParse(words[2], out y)) {
                Rect localRekt = m_simulationMaster.GameBoard.GetLocalRectForTile(0, new Vector2i(x, y));
                Matrix4x4 mat = m_simulationMaster.GameBoard.transform.localToWorldMatrix;
                Vector3 worldSpacePos = new Vector3(localRekt.center.x, localRekt.center.y, 0.0f);
                canvasSpacePos = WorldSpaceToCanvasSpace(mat.MultiplyPoint(worldSpacePos));
            }
        }

        if(target.StartsWith("Unit_")) {
            string[] words = target.Split('_');
            uint unitId;
            // "Unit_12" points at unit 12 on whichever board that unit's card is on. Parsing as
            // uint rejects negative ids, which then leave the position at zero.
            if(words.Length == 2 && uint.TryParse(words[1], out unitId)) {
                UnitCard unitCard = m_simulationMaster.GameBoard.GetUnitCard(unitId);
                Rect localRekt = unitCard.GameBoard.GetLocalRectForTile(unitCard.TilePosition.boardIndex, unitCard.TilePosition.Position);
                Matrix4x4 mat = unitCard.GameBoard.transform.localToWorldMatrix;
                Vector3 worldSpacePos = new Vector3(localRekt.center.x, localRekt.center.y, 0.0f);
                canvasSpacePos = WorldSpaceToCanvasSpace(mat.MultiplyPoint(worldSpacePos));
            }
        }

        if(target == "AP") {
            canvasSpacePos = WorldSpaceToCanvasSpace(m_simulationMaster.BattleUI.GetAPMeterWorldSpacePos());
        }

        if(target == "ElementWheelRGB") {
            // The two element wheels use mirrored offsets. Both are raised by 10% of the canvas
            // height, and RGB moves right while YP moves left by 7.5% of the width.
            canvasSpacePos = WorldSpaceToCanvasSpace(m_simulationMaster.BattleUI.GetElementWheelRGBWorldSpacePos()) + new Vector2(canvasSize.x * 0.075f, canvasSize.y * 0.1f);
        }
        if(target == "ElementWheelYP") {
            canvasSpacePos = WorldSpaceToCanvasSpace(m_simulationMaster.BattleUI.GetElementWheelYPWorldSpacePos()) + new Vector2(-canvasSize.x * 0.075f, canvasSize.y * 0.1f);
        }

        if(target == "Pause") {
            // The offset is zero on both axes, so this is the plain converted position of the
            // pause button.
            canvasSpacePos = WorldSpaceToCanvasSpace(m_simulationMaster.BattleUI.GetPauseWorldSpacePos()) + new Vector2(canvasSize.x * 0.0f, canvasSize.y * 0.0f);
        }

        // The direction is passed through unchanged, along with the offset set above.
        pointer.PointAtPosition(canvasSpacePos, dir, offsetInPx);
    }

    private SimulationMaster m_simulationMaster;
    private KragleEnvironment m_environment;

    /// <summary>
    /// Set from the mission in LoadTutorial and compared against JIT stage bounds.
    /// </summary>
    private int m_currentStage;
    private bool m_active;
    private bool m_skipIntro;
    private bool m_holdBeforeBattleStart;

    /// <summary>
    /// Only exposed through ActiveEffects. This class never reads or fills the dictionary.
    /// </summary>
    private Dictionary<string, SpecialEffectBase> m_activeEffects;
    /// <summary>
    /// Stays 0 until the player-spawned event records the first unit on board 0.
    /// </summary>
    private uint m_mainUnitId;

    /// <summary>
    /// Event ids are compared with ==, which compares string values in C#. OnTutorialEvent also
    /// writes each id into the environment under its own name, so these values double as names that
    /// scripts can read.
    /// </summary>
    public const string TutorialEventPlayerSpawned = "eventPlayerSpawned";
    public const string TutorialEventEnemySpawned = "eventEnemySpawned";
    public const string TutorialEventDialogDismissed = "eventDialogDismissed";

    public const string TutorialEventUnitReady = "eventUnitReady";
    public const string TutorialEventUnitAttackStarted = "eventUnitAttackStarted";

    public const string TutorialEventMinigameVisible = "eventMinigameVisible";
    public const string TutorialEventMinigameAtCrit = "eventMinigameAtCrit";

    public const string TutorialEventContextMenuShown = "eventContextMenuShown";
    public const string TutorialEventContextMenuHidden = "eventContextMenuHidden";
    public const string TutorialEventContextMenuAbility = "eventContextMenuAbility";

    public const string TutorialEventAbilityVisualsDone = "eventAbilityVisualsDone";

    public const string TutorialEventUnitDied = "eventUnitDied";

    public const string TutorialEventUnitMoved = "eventUnitMoved";
    public const string TutorialEventContextMenuMove = "eventContextMenuMove";

    public const string TutorialEventTouchMenuOn = "eventTouchMenuOn";
    public const string TutorialEventTouchMenuOff = "eventTouchMenuOff";

    public const string TutorialEventGameFinished = "eventGameFinished";

    /// <summary>
    /// These ids go to OnJITTutorialEvent, which looks them up through GetJITWithEventId.
    /// </summary>
    public const string JITTutorialEventAutoRevive = "JITAutoRevive";
    public const string JITTutorialEventNoAttackTarget = "JITNoAttackTarget";
    public const string JITTutorialEventSuperEffective = "JITSuperEffective";
    public const string JITTutorialEventMaxSuper = "JITMaxSuper";
    public const string JITTutorialEventComboStreak = "JITComboStreak";
    public const string JITTutorialEventLowHealth = "JITLowHealth";
}

/// <summary>
/// Builds the two tutorial-specific node types and hands every other type name to the base factory.
/// References are copied into each node when it is created, so changing these properties later does
/// not affect nodes that already exist.
/// </summary>
public class BattleTutorialKragleNodeFactory : KragleNodeFactory {
    public BattleTutorialKragleNodeFactory() {
    }

    public SimulationMaster SimulationMaster {
        get { return m_simulationMaster; }
        set { m_simulationMaster = value;  }
    }

    public BattleTutorialManager TutorialManager {
        get { return m_tutorialManager; }
        set { m_tutorialManager = value;  }
    }
    
    public override KragleNode CreateNode(string type) {
        if(type == "Kode") {
            return new KragleNodeTutorialsKode() { SimulationMaster = m_simulationMaster, TutorialManager = m_tutorialManager };
        }
        else if(type == "Dialog") {
            return new KragleNodeShowDialog() { SimulationMaster = m_simulationMaster, TutorialManager = m_tutorialManager};
        }

        return base.CreateNode(type);
    }

    private SimulationMaster m_simulationMaster;
    private BattleTutorialManager m_tutorialManager;
}


/// <summary>
/// A script node that shows a localized tutorial dialog when triggered. It passes the trigger on at
/// once, then fires "outTriggerDismissed" once that dialog is dismissed. A trigger on
/// "inTriggerDismiss" dismisses the dialog from script.
/// </summary>
public class KragleNodeShowDialog : KragleNode {
    public KragleNodeShowDialog() {
        m_tutorialManager = null;
        m_simulationMaster = null;
        m_portraitName = null;
    }

    public SimulationMaster SimulationMaster {
        get { return m_simulationMaster; }
        set { m_simulationMaster = value;  }
    }

    public BattleTutorialManager TutorialManager {
        get { return m_tutorialManager; }
        set { m_tutorialManager = value;  }
    }

    public override void Reconstruct(KragleEnvironment environment, KragleNodeDefinition definition) {
        base.Reconstruct(environment, definition);
    }

    /// <summary>
    /// A "portrait" socket only caches a string value, and a non-string value is ignored. The
    /// cached name then takes priority over the node's "portrait" property on the next trigger.
    /// </summary>
    public override void OnSocketUpdated(KragleSocketBase socket, string connectionName) {
        if(socket.Name == "portrait") {
            if(socket.Value is string) {
                m_portraitName = (string)socket.Value;
            }
        }

        // Only the environment's trigger value fires the node, so any other value arriving on the
        // trigger socket is ignored.
        if(socket.Name == StandardInTrigger) {
            if(socket.Value == m_environment.TriggerValue) {
                string textKey = null;
                string portraitName = m_portraitName;
                bool tapToProgress = true;
                int zone = -1;

                if(TryGetStringProperty("text", out textKey) == false) {
                    textKey = null;
                }

                // The portrait falls back from the cached socket value to the property, then to
                // "mythica".
                if(string.IsNullOrEmpty(portraitName)) {
                    if(TryGetStringProperty("portrait", out portraitName) == false) {
                        portraitName = "mythica";
                    }
                }

                if(TryGetBoolProperty("tapToProgress", out tapToProgress) == false) {
                    tapToProgress = true;
                }

                // The -1 initializer never survives, because a missing "zone" property makes it 2.
                if(TryGetIntProperty("zone", out zone) == false) {
                    zone = 2;
                }
                
                // With no "text" key no dialog is shown, but the out trigger below still fires.
                if(string.IsNullOrEmpty(textKey) == false) {
                    TutorialDialog tutDialog = m_simulationMaster.BattleUI.TutorialDialog;

                    tutDialog.DefaultButtonEnabled = tapToProgress;
                    // The handler stays subscribed until OnDismiss sees this node's message id.
                    tutDialog.OnDialogDismissed += OnDismiss;

                    m_messageInstance = tutDialog.ShowText(Localization.Instance.Get(textKey), zone, portraitName);
                    m_simulationMaster.EnqueueVisualTask(new VisualTaskTutorialDialog(m_messageInstance));
                }

                // Sent right after the dialog is queued, without waiting for it to close. Scripts
                // that must wait use "outTriggerDismissed".
                SendValue(StandardOutTrigger, m_environment.TriggerValue);
            }
        }

        if(socket.Name == "inTriggerDismiss") {
            if(socket.Value == m_environment.TriggerValue) {
                // Dismisses the most recently shown message of this node, using the stored
                // instance id.
                m_simulationMaster.BattleUI.TutorialDialog.Dismiss(m_messageInstance);
            }
        }
    }

    /// <summary>
    /// The dialog raises this for every dismissed message, so the id check keeps the node from
    /// reacting to other nodes' dialogs. It unsubscribes before sending, so it fires
    /// "outTriggerDismissed" only once per shown message.
    /// </summary>
    private void OnDismiss(int messageInstanceId) {
        if(m_messageInstance == messageInstanceId) {
            m_simulationMaster.BattleUI.TutorialDialog.OnDialogDismissed -= OnDismiss;
            SendValue("outTriggerDismissed", m_environment.TriggerValue);
        }
    }

    public override void Cleanup() {
        base.Cleanup();
    }

    protected BattleTutorialManager m_tutorialManager;
    protected SimulationMaster m_simulationMaster;
    /// <summary>
    /// Holds 0 until the first dialog is shown, and after that always holds the latest id returned
    /// by ShowText.
    /// </summary>
    private int m_messageInstance;
    private string m_portraitName;
}
