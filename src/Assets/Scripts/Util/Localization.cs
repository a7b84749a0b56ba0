using System.Collections.Generic;

/// <summary>
/// The game's text strings. TextStrings files hold one "key=text" per line; "{name}" in a text is
/// replaced by the value given for name. A key with no text comes back as the key itself.
/// </summary>
public class Localization
{
    private static Localization s_instance;

    private Dictionary<string, string> m_strings;

    public Localization()
    {
        m_strings = new Dictionary<string, string>();
    }

    public static Localization Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new Localization();
            }
            return s_instance;
        }
    }

    public void LoadText(string rawText)
    {
        if (rawText == null)
        {
            return;
        }

        foreach (string line in rawText.Split('\n'))
        {
            int separator = line.IndexOf('=');
            if (separator > 0)
            {
                m_strings[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).TrimEnd('\r');
            }
        }
    }

    public string Get(string key)
    {
        string text;
        if (key != null && m_strings.TryGetValue(key, out text))
        {
            return text;
        }
        return key;
    }

    public string Get(string key, params string[] namesAndValues)
    {
        string text = Get(key);
        for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
        {
            text = text.Replace("{" + namesAndValues[i] + "}", namesAndValues[i + 1]);
        }
        return text;
    }

    public string Get(string key, string[] names, string[] values)
    {
        string text = Get(key);
        for (int i = 0; i < names.Length && i < values.Length; ++i)
        {
            text = text.Replace("{" + names[i] + "}", values[i]);
        }
        return text;
    }
}
