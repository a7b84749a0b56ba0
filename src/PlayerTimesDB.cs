using System;
using System.Collections.Generic;

/// <summary>
/// Class that represents time information given about a player.
/// </summary>
public class PlayerTimesDB
{
    /// <summary>
    /// These strings are the JSON keys for both import and export; renaming one stops older saved
    /// data from being read into that field.
    /// </summary>
    public const string DBKeyHelperAvailibilities = "helperTimes";
    public const string DBKeyTimeZoneOffsetMinutes = "timeZoneOffsetMinutes";
    public const string DBKeyCreationTime = "creationTime";
    public const string DBKeyCurrentDay = "currentDay";
    public const string DBKeyNextEndOfDayTime = "nextEODTime";
    public const string DBKeyLastActivityTime = "lastActivityTime";
    public const string DBKeyNextHelpRequestAvailibilityTime = "nextPokeTime";
    public const string DBKeyNextVisitorRefreshTime = "visitorRefreshTime";
    public const string DBKeyEnergyTime = "energyTime";

    private Dictionary<string, DateTime> m_helperAvailabilities;
    private int m_timeZoneOffsetMinutes;
    private DateTime m_creationTime;
    private DateTime m_currentDay;
    private DateTime m_nextEndOfDayTime;
    private DateTime m_lastActivityTime;
    private DateTime m_nextHelperRequestAvailibilityTime;
    private DateTime m_nextVisitorRefreshTime;
    private DateTime m_energyTime;

    /// <summary>
    /// PlayerTimesDB constructor.
    /// </summary>
    public PlayerTimesDB()
    {
        // Every time starts at JSONUtil.NullDateTime as its unset value, and the helper map starts
        // empty rather than null.
        m_helperAvailabilities = new Dictionary<string, DateTime>();
        m_timeZoneOffsetMinutes = 0;
        m_creationTime = JSONUtil.NullDateTime;
        m_currentDay = JSONUtil.NullDateTime;
        m_nextEndOfDayTime = JSONUtil.NullDateTime;
        m_lastActivityTime = JSONUtil.NullDateTime;
        m_nextHelperRequestAvailibilityTime = JSONUtil.NullDateTime;
        m_nextVisitorRefreshTime = JSONUtil.NullDateTime;
        m_energyTime = JSONUtil.NullDateTime;
    }

    /// <summary>
    /// Gets or sets the availability dictionary.
    /// </summary>
    public Dictionary<string, DateTime> HelperAvailibilities
    {
        get { return m_helperAvailabilities; }
        // The setter accepts null; ExportToJSON then leaves the helper key out.
        set { m_helperAvailabilities = value; }
    }

    /// <summary>
    /// Returns whether or not the availability time has been reached.
    /// </summary>
    /// <param name="helperId"></param>
    /// <param name="nowTime"></param>
    /// <returns></returns>
    public bool IsHelperAvailable(string helperId, DateTime nowTime)
    {
        DateTime availableTime;

        // A helper with no entry counts as available. The comparison is inclusive, so the helper
        // is free at exactly the stored time.
        if (m_helperAvailabilities.TryGetValue(helperId, out availableTime))
        {
            // DateTime comparison uses ticks only and ignores Kind, so nowTime must be on the same
            // clock, UTC or local, as the stored times.
            return nowTime >= availableTime;
        }

        return true;
    }

    /// <summary>
    /// Sets availability time in the dictionary.
    /// </summary>
    /// <param name="helperId"></param>
    /// <param name="nextAvailableTime"></param>
    public void SetHelperAvailability(string helperId, DateTime nextAvailableTime)
    {
        // Overwrites any earlier time for the same helper.
        m_helperAvailabilities[helperId] = nextAvailableTime;
    }

    /// <summary>
    /// Gets or sets the user's time zone offset in minutes.
    /// </summary>
    public int TimeZoneOffsetMinutes
    {
        get { return m_timeZoneOffsetMinutes; }
        set { m_timeZoneOffsetMinutes = value; }
    }

    /// <summary>
    /// Gets or sets the user's creation time.
    /// </summary>
    public DateTime CreationTime
    {
        get { return m_creationTime; }
        set { m_creationTime = value; }
    }

    /// <summary>
    /// Gets or sets the current day.
    /// </summary>
    public DateTime CurrentDay
    {
        get { return m_currentDay; }
        set { m_currentDay = value; }
    }

    /// <summary>
    /// Gets or sets this player's next end-of-day time.
    /// </summary>
    public DateTime NextEndOfDayTime
    {
        get { return m_nextEndOfDayTime; }
        set { m_nextEndOfDayTime = value; }
    }

    /// <summary>
    /// Gets or sets this player's last activity time.
    /// </summary>
    public DateTime LastActivityTime
    {
        get { return m_lastActivityTime; }
        set { m_lastActivityTime = value; }
    }

    /// <summary>
    /// Gets or sets this player's next help request availability time.
    /// </summary>
    public DateTime NextHelpRequestAvailibilityTime
    {
        get { return m_nextHelperRequestAvailibilityTime; }
        set { m_nextHelperRequestAvailibilityTime = value; }
    }

    /// <summary>
    /// Gets or sets this player's next visitor refresh time.
    /// </summary>
    public DateTime NextVisitorRefreshTime
    {
        get { return m_nextVisitorRefreshTime; }
        set { m_nextVisitorRefreshTime = value; }
    }

    /// <summary>
    /// Gets or sets this player's energy time.
    /// </summary>
    public DateTime EnergyTime
    {
        get { return m_energyTime; }
        set { m_energyTime = value; }
    }

