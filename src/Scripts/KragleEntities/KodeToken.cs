/*
 * Converts one lexed Kode token into an entity token. It copies the token text and sets a numeric
 * tag chosen by the token's type. The module parser calls CreateKragleEntityToken on each
 * tokenizer result in source order.
 */
using System;
using UnityEngine;

public struct KragleKodeToken
{
    public string Token;
    public KragleKodeTokenType Type;

    public KragleEntityToken CreateKragleEntityToken()
    {
        var entityToken = new KragleEntityToken(this.Token);
        // Tags start at zero, so a token whose Type is None, or any type not listed below, leaves
        // with Tags equal to 0.
        uint tag = 0;

        if (Type == KragleKodeTokenType.Number)
        {
            tag |= 262156u;
        }
        else if (Type == KragleKodeTokenType.Text)
        {
            tag |= 262170u;
            // Keywords overwrite the Text tag by plain assignment rather than OR. Return, break
            // and continue then overwrite it once more with their own value.
            if (KragleKodeKeywords.IsKeyword(Token))
            {
                tag = 1u;
                if (Token == "return" || Token == "break" || Token == "continue")
                {
                    tag = 16384u;
                }
            }
        }
        else if (Type == KragleKodeTokenType.String)
        {
            tag |= 262280u;
        }
        else if (Type == KragleKodeTokenType.Control)
        {
            tag |= 32u;
        }

        entityToken.Tags = tag;

        return entityToken;
    }
}
