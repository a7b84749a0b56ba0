/*
 * Static helpers shared across screens. Two pieces of static state persist between calls. One is
 * parsed JSON, kept by file path until ClearCachedJSONs runs. The other is a flag that lets a
 * single button click sound be skipped. The remaining helpers keep nothing and act only on their
 * arguments, and AsyncPreloadStateTextures reads the states file through the GetJSON cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public static class GameUtil
{
    private const string ButtonClickSoundPath = "ButtonClick";
    private const string StatesJsonPath = "Common/states.json";

    private static Dictionary<string, Dictionary<string, object>> s_cachedJSONs = new Dictionary<string, Dictionary<string, object>>();
    private static bool s_ignoreNextButtonSfx = false;

    public static GameObject InstantiateScale(GameObject prefab)
    {
        // A null prefab gives null rather than an exception.
        if (prefab == null)
        {
            return null;
        }

        GameObject instance = UnityEngine.Object.Instantiate(prefab) as GameObject;
        instance.transform.localScale = prefab.transform.localScale;
        return instance;
    }

    public static Dictionary<string, object> GetJSON(string extendedFileName, bool noCache = false)
    {
        Dictionary<string, object> json;
        // With noCache the cache is neither read nor written, so the file is loaded and parsed
        // afresh on each call.
        if (!noCache && s_cachedJSONs.TryGetValue(extendedFileName, out json))
        {
            return json;
        }

        json = JSONUtil.Deserialize(GameMaster.Instance.FilePatcher.LoadStringFromFile(extendedFileName)) as Dictionary<string, object>;
        // When the parse does not yield a JSON object, the error is logged, null is returned and
        // nothing is cached, so the next call tries the file again.
        if (json == null)
        {
            Debug.LogError("Could not load json " + extendedFileName);
        }
        else if (!noCache)
        {
            s_cachedJSONs[extendedFileName] = json;
        }
        return json;
    }

    public static void ClearCachedJSONs()
    {
        s_cachedJSONs.Clear();
    }

    public static void LoadLocalizedStrings(GameObject root)
    {
        Localization localization = Localization.Instance;
        // Each text's current content is used as a localization key and replaced by its
        // translation; passing true includes inactive children.
        foreach (Text text in root.GetComponentsInChildren<Text>(true))
        {
            text.text = localization.Get(text.text);
        }
        foreach (TMP_Text text in root.GetComponentsInChildren<TMP_Text>(true))
        {
            text.text = localization.Get(text.text);
        }
        foreach (TextMesh text in root.GetComponentsInChildren<TextMesh>(true))
        {
            text.text = localization.Get(text.text);
        }
    }

    /// <summary>
    /// Formats a duration with the largest whole unit it reaches: {0} is the amount, {1} the unit name
    /// (abbreviated, or the full word when fullUnitNames).
    /// </summary>
    public static string ConvertTime(string format, float seconds, bool fullUnitNames = false)
    {
        // Seconds are rounded up and clamped at zero, so 59.2 becomes 60 and reads as 1 minute.
        int totalSeconds = Mathf.Max(0, Mathf.CeilToInt(seconds));
        int amount = totalSeconds;
        string unit = "Second";
        if (totalSeconds >= 86400)
        {
            // Amounts are whole units rounded down: 90000 seconds gives 1 day, and 7199 gives 1
            // hour.
            amount = totalSeconds / 86400;
            unit = "Day";
        }
        else if (totalSeconds >= 3600)
        {
            amount = totalSeconds / 3600;
            unit = "Hour";
        }
        else if (totalSeconds >= 60)
        {
            amount = totalSeconds / 60;
            unit = "Minute";
        }

        // Full names take a plural key for any amount but exactly one, so 2 hours looks up
        // strHours and 1 hour looks up strHour; abbreviated keys never add an s.
        string unitKey = fullUnitNames ? ("str" + unit + (amount == 1 ? string.Empty : "s")) : ("strAbbr" + unit);
        return string.Format(format, amount, Localization.Instance.Get(unitKey));
    }

    public static T ParseEnum<T>(string value, T defaultValue) where T : struct
    {
        T result;
        // Matching ignores case, and a null or unrecognised value gives the default.
        if (value != null && Enum.TryParse<T>(value, true, out result))
        {
            return result;
        }
        return defaultValue;
    }

    public static Color HexToColor(string hex)
    {
        // Reads the text as base-16 with alpha fixed at 1, so FF8000 gives red 1, green about 0.5
        // and blue 0; text that is not hex makes Convert.ToInt32 throw.
        int rgb = Convert.ToInt32(hex, 16);
        return new Color(((rgb >> 16) & 0xff) / 255f, ((rgb >> 8) & 0xff) / 255f, (rgb & 0xff) / 255f, 1f);
    }

    public static Vector3 GetRayIntersectionAtZPlane(Ray ray, float z)
    {
        // Solves origin.z + direction.z * d = z for d; a ray parallel to the plane has direction.z
        // 0, so the distance comes out infinite or NaN.
        float distance = (z - ray.origin.z) / ray.direction.z;
        return ray.origin + ray.direction * distance;
    }

    public static void SetupEventListener(EventTrigger trigger, EventTriggerType eventType, UnityAction<BaseEventData> listener)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = eventType;
        entry.callback = new EventTrigger.TriggerEvent();
        entry.callback.AddListener(listener);
        // Each call appends a new entry, so repeated calls add separate entries even for the same
        // event type.
        trigger.delegates.Add(entry);
    }

    public static IEnumerator SlideRectTransform(RectTransform rectTransform, Vector2 from, Vector2 to, float duration, bool smooth)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            // Stops without snapping to the end if the transform is destroyed during the slide.
            if (rectTransform == null)
            {
                yield break;
            }

            float t = elapsed / duration;
            if (smooth)
            {
                // Smoothstep eases in and out; for example, t 0.25 becomes 0.15625.
                t = t * t * (3f - 2f * t);
            }
            rectTransform.anchoredPosition = from + (to - from) * t;

            yield return null;
            // Time is added only after the yield, so the first frame always shows from; a zero
            // duration skips the loop entirely.
            elapsed += Time.deltaTime;
        }

        if (rectTransform != null)
        {
            // Finishes exactly on the target, since the last frame inside the loop stops short of
            // t = 1.
            rectTransform.anchoredPosition = to;
        }
    }

    public static void SetLayerRecursively(GameObject gameObject, int layer)
    {
        // Recurses depth-first through every descendant, inactive ones included.
        gameObject.layer = layer;
        Transform transform = gameObject.transform;
        for (int i = 0; i < transform.childCount; ++i)
        {
            SetLayerRecursively(transform.GetChild(i).gameObject, layer);
        }
    }

    public static string GetPath(Transform transform)
    {
        // Builds names from the root down joined by slashes, for example Canvas/Panel/Button for
        // an object two levels below the root.
        string path = transform.name;
        for (Transform parent = transform.parent; parent != null; parent = parent.parent)
        {
            path = parent.name + "/" + path;
        }
        return path;
    }

    /// <summary>
    /// Plays the button click sound, unless the previous call asked to skip this one.
    /// </summary>
    public static void ButtonClickSfx(bool ignoreNext = false)
    {
        // A pending skip is used up by this call and no sound plays; either way the flag then
        // takes ignoreNext, so passing true mutes only the next call.
        if (s_ignoreNextButtonSfx)
        {
            s_ignoreNextButtonSfx = false;
        }
        else
        {
            // The clip is loaded from Resources on every click that plays.
            GameMaster.Instance.DefaultSfxPlayer.PlaySound(Resources.Load<AudioClip>(ButtonClickSoundPath));
        }
        s_ignoreNextButtonSfx = ignoreNext;
    }

    public static void SetIgnoreNextButtonSfx(bool ignore)
    {
        // Overwrites any skip left pending by an earlier ButtonClickSfx call.
        s_ignoreNextButtonSfx = ignore;
    }

    /// <summary>
    /// Loads the textures a state lists under "preloadTextures" in states.json ahead of running it.
    /// </summary>
    public static IEnumerator AsyncPreloadStateTextures(string stateName)
    {
        Dictionary<string, object> stateJson = JSONUtil.GetObjectFromJSON(GetJSON(StatesJsonPath), stateName, null);
        List<string> texturePaths = JSONUtil.GetStringListFromJSON(stateJson, "preloadTextures", null);
        // When no texture list comes back for the state, the coroutine ends at once.
        if (texturePaths == null)
        {
            yield break;
        }

        foreach (string texturePath in texturePaths)
        {
            // Textures load one at a time, each request finishing before the next begins.
            yield return Resources.LoadAsync<Texture2D>(texturePath);
        }
    }
}
