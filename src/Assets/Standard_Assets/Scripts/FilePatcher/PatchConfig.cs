/*
 * Fixes the platform and resolution codes of this device when Instance is first used, and
 * MatchesTags checks a file's tags against those two codes.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Which platform and resolution variants of patched files this device uses.
/// </summary>
public class PatchConfig
{
    private const int HighResolutionMinWidth = 1080;

    private static PatchConfig s_instance;

    private string m_platformCode;
    private string m_resolutionCode;

    public PatchConfig()
    {
        m_platformCode = "android";
        // Screen.width is read once, when the instance is made: a width of 1080 gives "hd" and
        // 1079 gives "sd". Later screen changes are not seen.
        m_resolutionCode = Screen.width >= HighResolutionMinWidth ? "hd" : "sd";
    }

    public static PatchConfig Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new PatchConfig();
            }
            return s_instance;
        }
    }

    public string PlatformCode
    {
        get { return m_platformCode; }
    }

    public string ResolutionCode
    {
        get { return m_resolutionCode; }
    }

    /// <summary>
    /// Every tag must equal one of the two codes, so an empty list matches, and ["android", "sd"]
    /// matches only on an sd screen.
    /// </summary>
    public bool MatchesTags(List<string> tags)
    {
        foreach (string tag in tags)
        {
            if (tag != m_platformCode && tag != m_resolutionCode)
            {
                return false;
            }
        }
        return true;
    }
}
