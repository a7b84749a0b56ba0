/*
 * A graph node that runs a script built from its definition's KodeStatement. Reconstruct turns
 * that statement into an executable and rebuilds the per-node dictionaries and output list.
 * OnSocketUpdated caches every non-trigger input by socket name. When the standard in-trigger
 * arrives carrying the environment's trigger value, it runs the executable with this node passed
 * in, then sends whatever pairs are in the output list. The public methods (SetVariable,
 * FireTrigger, FireValue, TryGetVariable, TryGetMember, TryCallFunction) let code holding the node
 * read variables and wires, send values, and call built-in functions. TryCallFunction routes each
 * call by target type: null goes to the global functions, lists to the list functions,
 * TilePosition to the tile functions, and uint to the unit functions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;


/// <summary>
/// A node that allows for the user to script within a Kragle graph
/// </summary>
public class KragleNodeKode : KragleNode
{
    // Keep these values around so we can use them in our kode's evaluation
    private Dictionary<string, object> m_inputValues;
    /// <summary>
    /// Pairs of wire name and value that are sent, in list order, after each execution finishes; it
    /// is emptied before every run.
    /// </summary>
    private List<KeyValuePair<string, object>> m_outputList;

    // We need to know what our pre-generated meep tank is, assuming the kode was already compiled
    private Dictionary<string, object> m_localVariables;

    // This is our generated executable
    private KragleExecutableBase m_executable;

    /// <summary>
    /// Default constructor, less not be used
    /// </summary>
    public KragleNodeKode()
    {
    }


    //////////////////////////////////////////////////////////////////////////////////////
    /// KragleNode Overrides
    //////////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// State Get; Called whenever a KragleGraph wants to re-instantiate this node.  
    /// The ever-present <paramref name="definition"/> can be used to alter how the node reconstructs itself
    /// </summary>
    /// <param name="environment">Environment for which this node was created</param>
    /// <param name="definition">Definition used to obtain this node</param>
    public override void Reconstruct(KragleEnvironment environment, KragleNodeDefinition definition)
    {
        // The base reconstruct runs first, then all per-run state is created fresh, so
        // re-instantiating the node discards earlier local variables and cached inputs.
        base.Reconstruct(environment, definition);

        m_inputValues = new Dictionary<string, object>();
        m_outputList = new List<KeyValuePair<string, object>>();

        // Local variables written through SetVariable live here and shadow input wires of the same
        // name in TryGetVariable.
        m_localVariables = new Dictionary<string, object>();

        // Generation failures are reported through this error object rather than by an exception,
        // so the node is still created when the script is broken.
        KragleKodeError error = new KragleKodeError();
        m_executable = definition.KodeStatement.GenerateExecutable(error);

        if (error.HasError)
        {
            // The message is followed by a debug print of the statement tree at depth 0, so the
            // failing script can be inspected in the log.
            Debug.LogError("Failed to instantiate kragle kode: " + error.Message);
            Debug.Log(definition.KodeStatement.DebugPrint(0));
        }
    }

    /// <summary>
    /// Event handler for when a wire has been updated with a new piece of data
    /// </summary>
    /// <param name="socket">Socket that updated</param>
    /// <param name="connectionName">Internal hash name of connection</param>
    public override void OnSocketUpdated(KragleSocketBase socket, string connectionName)
    {
        // Any value other than the standard trigger value is only cached under the socket's name,
        // and a later value on the same socket overwrites the earlier one; nothing runs for a data
        // update.
        if (socket.Value != StandardTriggerValue)
        {
            m_inputValues[socket.Name] = socket.Value;
            return;
        }

        // Trigger values arriving on any socket other than the standard in-trigger are dropped
        // without being cached.
        if(socket.Name != StandardInTrigger)
            return;

        // The script runs only when the in-trigger carries the environment's trigger value; any
        // other value on that socket is ignored.
        if (socket.Value != m_environment.TriggerValue)
            return;

        // With no executable the trigger is consumed silently, and no output or trigger is sent.
        if (m_executable != null)
        {
            // Clear out the output list.
            m_outputList.Clear();

            // Execute our code
            object returnValue;
            // The return value and the task state produced by the run are not read afterwards.
            KragleExecutableBase.StackTask taskState;
            m_executable.Execute(this, out returnValue, out taskState);

            // Fire out the first trigger since our code finished
            List<KeyValuePair<string, object>> m_newOutputList = new List<KeyValuePair<string, object>>(m_outputList);
            // Sending from a copy and clearing the shared list first means that pairs added to
            // m_outputList while these values are being sent do not change the loop being iterated
            // and are not sent in this pass.
            m_outputList.Clear();

            foreach (KeyValuePair<string, object> wireData in m_newOutputList)
            {
                // Pairs are sent in the order they were added, so a wire named twice receives both
                // values, the later one last.
                SendValue(wireData.Key, wireData.Value);
            }
        }
    }

    /// <summary>
    /// Strong warning, internal use only. Use only if you know what you're doing.
    /// </summary>
    /// <param name="varName"></param>
    /// <param name="value"></param>
    public void SetVariable(string varName, object value)
    {
        // An existing variable of the same name is overwritten. Because TryGetVariable checks
        // locals before wires, setting a variable named after an input wire hides that wire's
        // value from the script.
        m_localVariables[varName] = value;
    }

    /// <summary>
    /// Strong warning, internal use only. Use only if you know what you're doing.
    /// </summary>
    /// <param name="wireName"></param>
    public void FireTrigger(string wireName)
    {
        // Sends the node's standard trigger value, not the environment's TriggerValue, down the
        // named wire.
        SendValue(wireName, StandardTriggerValue);
    }

    /// <summary>
    /// Strong warning, internal use only. Use only if you know what you're doing.
    /// </summary>
    /// <param name="wireName"></param>
    /// <param name="value"></param>
    public void FireValue(string wireName, object value)
    {
        // Sends the value straight away rather than queuing it in m_outputList.
        SendValue(wireName, value);
    }

    /// <summary>
    /// Looks up a local kode variable, falling back to an input wire of the same name
    /// </summary>
    /// <param name="varName">Variable or wire name to look up</param>
    /// <param name="value">Value found, if any</param>
    /// <returns>True if we were successful, false otherwise</returns>
    public bool TryGetVariable(string varName, out object value)
    {
        // Try to get our local value
        if (!m_localVariables.TryGetValue(varName, out value))
        {
            // Try to get our input wire value
            if (!TryGetInputObject(varName, out value))
            {
                // When neither lookup finds the name, a warning is logged and false is returned;
                // the out value is whatever TryGetInputObject left in it.
                Debug.LogWarning("Could not find local variable or wire named '" + varName + "'");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Attempts to get a value from an object
    /// </summary>
    /// <param name="target">Target object to operate on</param>
    /// <param name="memberName">Data member/property to get</param>
    /// <param name="returnValue">Result of data member/property get</param>
    /// <returns>True if we were successful, false otherwise</returns>
    public virtual bool TryGetMember(object target, string memberName, out object returnValue)
    {
        // The base node exposes no readable members on any object, so every member read fails with
        // a void result unless a subclass overrides this method.
        returnValue = KragleExecutableBase.VoidReturnValue;
        return false;
    }

    /// <summary>
    /// Attempts to call a function on a target object.  
    /// A null target indicates a global function and
    /// every other object is its own type (lists, Tiles, units)
    /// </summary>
    /// <param name="target">Target object of function call</param>
    /// <param name="functionName">Function to call on <paramref name="target"/></param>
    /// <param name="parameters">Parameters in parameter order</param>
    /// <param name="returnValue">Result of function (possibly void)</param>
    /// <returns>True if we were successful, false otherwise</returns>
    public virtual bool TryCallFunction(object target, string functionName, List<object> parameters, out object returnValue)
    {
        // The result defaults to void, so a function that returns nothing still hands back a
        // defined value when it succeeds.
        returnValue = KragleExecutableBase.VoidReturnValue;

        // Everything thats not static is going to grab its function from here.

        // Global functions
        if (target == null)
        {
            // A null target is the only way to reach the global functions; if the name is unknown
            // there, the type checks below all fail for null and the call returns false.
            if (TryCallGlobalFunction(functionName, parameters, out returnValue))
                return true;
        }

        // Lists
        if (target is System.Collections.IList)
        {
            // Any list type matches, because the test is against the non-generic IList. For
            // example, a List<int> made by MakeIntList and called with "Size" is handled by
            // TryCallListFunction.
            System.Collections.IList targetList = target as System.Collections.IList;
            if (TryCallListFunction(targetList, functionName, parameters, out returnValue))
                return true;
        }

        // Tiles
        if (target is TilePosition)
        {
            // TilePosition values are unboxed from object here, so tile functions work on a copy
            // of the position.
            if (TryCallTileFunction((TilePosition)target, functionName, parameters, out returnValue))
                return true;
        }

        // Units
        if (target is uint)
        {
            // Units are represented by bare uint ids, such as the 0 returned by MakeNullUnit, so
            // any boxed uint is treated as a unit id.
            if (TryCallUnitFunction((uint)target, functionName, parameters, out returnValue))
                return true;
        }

        // Reached when no handler accepted the target type and function name, or when the handler
        // for the target's category returned false.
        return false;
    }

    /// <summary>
    /// State Set; Called before a KragleGraph deletes this node.  
    /// Use this to clean up any "global state" or other objects
    /// </summary>
    public override void Cleanup()
    {
        // After cleanup the collections are null, so the node must be reconstructed before it
        // handles socket updates or script calls again.
        m_inputValues = null;
        m_outputList = null;

        m_localVariables = null;

        // Local state is released before the base cleanup runs, mirroring Reconstruct, which runs
        // the base step first.
        base.Cleanup();
    }

    /// <summary>
    /// Used by the math functions to accept either numeric type the scripts use, and nothing else.
    /// </summary>
    protected bool IsFxOrInt(object o)
    {
        return (o is Fx || o is int);
    }

    protected Fx AsFx(object o)
    {
        // The int is converted to Fx through the implicit conversion implied by the Fx return
        // type, so AsFx(3) yields the Fx value 3.
        if (o is int) return (int)o;
        if (o is Fx) return (Fx)o;

        // Any other input yields Fx zero, which is why callers check IsFxOrInt before converting.
        return (Fx)0;
    }

    /// <summary>
    /// Each recognised name either validates its parameters and sets returnValue, or logs an error
    /// and returns false. An unrecognised name returns false without logging. A function with no
    /// result still succeeds and returns the void value.
    /// </summary>
    protected virtual bool TryCallGlobalFunction(string functionName, List<object> parameters, out object returnValue)
    {
        returnValue = KragleExecutableBase.VoidReturnValue;

        if (functionName == "Log")
        {
            // Parameters are concatenated with ", " between them; for example, Log(3, "hit")
            // prints "3, hit". Null parameters concatenate as empty text, and Log with no
            // parameters prints an empty line.
            string str = String.Empty;
            for (int i = 0; i < parameters.Count; ++i)
            {
                str += parameters[i];
                if (i < parameters.Count - 1)
                {
                    str += ", ";
                }
            }

            Debug.Log(str);
        }
        else if (functionName == "SetGlobal")
        {
            if (parameters.Count == 2 && parameters[0] is string)
            {
                // Writes into the environment's shared dictionary, so the value is visible to
                // every node holding that environment, and an existing entry of the same name is
                // replaced.
                m_environment.GlobalVariables[parameters[0] as string] = parameters[1];
            }
            else
            {
                Debug.LogError("SetGlobal requires 2 params, first of which must be a string");
                return false;
            }
        }
        else if (functionName == "GetGlobal")
        {
            string globalName;
            if (parameters.Count == 1 && parameters[0] is string)
            {
                globalName = parameters[0] as string;
                // The stored object is returned as-is. On a miss, returnValue holds whatever
                // TryGetValue left, and false is returned after the error is logged.
                if (!m_environment.GlobalVariables.TryGetValue(globalName, out returnValue))
                {
                    Debug.LogError("Could not find global " + globalName);
                    return false;
                }
            }
            else
            {
                Debug.LogError("GetGlobal requires 1 string param");
                return false;
            }
        }
        else if (functionName == "AsInt")
        {
            if (parameters.Count == 1)
            {
                object param = parameters[0];
                // Null is rejected before the type checks so that the error message below can
                // safely call GetType.
                if (param == null)
                {
                    Debug.LogError("null param to AsInt");
                    return false;
                }

                if (param is int)
                {
                    returnValue = (int)param;
                }
                else if (param is Fx)
                {
                    // Fx is narrowed to int through the Fx type's explicit conversion.
                    returnValue = (int)((Fx)param);
                }
                else
                {
                    Debug.LogError("AsInt can only accept int or Fx, not " + param.GetType());
                    return false;
                }
            }
            else
            {
                Debug.LogError("AsInt requires 1 param");
                return false;
            }
        }
        else if (functionName == "AsFx")
        {
            if (parameters.Count == 1)
            {
                object param = parameters[0];
                if (param == null)
                {
                    Debug.LogError("null param to AsFx");
                    return false;
                }

                if (param is int)
                {
                    // The int is boxed back as Fx, so later is-Fx checks and Fx arithmetic in
                    // other functions accept it.
                    returnValue = (Fx)(int)param;
                }
                else if (param is Fx)
                {
                    returnValue = (Fx)param;
                }
                else
                {
                    Debug.LogError("AsFx can only accept int or Fx, not " + param.GetType());
                    return false;
                }
            }
            else
            {
                Debug.LogError("AsFx requires 1 param");
                return false;
            }
        }
        else if (functionName == "MakeTile")
        {
            // All three arguments must be boxed ints; the board number is cast to uint for the
            // TilePosition constructor. Fx arguments are rejected even when they hold whole
            // numbers.
            if (parameters.Count == 3 && parameters[0] is int && parameters[1] is int && parameters[2] is int)
            {
                int x = (int)parameters[0];
                int y = (int)parameters[1];
                int board = (int)parameters[2];
                returnValue = new TilePosition(x, y, (uint)board);
            }
            else
            {
                Debug.LogError("NewTile requires 3 int params");
                return false;
            }
        }
        else if (functionName == "MakeNullUnit")
        {
            if (parameters.Count == 0)
            {
                // Zero is the id that stands for no unit; it is returned as a uint, so
                // TryCallFunction routes later calls on it to the unit functions.
                returnValue = (uint)0;
            }
            else
            {
                Debug.LogError("MakeNullUnit requires 0 params");
                return false;
            }
        }
        else if (functionName == "MakeBoolList")
        {
            if (parameters.Count == 0)
            {
                // Each Make*List function returns a strongly typed list, so the later is-List
                // checks, such as List<TilePosition> in FilterTilesInRow, match. Adding a value of
                // the wrong element type through IList throws an ArgumentException.
                returnValue = new List<bool>();
            }
            else
            {
                Debug.LogError("MakeBoolList requires 0 params");
                return false;
            }
        }
        else if (functionName == "MakeIntList")
        {
            if (parameters.Count == 0)
            {
                returnValue = new List<int>();
            }
            else
            {
                Debug.LogError("MakeIntList requires 0 params");
                return false;
            }
        }
        else if (functionName == "MakeFxList")
        {
            if (parameters.Count == 0)
            {
                returnValue = new List<Fx>();
            }
            else
            {
                Debug.LogError("MakeFxList requires 0 params");
                return false;
            }
        }
        else if (functionName == "MakeStringList")
        {
            if (parameters.Count == 0)
            {
                returnValue = new List<string>();
            }
            else
            {
                Debug.LogError("MakeStringList requires 0 params");
                return false;
            }
        }
        else if (functionName == "MakeTileList")
        {
            if (parameters.Count == 0)
            {
                returnValue = new List<TilePosition>();
            }
            else
            {
                Debug.LogError("MakeTileList requires 0 params");
                return false;
            }
        }
        else if (functionName == "MakeUnitList")
        {
            if (parameters.Count == 0)
            {
                returnValue = new List<uint>();
            }
            else
            {
                Debug.LogError("MakeUnitList requires 0 params");
                return false;
            }
        }
        else if (functionName == "MakeTileListList")
        {
            if (parameters.Count == 0)
            {
                returnValue = new List<List<TilePosition>>();
            }
            else
            {
                Debug.LogError("MakeTileListList requires 0 params");
                return false;
            }
        }
        else if (functionName == "MakeUnitListList")
        {
            if (parameters.Count == 0)
            {
                returnValue = new List<List<uint>>();
            }
            else
            {
                Debug.LogError("MakeUnitListList requires 0 params");
                return false;
            }
        }
        else if (functionName == "GetTilesOnBoard")
        {
            if (parameters.Count == 1 && parameters[0] is int)
            {
                // The board size is fixed at 3, so the result always has 9 tiles, in row order:
                // for board 2, (0,0),(1,0),(2,0),(0,1) and so on up to (2,2), each with board 2.
                int size = 3;
                List<TilePosition> tileList = new List<TilePosition>();
                for (int y = 0; y < size; ++y)
                {
                    for (int x = 0; x < size; ++x)
                    {
                        tileList.Add(new TilePosition(x, y, (uint)(int)parameters[0]));
                    }
                }

                returnValue = tileList;
            }
            else
            {
                Debug.LogError("GetTilesOnBoard requires 1 int param");
                return false;
            }
        }
        else if (functionName == "FilterTilesInRow")
        {
            if (parameters.Count == 2 && parameters[0] is List<TilePosition> && parameters[1] is int)
            {
                // Only a List<TilePosition> passes the check; a generic IList holding tiles is
                // rejected.
                List<TilePosition> tileList = (List<TilePosition>)parameters[0];
                int row = (int)parameters[1];

                List<TilePosition> filteredTileList = new List<TilePosition>();
                for (int t = 0; t < tileList.Count; ++t)
                {
                    // Tiles are kept in their original order when y equals the row. For example,
                    // the 9 tiles of a board filtered by row 1 give (0,1),(1,1),(2,1).
                    if (tileList[t].y == row)
                    {
                        filteredTileList.Add(tileList[t]);
                    }
                }

                returnValue = filteredTileList;
            }
            else
            {
                Debug.LogError("FilterTilesInRow requires List<Tile> and an int");
                return false;
            }
        }
        else if (functionName == "FilterTilesInCol")
        {
            if (parameters.Count == 2 && parameters[0] is List<TilePosition> && parameters[1] is int)
            {
                List<TilePosition> tileList = (List<TilePosition>)parameters[0];
                int col = (int)parameters[1];

                List<TilePosition> filteredTileList = new List<TilePosition>();
                for (int t = 0; t < tileList.Count; ++t)
                {
                    // Columns compare the x coordinate; for example, filtering the 9 board tiles
                    // by column 0 leaves (0,0),(0,1),(0,2).
                    if (tileList[t].x == col)
                    {
                        filteredTileList.Add(tileList[t]);
                    }
                }

                returnValue = filteredTileList;
            }
            else
            {
                Debug.LogError("FilterTilesInCol requires List<Tile> and an int");
                return false;
            }
        }
        else if (functionName == "ManhattanDistance")
        {
            if (parameters.Count == 2 && parameters[0] is TilePosition && parameters[1] is TilePosition)
            {
                // The difference of two tiles is a Vector2i, and the distance is |dx|+|dy| as an
                // int. For example, (0,0) and (2,1) give 2+1=3.
                Vector2i distance = ((TilePosition)parameters[0]) - ((TilePosition)parameters[1]);
                returnValue = Mathf.Abs(distance.x) + Mathf.Abs(distance.y);
            }
            else
            {
                Debug.LogError("ManhattanDistance requires 2 Tile params");
                return false;
            }
        }
        else if (functionName == "Sqrt")
        {
            if (parameters.Count == 1 && IsFxOrInt(parameters[0]))
            {
                // Ints are promoted to Fx before the sign check, so Sqrt(-4) is rejected the same
                // way as a negative Fx.
                if (AsFx(parameters[0]) < (Fx)0)
                {
                    Debug.LogError("Cannot Sqrt negative number: " + AsFx(parameters[0]));
                    return false;
                }

                // The result is always Fx, even when the argument was an int.
                returnValue = (Fx)MathUtil.Sqrt(AsFx(parameters[0]));
            }
            else
            {
                Debug.LogError("Sqrt requires Fx/int");
                return false;
            }
        }
        else if (functionName == "Abs")
        {
            if (parameters.Count == 1 && IsFxOrInt(parameters[0]))
            {
                // Abs keeps the argument's type: an int gives an int and an Fx gives an Fx. For
                // example, Abs(-5) returns the int 5.
                if (parameters[0] is int)
                {
                    returnValue = (int)Mathf.Abs((int)parameters[0]);
                }
                else if (parameters[0] is Fx)
                {
                    returnValue = (Fx)MathUtil.Abs((Fx)parameters[0]);
                }
                else
                {
                    returnValue = parameters[0];
                }
            }
            else
            {
                Debug.LogError("Abs requires Fx/int");
                return false;
            }
        }
        else if (functionName == "Sign")
        {
            if (parameters.Count == 1 && IsFxOrInt(parameters[0]))
            {
                if (parameters[0] is int)
                {
                    // Both branches return an int sign, so Sign on an Fx argument yields an int
                    // rather than an Fx.
                    returnValue = (int)MathUtil.Sign((int)parameters[0]);
                }
                else if (parameters[0] is Fx)
                {
                    returnValue = (int)MathUtil.Sign((Fx)parameters[0]);
                }
                else
                {
                    returnValue = parameters[0];
                }
            }
            else
            {
                Debug.LogError("Abs requires Fx/int");
                return false;
            }
        }
        else if (functionName == "Min")
        {
            if (parameters.Count == 2 && IsFxOrInt(parameters[0]) && IsFxOrInt(parameters[1]))
            {
                // Two ints give an int result; if either argument is Fx, both are promoted and the
                // result is Fx. For example, Min(3, Fx 2.5) returns Fx 2.5.
                if (parameters[0] is int && parameters[1] is int)
                {
                    returnValue = (int)Mathf.Min((int)parameters[0], (int)parameters[1]);
                }
                else
                {
                    returnValue = (Fx)MathUtil.Min(AsFx(parameters[0]), AsFx(parameters[1]));
                }
            }
            else
            {
                Debug.LogError("Min requires 2 Fx/int");
                return false;
            }
        }
        else if (functionName == "Max")
        {
            if (parameters.Count == 2 && IsFxOrInt(parameters[0]) && IsFxOrInt(parameters[1]))
            {
                // The same promotion rule as Min: Max(4, 7) returns the int 7, while Max(4, Fx 1)
                // returns Fx 4.
                if (parameters[0] is int && parameters[1] is int)
                {
                    returnValue = (int)Mathf.Max((int)parameters[0], (int)parameters[1]);
                }
                else
                {
                    returnValue = (Fx)MathUtil.Max(AsFx(parameters[0]), AsFx(parameters[1]));
                }
            }
            else
            {
                Debug.LogError("Min requires 2 Fx/int");
                return false;
            }
        }
        else if (functionName == "RandomFx")
        {
            if (parameters.Count == 0)
            {
                // Unity's float Range includes both ends, so the Fx result can be exactly 0 or
                // exactly 1. It draws from Unity's shared random state.
                returnValue = (Fx)UnityEngine.Random.Range(0.0f, 1.0f);
            }
            else
            {
                Debug.LogError("RandomFx requires no parameters");
                return false;
            }
        }
        else if (functionName == "RandomInt")
        {
            if (parameters.Count == 1 && parameters[0] is int)
            {
                // Unity's int Range excludes its upper bound, so RandomInt(3) yields 0, 1 or 2.
                returnValue = (int)UnityEngine.Random.Range(0, (int)parameters[0]);
            }
            else
            {
                Debug.LogError("RandomInt requires 1 int parameter");
                return false;
            }
        }
        else if (functionName == "IsSuperEffective")
        {
            if (parameters.Count == 2 && parameters[0] is string && parameters[1] is string)
            {
                // Damage types are passed as strings and parsed with DamageType.None given to
                // ParseEnum; the result is a bool comparing the effectiveness to SuperEffective.
                DamageType attacker = GameUtil.ParseEnum<DamageType>((string)parameters[0], DamageType.None);
                DamageType defender = GameUtil.ParseEnum<DamageType>((string)parameters[1], DamageType.None);

                returnValue = (BattleConstants.GetTypeEffectiveness(attacker, defender) == TypeEffectiveness.SuperEffective);
            }
            else
            {
                Debug.LogError("IsSuperEffective requires 2 string parameters");
                return false;
            }
        }
        else if (functionName == "IsNotEffective")
        {
            if (parameters.Count == 2 && parameters[0] is string && parameters[1] is string)
            {
                DamageType attacker = GameUtil.ParseEnum<DamageType>((string)parameters[0], DamageType.None);
                DamageType defender = GameUtil.ParseEnum<DamageType>((string)parameters[1], DamageType.None);

                // The same parse is done as for IsSuperEffective, but the result is true only for
                // the NotEffective rating.
                returnValue = (BattleConstants.GetTypeEffectiveness(attacker, defender) == TypeEffectiveness.NotEffective);
            }
            else
            {
                Debug.LogError("IsNotEffective requires 2 string parameters");
                return false;
            }
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Works on the non-generic IList, so one set of functions serves every typed list, and
    /// mutations change the list object itself, which every holder of that list sees.
    /// </summary>
    protected virtual bool TryCallListFunction(System.Collections.IList target, string functionName, List<object> parameters, out object returnValue)
    {
        returnValue = KragleExecutableBase.VoidReturnValue;

        if (functionName == "Get")
        {
            if (parameters.Count == 1 && parameters[0] is int)
            {
                int index = (int)parameters[0];
                // The index is checked before indexing, so a bad index logs the index and count
                // and returns false instead of throwing. For example, Get(3) on a 3-element list
                // fails.
                if (index >= 0 && index < target.Count)
                {
                    returnValue = target[index];
                }
                else
                {
                    Debug.LogError("Index out of bounds: index=" + index + " count=" + target.Count);
                    return false;
                }
            }
            else
            {
                Debug.LogError("Get requires a single int for parameter");
                return false;
            }
        }
        else if (functionName == "Add")
        {
            if (parameters.Count == 1)
            {
                // The parameter is appended as-is; on a typed list, a value of the wrong element
                // type makes the list throw rather than return false.
                target.Add(parameters[0]);
            }
            else
            {
                Debug.LogError("Get requires a single int for parameter");
                return false;
            }
        }
        else if (functionName == "Set")
        {
            if (parameters.Count == 2 && parameters[0] is int)
            {
                int index = (int)parameters[0];
                if (index >= 0 && index < target.Count)
                {
                    // Set replaces only an existing slot and never grows the list, so index Count
                    // is out of bounds.
                    target[index] = parameters[1];
                }
                else
                {
                    Debug.LogError("Index out of bounds: " + index);
                    return false;
                }
            }
            else
            {
                Debug.LogError("Set requires an int and value for parameter");
                return false;
            }
        }
        else if (functionName == "Contains")
        {
            if (parameters.Count == 1)
            {
                // Returns a bool and matches by the list's own equality, so boxed values compare
                // by value.
                returnValue = target.Contains(parameters[0]);
            }
            else
            {
                Debug.LogError("Contains requires a single int for parameter");
                return false;
            }
        }
        else if (functionName == "Clear")
        {
            if (parameters.Count == 0)
            {
                target.Clear();
            }
            else
            {
                Debug.LogError("Clear requires no parameter");
                return false;
            }
        }
        else if (functionName == "Size")
        {
            if (parameters.Count == 0)
            {
                // Count is boxed as an int, so it can feed Get, Set or RemoveAt directly.
                returnValue = target.Count;
            }
            else
            {
                Debug.LogError("Size requires no parameter");
                return false;
            }
        }
        else if (functionName == "AddAll")
        {
            if (parameters.Count == 1 && parameters[0] is System.Collections.IList)
            {
                System.Collections.IList otherList = parameters[0] as System.Collections.IList;
                // Elements are appended one by one in the other list's order, so each must fit the
                // target's element type.
                for (int i = 0; i < otherList.Count; ++i)
                {
                    target.Add(otherList[i]);
                }
            }
            else
            {
                Debug.LogError("AddAll requires another list parameter");
                return false;
            }
        }
        else if (functionName == "RemoveAt")
        {
            if (parameters.Count == 1 && parameters[0] is int)
            {
                int index = (int)parameters[0];
                if (index >= 0 && index < target.Count)
                {
                    // Later elements shift down by one, so removing index 0 of [a,b,c] leaves
                    // [b,c].
                    target.RemoveAt(index);
                }
                else
                {
                    Debug.LogError("Index out of bounds: index=" + index + " count=" + target.Count);
                    return false;
                }
            }
            else
            {
                Debug.LogError("RemoveAt requires a single int for parameter");
                return false;
            }
        }
        else if (functionName == "Remove")
        {
            if (parameters.Count == 1)
            {
                // Only the first equal element is removed, and a missing value is not an error:
                // the call still returns true.
                target.Remove(parameters[0]);
            }
            else
            {
                Debug.LogError("RemoveAt requires a single int for parameter");
                return false;
            }
        }
        else
        {
            return false;
        }

        return true;
    }

    protected virtual bool TryCallTileFunction(TilePosition target, string functionName, List<object> parameters, out object returnValue)
    {
        returnValue = KragleExecutableBase.VoidReturnValue;

        if (functionName == "GetX")
        {
            if (parameters.Count == 0)
            {
                // Coordinates are returned as they are stored in the tile; these accessors take no
                // parameters, and any argument makes the call fail.
                returnValue = target.x;
            }
            else
            {
                Debug.LogError("GetX requires a single int for parameter");
                return false;
            }
        }
        else if (functionName == "GetY")
        {
            if (parameters.Count == 0)
            {
                returnValue = target.y;
            }
            else
            {
                Debug.LogError("GetY requires a single int for parameter");
                return false;
            }
        }
        else if (functionName == "GetBoard")
        {
            if (parameters.Count == 0)
            {
                // The uint board index is cast to int, so the result matches the int arguments
                // that MakeTile and GetTilesOnBoard expect.
                returnValue = (int)target.boardIndex;
            }
            else
            {
                Debug.LogError("GetBoard requires a single int for parameter");
                return false;
            }
        }
        else if (functionName == "IsAdjacentTo")
        {
            if (parameters.Count == 1 && parameters[0] is TilePosition)
            {
                TilePosition param = (TilePosition)parameters[0];
                Vector2i deltaTile = target - param;
                // True only for a one-step orthogonal neighbour: (1,1) against (1,2) gives 0+1=1
                // and is adjacent, a diagonal gives 2, and the same tile gives 0, so neither of
                // those counts.
                returnValue = Mathf.Abs(deltaTile.x) + Mathf.Abs(deltaTile.y) == 1;
            }
            else
            {
                Debug.LogError("IsAdjacentTo requires a single Tile for parameter");
                return false;
            }
        }
        else
        {
            return false;
        }

        return true;
    }

    protected virtual bool TryCallUnitFunction(uint unitId, string functionName, List<object> parameters, out object returnValue)
    {
        // The base node defines no unit functions, so every call on a unit id fails with a void
        // result unless a subclass overrides this method.
        returnValue = KragleExecutableBase.VoidReturnValue;
        return false;
    }
}
