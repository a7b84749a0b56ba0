/*
 * Keeps the player's ATB pause style and saves it as a single boolean under "hardPauseOnReady". A
 * fresh instance uses BriefPauseOnReady.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameOptions {

    #region enums
    public enum ATBStyle {
        HardPauseOnReady,
        BriefPauseOnReady,
    }
    #endregion

    //
    // Properties
    //

    #region Properties
    private ATBStyle m_atbStyle;

    public GameOptions() {
        m_atbStyle = ATBStyle.BriefPauseOnReady;
    }

    public ATBStyle ATBPauseStyle {
        get { return m_atbStyle; }
        set { m_atbStyle = value; }
    }
    #endregion

    #region Data Conversion
    public Dictionary<string, object> ExportToJsonObject() {
        Dictionary<string, object> jsonData = new Dictionary<string, object>();

        // Only two styles exist, so a boolean is enough: true stands for HardPauseOnReady, false
        // for BriefPauseOnReady.
        jsonData.Add("hardPauseOnReady", (m_atbStyle == ATBStyle.HardPauseOnReady));

        return jsonData;
    }

    public static GameOptions ImportFromJsonObject(Dictionary<string, object> jsonObject) {

        // A new instance is always returned, even for null input, and it starts at the constructor
        // default.
        GameOptions gameOptions = new GameOptions();

        if(jsonObject != null) {
            // The fallback is false because the fresh instance is BriefPauseOnReady. A missing key
            // therefore keeps the brief style.
            bool hardPauseOnReady = JSONUtil.GetBoolFromJSON(jsonObject, "hardPauseOnReady", gameOptions.m_atbStyle == ATBStyle.HardPauseOnReady);
            gameOptions.m_atbStyle = (hardPauseOnReady ? ATBStyle.HardPauseOnReady : ATBStyle.BriefPauseOnReady);
        }

        return gameOptions;
    }

    #endregion
}
