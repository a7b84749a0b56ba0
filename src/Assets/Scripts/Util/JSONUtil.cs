/*
 * Wraps MiniJSON's Serialize and Deserialize and reads typed values out of the Dictionary<string,
 * object> and List<object> trees they work with. Every public TryGet* first calls TryGetValue,
 * directly or through TryGetLongFromJSON. TryGetValue rejects a null dictionary, a null key, a
 * missing key or a null value, and the raw object is then converted by type. Most Get* methods
 * call their TryGet* and return the caller's default when it fails. The list getters run the same
 * converters over each element through TryCastList, so one bad element fails the whole list.
 * DeepCopyJsonObject rebuilds nested dictionaries and lists so a copy can be changed without
 * touching its source.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Typed access to the dictionaries and lists MiniJSON produces.
/// Get* returns the given default when the key is missing or holds another type; TryGet* says whether it found one.
/// Dates are stored as DateTime.ToBinary() longs.
/// </summary>
public static class JSONUtil
{
    /// <summary>
    /// Put in the out value of TryGetDateTimeFromJSON whenever it fails, so callers can compare a
    /// failed read against it.
    /// </summary>
    public static readonly DateTime NullDateTime = DateTime.MinValue;

    public static string Serialize(object obj)
    {
        return MiniJSON.Json.Serialize(obj);
    }

    public static object Deserialize(string json)
    {
        return MiniJSON.Json.Deserialize(json);
    }

    /// <summary>
    /// A key that is present but holds a JSON null counts as missing, so every getter falls back to
    /// its default for it too. value is set to null first because Dictionary.TryGetValue is skipped
    /// when json or key is null.
    /// </summary>
    private static bool TryGetValue(Dictionary<string, object> json, string key, out object value)
    {
        value = null;
        return json != null && key != null && json.TryGetValue(key, out value) && value != null;
    }

    /// <summary>
    /// Accepts only a boxed long, int or double; a float, a uint or a string such as "5" fails. A
    /// double is cut toward zero by the cast: 2.9 gives 2 and -2.9 gives -2.
    /// </summary>
    public static bool TryCastAsInt(object obj, out int value)
    {
        if (obj is long)
        {
            value = (int)(long)obj;
            return true;
        }
        if (obj is int)
        {
            value = (int)obj;
            return true;
        }
        if (obj is double)
        {
            value = (int)(double)obj;
            return true;
        }
        value = 0;
        return false;
    }

    /// <summary>
    /// Reads through TryCastAsLong, then rejects anything outside 0..uint.MaxValue instead of
    /// casting it. For example, -1 and 4294967296 both fail, while 3.7 is first cut to 3 and
    /// accepted.
    /// </summary>
    private static bool TryCastAsUint(object obj, out uint value)
    {
        long longValue;
        if (TryCastAsLong(obj, out longValue) && longValue >= 0 && longValue <= uint.MaxValue)
        {
            value = (uint)longValue;
            return true;
        }
        value = 0;
        return false;
    }

    /// <summary>
    /// int and uint widen to long without loss; a double is cut toward zero, as in TryCastAsInt.
    /// </summary>
    private static bool TryCastAsLong(object obj, out long value)
    {
        if (obj is long)
        {
            value = (long)obj;
            return true;
        }
        if (obj is int)
        {
            value = (int)obj;
            return true;
        }
        if (obj is uint)
        {
            value = (uint)obj;
            return true;
        }
        if (obj is double)
        {
            value = (long)(double)obj;
            return true;
        }
        value = 0;
        return false;
    }

    /// <summary>
    /// double and float are tested before the long fallback, so a fractional value keeps its
    /// fraction (2.5 stays 2.5). Only integer boxes reach TryCastAsLong and are then converted to
    /// float.
    /// </summary>
    private static bool TryCastAsFloat(object obj, out float value)
    {
        if (obj is double)
        {
            value = (float)(double)obj;
            return true;
        }
        if (obj is float)
        {
            value = (float)obj;
            return true;
        }
        long longValue;
        if (TryCastAsLong(obj, out longValue))
        {
            value = longValue;
            return true;
        }
        value = 0f;
        return false;
    }

    /// <summary>
    /// Has the shape of the TryCastAs* methods and CastString, so any of them can be passed to
    /// TryCastList as the converter for each element.
    /// </summary>
    private delegate bool CastDelegate<T>(object obj, out T value);

    /// <summary>
    /// All or nothing: a non-list, or any element the converter rejects (a null element included),
    /// fails the call and leaves list null, so a caller never gets a partly converted list. An
    /// empty source gives an empty list and true.
    /// </summary>
    private static bool TryCastList<T>(object obj, CastDelegate<T> cast, out List<T> list)
    {
        list = null;
        List<object> source = obj as List<object>;
        if (source == null)
        {
            return false;
        }
        List<T> result = new List<T>(source.Count);
        foreach (object item in source)
        {
            T value;
            if (!cast(item, out value))
            {
                return false;
            }
            result.Add(value);
        }
        list = result;
        return true;
    }

    /// <summary>
    /// A number or any other non-string value fails rather than being turned into text.
    /// </summary>
    private static bool CastString(object obj, out string value)
    {
        value = obj as string;
        return value != null;
    }

    //////////////////////////////////////////////////////////////////////////

    public static bool TryGetStringFromJSON(Dictionary<string, object> json, string key, out string value)
    {
        object obj;
        value = null;
        return TryGetValue(json, key, out obj) && CastString(obj, out value);
    }

    public static string GetStringFromJSON(Dictionary<string, object> json, string key, string defaultValue)
    {
        string value;
        return TryGetStringFromJSON(json, key, out value) ? value : defaultValue;
    }

    public static bool TryGetIntFromJSON(Dictionary<string, object> json, string key, out int value)
    {
        object obj;
        value = 0;
        return TryGetValue(json, key, out obj) && TryCastAsInt(obj, out value);
    }

    public static int GetIntFromJSON(Dictionary<string, object> json, string key, int defaultValue)
    {
        int value;
        return TryGetIntFromJSON(json, key, out value) ? value : defaultValue;
    }

    public static bool TryGetUintFromJSON(Dictionary<string, object> json, string key, out uint value)
    {
        object obj;
        value = 0;
        return TryGetValue(json, key, out obj) && TryCastAsUint(obj, out value);
    }

    public static uint GetUintFromJSON(Dictionary<string, object> json, string key, uint defaultValue)
    {
        uint value;
        return TryGetUintFromJSON(json, key, out value) ? value : defaultValue;
    }

    public static bool TryGetLongFromJSON(Dictionary<string, object> json, string key, out long value)
    {
        object obj;
        value = 0;
        return TryGetValue(json, key, out obj) && TryCastAsLong(obj, out value);
    }

    public static long GetLongFromJSON(Dictionary<string, object> json, string key, long defaultValue)
    {
        long value;
        return TryGetLongFromJSON(json, key, out value) ? value : defaultValue;
    }

    public static bool TryGetFloatFromJSON(Dictionary<string, object> json, string key, out float value)
    {
        object obj;
        value = 0f;
        return TryGetValue(json, key, out obj) && TryCastAsFloat(obj, out value);
    }

    public static float GetFloatFromJSON(Dictionary<string, object> json, string key, float defaultValue)
    {
        float value;
        return TryGetFloatFromJSON(json, key, out value) ? value : defaultValue;
    }

    public static bool TryGetBoolFromJSON(Dictionary<string, object> json, string key, out bool value)
    {
        object obj;
        value = false;
        // Only a real JSON boolean counts; 0, 1 or "true" are rejected, and GetBoolFromJSON then
        // returns its default.
        if (TryGetValue(json, key, out obj) && obj is bool)
        {
            value = (bool)obj;
            return true;
        }
        return false;
    }

    public static bool GetBoolFromJSON(Dictionary<string, object> json, string key, bool defaultValue)
    {
        bool value;
        return TryGetBoolFromJSON(json, key, out value) ? value : defaultValue;
    }

    public static bool TryGetDateTimeFromJSON(Dictionary<string, object> json, string key, out DateTime value)
    {
        long binary;
        value = NullDateTime;
        // Any number TryGetLongFromJSON accepts is taken as DateTime binary data, doubles included
        // after being cut toward zero.
        if (TryGetLongFromJSON(json, key, out binary))
        {
            try
            {
                // FromBinary throws ArgumentException when the encoded ticks fall outside
                // DateTime's range. That exception is caught below, so the method returns false
                // with value still NullDateTime.
                value = DateTime.FromBinary(binary);
                return true;
            }
            catch (ArgumentException)
            {
            }
        }
        return false;
    }

    public static DateTime GetDateTimeFromJSON(Dictionary<string, object> json, string key, DateTime defaultValue)
    {
        DateTime value;
        return TryGetDateTimeFromJSON(json, key, out value) ? value : defaultValue;
    }

    public static bool TryGetObjectFromJSON(Dictionary<string, object> json, string key, out Dictionary<string, object> value)
    {
        object obj;
        value = null;
        if (TryGetValue(json, key, out obj))
        {
            // The dictionary handed back is the one stored in json, not a copy, so changes to it
            // show up in json. Use DeepCopyJsonObject for an independent copy.
            value = obj as Dictionary<string, object>;
        }
        return value != null;
    }

    public static Dictionary<string, object> GetObjectFromJSON(Dictionary<string, object> json, string key, Dictionary<string, object> defaultValue)
    {
        Dictionary<string, object> value;
        return TryGetObjectFromJSON(json, key, out value) ? value : defaultValue;
    }

    public static bool TryGetListFromJSON(Dictionary<string, object> json, string key, out List<object> value)
    {
        object obj;
        value = null;
        if (TryGetValue(json, key, out obj))
        {
            // As with objects, the list returned is the stored instance; only a List<object>
            // matches, not a list of another element type.
            value = obj as List<object>;
        }
        return value != null;
    }

    public static List<object> GetListFromJSON(Dictionary<string, object> json, string key, List<object> defaultValue)
    {
        List<object> value;
        return TryGetListFromJSON(json, key, out value) ? value : defaultValue;
    }

    public static bool TryGetStringListFromJSON(Dictionary<string, object> json, string key, out List<string> value)
    {
        object obj;
        value = null;
        return TryGetValue(json, key, out obj) && TryCastList<string>(obj, CastString, out value);
    }

    public static List<string> GetStringListFromJSON(Dictionary<string, object> json, string key, List<string> defaultValue)
    {
        List<string> value;
        return TryGetStringListFromJSON(json, key, out value) ? value : defaultValue;
    }

    public static bool TryGetIntListFromJSON(Dictionary<string, object> json, string key, out List<int> value)
    {
        object obj;
        value = null;
        return TryGetValue(json, key, out obj) && TryCastList<int>(obj, TryCastAsInt, out value);
    }

    public static List<int> GetIntListFromJSON(Dictionary<string, object> json, string key, List<int> defaultValue)
    {
        List<int> value;
        return TryGetIntListFromJSON(json, key, out value) ? value : defaultValue;
    }

    public static bool TryGetUintListFromJSON(Dictionary<string, object> json, string key, out List<uint> value)
    {
        object obj;
        value = null;
        return TryGetValue(json, key, out obj) && TryCastList<uint>(obj, TryCastAsUint, out value);
    }

    public static List<uint> GetUintListFromJSON(Dictionary<string, object> json, string key, List<uint> defaultValue)
    {
        List<uint> value;
        return TryGetUintListFromJSON(json, key, out value) ? value : defaultValue;
    }

    /// <summary>
    /// Has no TryGet counterpart: the lookup and the element conversion are inlined, and the
    /// default is returned if either fails.
    /// </summary>
    public static List<long> GetLongListFromJSON(Dictionary<string, object> json, string key, List<long> defaultValue)
    {
        object obj;
        List<long> value;
        return TryGetValue(json, key, out obj) && TryCastList<long>(obj, TryCastAsLong, out value) ? value : defaultValue;
    }

    public static List<float> GetFloatListFromJSON(Dictionary<string, object> json, string key, List<float> defaultValue)
    {
        object obj;
        List<float> value;
        // Integer elements are accepted as well, converted through TryCastAsFloat's long fallback.
        return TryGetValue(json, key, out obj) && TryCastList<float>(obj, TryCastAsFloat, out value) ? value : defaultValue;
    }

    //////////////////////////////////////////////////////////////////////////

    public static List<object> ToObjectList<T>(List<T> list)
    {
        // A null input gives null out rather than an empty list.
        if (list == null)
        {
            return null;
        }
        // Each element is boxed into a List<object>, the only list type TryCastList and DeepCopy
        // recognise.
        List<object> result = new List<object>(list.Count);
        foreach (T item in list)
        {
            result.Add(item);
        }
        return result;
    }

    public static Dictionary<string, object> DeepCopyJsonObject(Dictionary<string, object> json)
    {
        // Returns null when json is null, since DeepCopy hands null back and the as-cast keeps it.
        return DeepCopy(json) as Dictionary<string, object>;
    }

    /// <summary>
    /// Rebuilds every nested Dictionary&lt;string, object&gt; and List&lt;object&gt; recursively.
    /// Any other value is returned as the same reference, so strings and boxed numbers are shared,
    /// and so would be a List&lt;int&gt; nested inside.
    /// </summary>
    private static object DeepCopy(object obj)
    {
        Dictionary<string, object> dict = obj as Dictionary<string, object>;
        if (dict != null)
        {
            Dictionary<string, object> copy = new Dictionary<string, object>(dict.Count);
            foreach (KeyValuePair<string, object> pair in dict)
            {
                copy[pair.Key] = DeepCopy(pair.Value);
            }
            return copy;
        }
        List<object> list = obj as List<object>;
        if (list != null)
        {
            List<object> copy = new List<object>(list.Count);
            foreach (object item in list)
            {
                copy.Add(DeepCopy(item));
            }
            return copy;
        }
        return obj;
    }
}
