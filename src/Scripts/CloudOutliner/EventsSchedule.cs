/*
 * Decides which configured events are active at a given moment. LoadFromJson walks the "events"
 * object and builds one Event per key. Each Event's Schedule is parsed from comma-separated range
 * strings for year, month, day of month, day of week and time of day. GetAllActiveEvents asks each
 * Schedule whether the supplied DateTime falls inside every field that has constraints. A field
 * left null places no constraint, while a field whose text failed to parse becomes an empty list
 * that matches nothing, so a bad schedule disables its event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventsSchedule
{
    /// <summary>
    /// Holder of the parsed out schedule information for an event
    /// </summary>
    public class Schedule
    {
        /// <summary>
        /// All five fields start null, which IsTimeWithinSchedule treats as matching any value, so
        /// a schedule with nothing imported is always active.
        /// </summary>
        public Schedule()
        {
            m_year = null;
            m_month = null;
            m_dayOfMonth = null;
            m_dayOfWeek = null;
            m_timeOfDay = null;
        }

        /// <summary>
        /// Returns true only when every field matches, stopping at the first miss. Components are
        /// read straight from dt with no time-zone conversion, so the caller decides whether local
        /// or UTC time is tested.
        /// </summary>
        public bool IsTimeWithinSchedule(DateTime dt)
        {
            if (!IsIntWithinRange(m_year, dt.Year))
            {
                return false;
            }

            if (!IsIntWithinRange(m_month, dt.Month))
            {
                return false;
            }

            if (!IsIntWithinRange(m_dayOfMonth, dt.Day))
            {
                return false;
            }

            // The DayOfWeek cast gives 0 for Sunday through 6 for Saturday, the scale the
            // dayOfWeek ranges use.
            if (!IsIntWithinRange(m_dayOfWeek, (int)dt.DayOfWeek))
            {
                return false;
            }

            if (!IsTimeSpanWithinRange(m_timeOfDay, dt.TimeOfDay))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Ranges are half-open: Key is included and Value excluded. A null list matches anything,
        /// but an empty list matches nothing. For example, "1-5" is stored as (1,5) and accepts 1
        /// through 4 but not 5, while "5" is stored as (5,6) and accepts only 5.
        /// </summary>
        private bool IsIntWithinRange(List<KeyValuePair<int, int>> ranges, int val)
        {
            if (ranges == null)
            {
                return true;
            }

            foreach (KeyValuePair<int, int> range in ranges)
            {
                if (val >= range.Key && val < range.Value)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies the same half-open test to time of day. Bounds are not reordered when parsed, so
        /// a pair whose begin is later than its end, such as 22:00-02:00, matches no time; a span
        /// across midnight must be split into two pieces.
        /// </summary>
        private bool IsTimeSpanWithinRange(List<KeyValuePair<TimeSpan, TimeSpan>> ranges, TimeSpan val)
        {
            if (ranges == null)
            {
                return true;
            }

            foreach (KeyValuePair<TimeSpan, TimeSpan> range in ranges)
            {
                if (val >= range.Key && val < range.Value)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Input a parsed json object and get out the information about the Schedule type.
        /// </summary>
        public bool ImportFromJson(Dictionary<string, System.Object> jsonData)
        {
            bool result = true;

            if (jsonData != null)
            {
                string rawString;
                if (JSONUtil.TryGetStringFromJSON(jsonData, "year", out rawString))
                {
                    m_year = ParseIntIntervals(rawString);
                    result &= m_year != null;
                    m_year = m_year ?? new List<KeyValuePair<int, int>>();
                }

                if (JSONUtil.TryGetStringFromJSON(jsonData, "month", out rawString))
                {
                    m_month = ParseIntIntervals(rawString);
                    result &= m_month != null;
                    m_month = m_month ?? new List<KeyValuePair<int, int>>();
                }

                if (JSONUtil.TryGetStringFromJSON(jsonData, "dayOfMonth", out rawString))
                {
                    m_dayOfMonth = ParseIntIntervals(rawString);
                    result &= m_dayOfMonth != null;
                    m_dayOfMonth = m_dayOfMonth ?? new List<KeyValuePair<int, int>>();
                }

                if (JSONUtil.TryGetStringFromJSON(jsonData, "dayOfWeek", out rawString))
                {
                    // Defined as [0-6]
                    m_dayOfWeek = ParseIntIntervals(rawString);
                    result &= m_dayOfWeek != null;
                    m_dayOfWeek = m_dayOfWeek ?? new List<KeyValuePair<int, int>>();
                }

                if (JSONUtil.TryGetStringFromJSON(jsonData, "timeOfDay", out rawString))
                {
                    // Defined as [ hh:mm:ss ]
                    m_timeOfDay = ParseTimeSpanIntervals(rawString);
                    result &= m_timeOfDay != null;
                    m_timeOfDay = m_timeOfDay ?? new List<KeyValuePair<TimeSpan, TimeSpan>>();
                }
            }

            return result;
        }

        /// <summary>
        /// Splits on commas into pieces, then splits each piece on a hyphen into one or two
        /// numbers. A single number n becomes (n, n+1), so it matches just n. Bounds are stored
        /// smaller first, so "12-3" becomes (3,12). Any malformed piece, such as "1-2-3", logs an
        /// error and discards the whole list by returning null.
        /// </summary>
        private List<KeyValuePair<int, int>> ParseIntIntervals(string intIntervals)
        {
            List<KeyValuePair<int, int>> intervals = new List<KeyValuePair<int, int>>();
            string[] intPieces = intIntervals.Split(',');
            foreach (string intPiece in intPieces)
            {
                string[] rangePieces = intPiece.Split('-');
                if (rangePieces.Length <= 0 || rangePieces.Length > 2)
                {
                    Debug.LogError("Could not parse interval: " + intIntervals);
                    return null;
                }

                int rangeBegin;
                if (!int.TryParse(rangePieces[0].Trim(), out rangeBegin))
                {
                    Debug.LogError("Could not parse interval: " + intIntervals);
                    return null;
                }

                int rangeEnd = rangeBegin + 1;
                if (rangePieces.Length >= 2 && !int.TryParse(rangePieces[1].Trim(), out rangeEnd))
                {
                    Debug.LogError("Could not parse interval: " + intIntervals);
                    return null;
                }

                intervals.Add(new KeyValuePair<int, int>(Math.Min(rangeBegin, rangeEnd), Math.Max(rangeBegin, rangeEnd)));
            }

            return intervals;
        }

        /// <summary>
        /// Works like ParseIntIntervals, except that a single time t becomes the one-hour window
        /// [t, t+1h) and both bounds keep their written order. For example, "09:30:00" covers
        /// 09:30:00 up to 10:30:00.
        /// </summary>
        private List<KeyValuePair<TimeSpan, TimeSpan>> ParseTimeSpanIntervals(string timeSpanIntervals)
        {
            List<KeyValuePair<TimeSpan, TimeSpan>> intervals = new List<KeyValuePair<TimeSpan, TimeSpan>>();
            string[] intPieces = timeSpanIntervals.Split(',');
            foreach (string intPiece in intPieces)
            {
                string[] rangePieces = intPiece.Split('-');
                if (rangePieces.Length <= 0 || rangePieces.Length > 2)
                {
                    Debug.LogError("Could not parse time interval: " + timeSpanIntervals);
                    return null;
                }

                TimeSpan rangeBegin;
                if (!TimeSpan.TryParse(rangePieces[0].Trim(), out rangeBegin))
                {
                    Debug.LogError("Could not parse time interval: " + timeSpanIntervals);
                    return null;
                }

                TimeSpan rangeEnd = rangeBegin + new TimeSpan(1, 0, 0);
                if (rangePieces.Length >= 2 && !TimeSpan.TryParse(rangePieces[1].Trim(), out rangeEnd))
                {
                    Debug.LogError("Could not parse time interval: " + timeSpanIntervals);
                    return null;
                }

                intervals.Add(new KeyValuePair<TimeSpan, TimeSpan>(rangeBegin, rangeEnd));
            }

            return intervals;
        }

        private List<KeyValuePair<int, int>> m_year; // Range within [2015-...]
        private List<KeyValuePair<int, int>> m_month; // Range within [1-12]
        private List<KeyValuePair<int, int>> m_dayOfMonth; // Range within [1-31]
        private List<KeyValuePair<int, int>> m_dayOfWeek; // Range within [0-6]
        private List<KeyValuePair<TimeSpan, TimeSpan>> m_timeOfDay; // Range within [hh:mm:ss]
    }

    /// <summary>
    /// Holder of the info about what and when this event started/stopped
    /// </summary>
    public class Event
    {
        /// <summary>
        /// A fresh Schedule with all fields null means an event that is never given a schedule
        /// counts as active at every time.
        /// </summary>
        public Event()
        {
            m_eventId = System.String.Empty;
            m_displayName = System.String.Empty;
            m_schedule = new Schedule();
            m_modifiers = new List<string>();
        }

        public string EventId
        {
            get { return m_eventId; }
            set { m_eventId = value; }
        }

        public string DisplayName
        {
            get { return m_displayName; }
            set { m_displayName = value; }
        }

        public Schedule Schedule
        {
            get { return m_schedule; }
            set { m_schedule = value; }
        }

        public List<string> Modifiers
        {
            get { return m_modifiers; }
            set { m_modifiers = value; }
        }

        /// <summary>
        /// Replaces the display name, modifiers and schedule outright, using the fallbacks passed
        /// to JSONUtil when keys are absent. EventId is not read here; LoadFromJson sets it from
        /// the map key. Without a "schedule" object the new empty Schedule is kept, so the event is
        /// always active, and the result stays true. A null jsonData leaves all fields unchanged.
        /// </summary>
        public bool ImportFromJson(Dictionary<string, System.Object> jsonData)
        {
            bool result = true;

            if (jsonData != null)
            {
                m_displayName = JSONUtil.GetStringFromJSON(jsonData, "displayName", System.String.Empty);
                m_modifiers = JSONUtil.GetStringListFromJSON(jsonData, "modifiers", new List<string>());

                m_schedule = new Schedule();
                Dictionary<string, System.Object> scheduleJson = JSONUtil.GetObjectFromJSON(jsonData, "schedule", null);
                if (scheduleJson != null)
                {
                    result &= m_schedule.ImportFromJson(scheduleJson);
                }
            }

            return result;
        }

        private string m_eventId;
        private string m_displayName;
        private Schedule m_schedule;
        private List<string> m_modifiers;
    };

    public EventsSchedule()
    {
        m_eventsMap = new Dictionary<string, Event>();
    }

    /// <summary>
    /// The entire map of events to their respective schedule
    /// </summary>
    public Dictionary<string, Event> EventsMap
    {
        get { return m_eventsMap; }
    }

    /// <summary>
    /// Returns a list of the events that are active at the request time.
    /// </summary>
    /// <param name="time"></param>
    public List<Event> GetAllActiveEvents(DateTime time)
    {
        List<Event> activeEvents = new List<Event>();
        foreach (var pair in m_eventsMap.Values)
        {
            if (pair.Schedule.IsTimeWithinSchedule(time))
            {
                activeEvents.Add(pair);
            }
        }
        return activeEvents;
    }

    /// <summary>
    /// Adds to the existing map instead of replacing it, so loading an event id that is already
    /// present makes Dictionary.Add throw. If an entry's value is not a JSON object, the as cast
    /// yields null and ImportFromJson returns true without reading anything. That event is then
    /// stored with an always-active schedule. The result is false if any schedule failed to parse,
    /// but those events are still added.
    /// </summary>
    public bool LoadFromJson(Dictionary<string, System.Object> jsonData)
    {
        bool result = true;

        Dictionary<string, System.Object> eventsJson = JSONUtil.GetObjectFromJSON(jsonData, "events", null);
        if (eventsJson != null)
        {
            foreach (var pair in eventsJson)
            {
                Event newEvent = new Event();
                newEvent.EventId = pair.Key;
                result &= newEvent.ImportFromJson(pair.Value as Dictionary<string, System.Object>);
                m_eventsMap.Add(pair.Key, newEvent);
            }
        }

        return result;
    }

    private Dictionary<string, Event> m_eventsMap;
}