    /// <summary>
    /// Imports a player's times information from Json.
    /// </summary>
    /// <param name="jsonData">Json object containing times information.</param>
    public void ImportFromJSON(Dictionary<string, object> jsonData)
    {
        if (jsonData != null)
        {
            // Shared out targets for the parses below. Each field changes only when its key is
            // present and parses; otherwise the earlier value stays, so partial JSON merges into
            // this object.
            int intValue = 0;
            DateTime dtValue = JSONUtil.NullDateTime;

            // parse helper availabilities
            Dictionary<string, object> helperTimes;
            // When the key is present the whole helper map is replaced, and entries that don't
            // parse as a time are dropped; when absent, the current map is kept.
            if (JSONUtil.TryGetObjectFromJSON(jsonData, PlayerTimesDB.DBKeyHelperAvailibilities, out helperTimes))
            {
                Dictionary<string, DateTime> times = new Dictionary<string, DateTime>();
                foreach (KeyValuePair<string, object> pair in helperTimes)
                {
					if(JSONUtil.TryGetDateTimeFromJSON(helperTimes, pair.Key, out dtValue))
					{
						// Keys come from a dictionary, so Add cannot hit a duplicate.
						times.Add(pair.Key, dtValue);
					}                    
                }
                this.HelperAvailibilities = times;
            }

            // parse timeZoneOffSetMinutes
            if (JSONUtil.TryGetIntFromJSON(jsonData, PlayerTimesDB.DBKeyTimeZoneOffsetMinutes, out intValue))
            {
                this.TimeZoneOffsetMinutes = intValue;
            }

            // parse creationTime
            if (JSONUtil.TryGetDateTimeFromJSON(jsonData, PlayerTimesDB.DBKeyCreationTime, out dtValue))
            {
                this.CreationTime = dtValue;
            }

            // parse currentDay
            if (JSONUtil.TryGetDateTimeFromJSON(jsonData, PlayerTimesDB.DBKeyCurrentDay, out dtValue))
            {
                this.CurrentDay = dtValue;
            }

            // parse nextEODTime
            if (JSONUtil.TryGetDateTimeFromJSON(jsonData, PlayerTimesDB.DBKeyNextEndOfDayTime, out dtValue))
            {
                this.NextEndOfDayTime = dtValue;
            }

            // parse lastActivityTime
            if (JSONUtil.TryGetDateTimeFromJSON(jsonData, PlayerTimesDB.DBKeyLastActivityTime, out dtValue))
            {
                this.LastActivityTime = dtValue;
            }

            // parse nextPokeTime
            if (JSONUtil.TryGetDateTimeFromJSON(jsonData, PlayerTimesDB.DBKeyNextHelpRequestAvailibilityTime, out dtValue))
            {
                this.NextHelpRequestAvailibilityTime = dtValue;
            }

            // parse visitorRefreshTime
            if (JSONUtil.TryGetDateTimeFromJSON(jsonData, PlayerTimesDB.DBKeyNextVisitorRefreshTime, out dtValue))
            {
                this.NextVisitorRefreshTime = dtValue;
            }

            // parse energyTime
            if (JSONUtil.TryGetDateTimeFromJSON(jsonData, PlayerTimesDB.DBKeyEnergyTime, out dtValue))
            {
                this.EnergyTime = dtValue;
            }
        }
    }

    /// <summary>
    /// Converts a player's times information into Json.
    /// </summary>
    /// <returns>Times information data as a Json object.</returns>
    public Dictionary<string, object> ExportToJSON()
    {
        // Every scalar key is always written, unset ones included with their NullDateTime value;
        // only the helper map is omitted, and only when null.
        Dictionary<string, object> dict = new Dictionary<string, object>();

        Dictionary<string, DateTime> helperTimes = this.HelperAvailibilities;
        if (helperTimes != null)
        {
            Dictionary<string, object> helperJsonMap = new Dictionary<string, object>();
            foreach (KeyValuePair<string, DateTime> pair in helperTimes)
            {
                // DateTime.ToBinary packs ticks and Kind into one long, so the reader has to
                // decode that same form for times to round-trip.
                helperJsonMap.Add(pair.Key, pair.Value.ToBinary());
            }
            dict.Add(PlayerTimesDB.DBKeyHelperAvailibilities, helperJsonMap);
        }

        // The offset is written as a plain int, not a binary time.
        dict.Add(PlayerTimesDB.DBKeyTimeZoneOffsetMinutes, this.TimeZoneOffsetMinutes);
        dict.Add(PlayerTimesDB.DBKeyCreationTime, this.CreationTime.ToBinary());
        dict.Add(PlayerTimesDB.DBKeyCurrentDay, this.CurrentDay.ToBinary());
        dict.Add(PlayerTimesDB.DBKeyNextEndOfDayTime, this.NextEndOfDayTime.ToBinary());
        dict.Add(PlayerTimesDB.DBKeyLastActivityTime, this.LastActivityTime.ToBinary());
        dict.Add(PlayerTimesDB.DBKeyNextHelpRequestAvailibilityTime, this.NextHelpRequestAvailibilityTime.ToBinary());
        dict.Add(PlayerTimesDB.DBKeyNextVisitorRefreshTime, this.NextVisitorRefreshTime.ToBinary());
        dict.Add(PlayerTimesDB.DBKeyEnergyTime, this.EnergyTime.ToBinary());

        return dict;
    }



}
