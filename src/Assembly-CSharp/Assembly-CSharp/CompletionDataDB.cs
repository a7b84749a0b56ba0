/*
 * Records whether something was cleared and how many attempts it took, and converts both to and
 * from a JSON dictionary under the keys "cleared" and "attempts". Import only overwrites a field
 * when its key is found, so a missing key keeps the current value (false and 0 on a fresh
 * instance).
 */
using UnityEngine;
using System.Collections.Generic;

public class CompletionDataDB {
    public const string DBKeyCleared = "cleared";
    public const string DBKeyAttempts = "attempts";

    private bool m_cleared;
    private int m_attempts;

    public CompletionDataDB() {
        m_cleared = false;
        m_attempts = 0;
    }

    public bool Cleared {
        get { return m_cleared; }
        set { m_cleared = value; }
    }

    public int Attempts {
        get { return m_attempts; }
        set { m_attempts = value; }
    }

    public void ImportFromJSON(Dictionary<string, object> jsonData) {

        // A null dictionary leaves both fields as they are.
        if(jsonData != null) {

            bool bValue;
            if(JSONUtil.TryGetBoolFromJSON(jsonData, DBKeyCleared, out bValue)) {
                Cleared = bValue;
            }

            int iValue;
            if(JSONUtil.TryGetIntFromJSON(jsonData, DBKeyAttempts, out iValue)) {
                Attempts = iValue;
            }
        }
    }

    public Dictionary<string, object> ExportToJSON() {

        // Create the data dictionary
        Dictionary<string, object> jsonObject = new Dictionary<string, object>();

        jsonObject.Add(DBKeyCleared, Cleared);
        // Attempts is a signed int, written and read as int.
        jsonObject.Add(DBKeyAttempts, Attempts);

        // return the data dictionary
        return jsonObject;
    }
}
