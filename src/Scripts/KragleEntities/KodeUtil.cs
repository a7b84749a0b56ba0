/*
 * Character and string classifiers for the Kode tokenizer, plus helpers for bracket pairs. Every
 * test is ASCII-only, so a letter such as é counts as neither letter, digit nor operator.
 */
using UnityEngine;

public class KragleKodeUtil
{
    public static bool IsAlphaNumeric(char c)
    {
        if (c >= 'a' && c <= 'z') return true;
        if (c >= 'A' && c <= 'Z') return true;
        if (c == '_') return true;
        if (c >= '0' && c <= '9') return true;
        return false;
    }
    /// <summary>
    /// Underscore counts as a letter, so names may start with _ but not with a digit.
    /// </summary>
    public static bool IsLetter(char c)
    {
        if (c >= 'a' && c <= 'z') return true;
        if (c >= 'A' && c <= 'Z') return true;
        if (c == '_') return true;        
        return false;
    }

    public static bool IsNumeric(char c)
    {
        if (c >= '0' && c <= '9') return true;        
        return false;
    }

    public static bool IsWhitespace(char c)
    {
        if (c == ' ' || c == '\r' || c == '\n' || c == '\t' || c == '\t') return true;
        return false;
    }

    public static bool IsQuote(char c)
    {
        if (c == '\'' || c == '"') return true;
        return false;
    }

    public static bool IsMathematical(char c)
    {
        return ("+-*/%^&|^!~=()<>.,[]{}@:;".IndexOf(c) >= 0);
    }

    /// <summary>
    /// Single characters defer to the character test. Longer strings match only the listed
    /// two-character operators, and an empty string returns false.
    /// </summary>
    public static bool IsMathematical(string str)
    {
        if (str.Length == 1) return IsMathematical(str[0]);
        else if (str == "==" || str == "&&" || str == "||" || str == "<=" || str == ">=" || str == "!=") return true;
        else if (str == "++" || str == "--") return true;
        else if (str == "<<" || str == ">>") return true;
        return false;
    }

    public static bool IsGroupOpener(string opener)
    {
        return (opener == "(" || opener == "[" || opener == "{");
    }

    public static bool IsGroupCloser(string closer)
    {
        return (closer == ")" || closer == "]" || closer == "}");
    }

    /// <summary>
    /// True only for (), [] or {} given in opener, closer order; ")" with "(" is false.
    /// </summary>
    public static bool IsGroupMatching(string opener, string closer)
    {
        return ((opener == "(" && closer == ")") || (opener == "[" && closer == "]") || (opener == "{" && closer == "}"));
    }
}
