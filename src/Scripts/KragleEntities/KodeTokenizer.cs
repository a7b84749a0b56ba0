/*
 * Splits Kode source text into a flat list of typed tokens by walking it one character at a time
 * through a small state machine. The current TokenMode decides what each character means. For each
 * character, three flags record whether it is dropped, whether the token being built is flushed to
 * the list first, and what type the next token starts with. Whitespace and comments never reach
 * the list, and quotes are stripped from strings. The first unexpected character stops the scan,
 * logs it, and returns the tokens collected so far with error set.
 */
using System.Collections.Generic;
using UnityEngine;

public class KragleKodeTokenizer
{
    /// <param name="script">Raw Kode script</param>
    /// <param name="error">True if tokenizer met a state it cound not handle, e.g. control characters. Possible too that it discarded otherwise valid code.</param>
    /// <returns>A list of tokens in the semantic order given by <paramref name="script" />. If error is true, there may be more or fewer tokens in the list than there should.</returns>
    public List<KragleKodeToken> Tokenize(string script, out bool error)
    {
        error = false;

        var tokens = new List<KragleKodeToken>();
        // currentToken is a struct reused as the builder. List.Add stores a copy, so clearing it
        // after a flush leaves the stored token intact.
        KragleKodeToken currentToken;
        currentToken = new KragleKodeToken();
        currentToken.Token = string.Empty;

        // None means the scan is between tokens; every other mode names the kind of text being
        // read.
        TokenMode mode = TokenMode.None;
        // Remembers which quote opened the current string so the other quote kind can appear
        // inside it, e.g. "it's" yields the token it's.
        char currentStringQuoteType = '\0';

        // Example: x==1 // c passes through Text for x, Operator for ==, Number for 1, then None
        // at the space, then Operator and LineComment for the slashes. The result is the tokens x,
        // == and 1.
        for (int i = 0; i < script.Length; i++)
        {
            char c = script[i];

            // excludeFromToken drops c, terminateToken flushes the built token before c is
            // appended, and setType becomes the flushed builder's new type.
            bool excludeFromToken = false;
            bool terminateToken = false;
            KragleKodeTokenType setType = KragleKodeTokenType.None;
            if (mode == TokenMode.None)
            {
                if (!KragleKodeUtil.IsWhitespace(c))
                {
                    if (KragleKodeUtil.IsLetter(c))
                    {
                        mode = TokenMode.Text;
                        currentToken.Type = KragleKodeTokenType.Text;
                    }
                    else if (KragleKodeUtil.IsQuote(c))
                    {
                        mode = TokenMode.String;
                        currentToken.Type = KragleKodeTokenType.String;
                        // The opening quote is dropped, so string tokens carry only the text
                        // between the quotes.
                        excludeFromToken = true;
                        currentStringQuoteType = c;
                    }
                    else if (KragleKodeUtil.IsNumeric(c))
                    {
                        mode = TokenMode.Number;
                        currentToken.Type = KragleKodeTokenType.Number;
                    }
                    else if (KragleKodeUtil.IsMathematical(c))
                    {
                        mode = TokenMode.Operator;
                        currentToken.Type = KragleKodeTokenType.Control;
                    }
                    else
                    {
                        // Any other non-whitespace start character, such as # or $, ends
                        // tokenizing here and discards nothing already flushed.
                        Debug.LogError("Unexpected start character " + c);
                        error = true;
                        return tokens;
                    }
                }
                else
                {
                    excludeFromToken = true;
                }
            }
            else if (mode == TokenMode.Text)
            {
                // A name continues through letters, digits and underscores. Whitespace or an
                // operator character ends it, and anything else, including a quote directly after
                // a name, is an error.
                if (KragleKodeUtil.IsWhitespace(c))
                {
                    excludeFromToken = true;
                    terminateToken = true;
                    mode = TokenMode.None;
                    setType = KragleKodeTokenType.None;
                }
                else if (KragleKodeUtil.IsAlphaNumeric(c))
                {
                }
                else if (KragleKodeUtil.IsMathematical(c))
                {
                    terminateToken = true;
                    mode = TokenMode.Operator;
                    setType = KragleKodeTokenType.Control;
                }
                else
                {
                    Debug.LogError("Unexpected text character " + c);
                    error = true;
                    return tokens;
                }
            }
            else if (mode == TokenMode.Number)
            {
                if (KragleKodeUtil.IsWhitespace(c))
                {
                    excludeFromToken = true;
                    terminateToken = true;
                    mode = TokenMode.None;
                    setType = KragleKodeTokenType.None;
                }
                else if (KragleKodeUtil.IsNumeric(c))
                {
                }
                else if (KragleKodeUtil.IsLetter(c))
                {
                    terminateToken = true;
                    mode = TokenMode.Text;
                    setType = KragleKodeTokenType.Text;
                }
                else if (KragleKodeUtil.IsMathematical(c))
                {
                    terminateToken = true;
                    mode = TokenMode.Operator;
                    setType = KragleKodeTokenType.Control;
                }
                else
                {
                    Debug.LogError("Unexpected text character " + c);
                    error = true;
                    return tokens;
                }
            }
            else if (mode == TokenMode.Operator)
            {
                if (KragleKodeUtil.IsWhitespace(c))
                {
                    excludeFromToken = true;
                    terminateToken = true;
                    mode = TokenMode.None;
                    setType = KragleKodeTokenType.None;
                }
                else if (KragleKodeUtil.IsQuote(c))
                {
                    // A quote after an operator flushes the operator and opens a string, with the
                    // quote itself dropped.
                    terminateToken = true;
                    excludeFromToken = true;
                    mode = TokenMode.String;
                    currentStringQuoteType = c;
                    setType = KragleKodeTokenType.String;
                }
                else if (KragleKodeUtil.IsMathematical(c))
                {
                    // An operator grows only while the combined text is a known operator, which
                    // caps it at two characters. == stays one token, but += is not listed and
                    // becomes + then =.
                    string checkToken = currentToken.Token + c;
                    if (KragleKodeUtil.IsMathematical(checkToken))
                    {
                    } 
                    else if (checkToken == "//")
                    {
                        currentToken.Token = string.Empty;
                        excludeFromToken = true;
                        mode = TokenMode.LineComment;
                        setType = KragleKodeTokenType.None;
                    }
                    else if (checkToken == "/*")
                    {
                        currentToken.Token = string.Empty;
                        excludeFromToken = true;
                        mode = TokenMode.BlockComment;
                        setType = KragleKodeTokenType.None;
                    }
                    else
                    {
                        // Otherwise the current operator is flushed and c starts a new operator
                        // token, so === gives == and =.
                        terminateToken = true;
                        setType = KragleKodeTokenType.Control;
                    }
                }
                else if (KragleKodeUtil.IsLetter(c))
                {
                    terminateToken = true;
                    mode = TokenMode.Text;
                    setType = KragleKodeTokenType.Text;
                }
                else if (KragleKodeUtil.IsNumeric(c))
                {
                    terminateToken = true;
                    mode = TokenMode.Number;
                    setType = KragleKodeTokenType.Number;
                }
                else
                {
                    Debug.LogError("Unexpected character '" + c + "' after operator");
                    error = true;
                    return tokens;
                }
            }
            else if (mode == TokenMode.String)
            {
                // Only the same quote kind closes the string. Every other character, including
                // whitespace, newlines and backslashes, is kept verbatim.
                if (KragleKodeUtil.IsQuote(c) && currentStringQuoteType == c)
                {
                    terminateToken = true;
                    excludeFromToken = true;
                    mode = TokenMode.None;
                    setType = KragleKodeTokenType.None;
                }
                else
                {
                }
            }
            else if (mode == TokenMode.LineComment)
            {
                // A line comment runs up to and including the newline, and nothing inside it is
                // kept.
                if (c == '\n')
                {
                    currentToken.Token = string.Empty;
                    excludeFromToken = true;
                    mode = TokenMode.None;
                    setType = KragleKodeTokenType.None;
                }
                else
                {
                    excludeFromToken = true;
                }
            }
            else if (mode == TokenMode.BlockComment)
            {
                if (c== '*')
                {
                    currentToken.Token = string.Empty;
                }
                else if (c == '/' && currentToken.Token == "*")
                {
                    currentToken.Token = string.Empty;
                    excludeFromToken = true;
                    mode = TokenMode.None;
                    setType = KragleKodeTokenType.None;
                }
                else
                {
                    excludeFromToken = true;
                    currentToken.Token = string.Empty;
                }
            }

            // Empty tokens are not flushed, except strings, so "" still produces an empty String
            // token. After a flush the builder takes the type chosen in setType.
            if (terminateToken && (currentToken.Token != string.Empty || currentToken.Type == KragleKodeTokenType.String))
            {
                tokens.Add(currentToken);
                currentToken.Token = string.Empty;
                currentToken.Type = setType;
            }

            if (!excludeFromToken)
            {
                currentToken.Token += c;
            }
        }

        // A token still being built when the text ends is kept, such as a trailing name or number.
        // An unclosed string keeps its text, while an unclosed empty string is dropped.
        if (currentToken.Token != string.Empty)
        {
            tokens.Add(currentToken);
            currentToken.Token = string.Empty;
        }

        return tokens;
    }

    /// <summary>
    /// Scanner states used only inside Tokenize; the two comment modes produce no tokens.
    /// </summary>
    enum TokenMode
    {
        None,
        Text,
        Number,
        Operator,
        String,
        LineComment,
        BlockComment
    }
}
