using System.Text;
using UnityEngine;

/// <summary>
/// Word wrap for TextMesh text: breaks lines at spaces so no line is wider than the given width, measured with the
/// font's glyph advances. Explicit newlines are kept; a word wider than a whole line gets a line of its own.
/// </summary>
public static class TextWrapper
{
    public struct Stats
    {
        public int NumLines;
        public bool MissingChars;
    }

    public static string WrapText(string text, float lineWidth, Font font, int fontSize, FontStyle fontStyle, out Stats stats)
    {
        stats = new Stats();
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }

        font.RequestCharactersInTexture(text, fontSize, fontStyle);
        float spaceWidth = measure(" ", font, fontSize, fontStyle, ref stats);

        StringBuilder wrapped = new StringBuilder(text.Length + 8);
        string[] paragraphs = text.Split('\n');
        for (int p = 0; p < paragraphs.Length; ++p)
        {
            if (p > 0)
            {
                wrapped.Append('\n');
            }
            stats.NumLines++;

            float currentWidth = 0.0f;
            bool lineEmpty = true;
            foreach (string word in paragraphs[p].Split(' '))
            {
                float wordWidth = measure(word, font, fontSize, fontStyle, ref stats);
                if (!lineEmpty && currentWidth + spaceWidth + wordWidth > lineWidth)
                {
                    wrapped.Append('\n');
                    stats.NumLines++;
                    currentWidth = 0.0f;
                    lineEmpty = true;
                }

                if (!lineEmpty)
                {
                    wrapped.Append(' ');
                    currentWidth += spaceWidth;
                }
                wrapped.Append(word);
                currentWidth += wordWidth;
                lineEmpty = false;
            }
        }
        return wrapped.ToString();
    }

    private static float measure(string word, Font font, int fontSize, FontStyle fontStyle, ref Stats stats)
    {
        float width = 0.0f;
        foreach (char c in word)
        {
            CharacterInfo info;
            if (font.GetCharacterInfo(c, out info, fontSize, fontStyle))
            {
                width += info.advance;
            }
            else
            {
                stats.MissingChars = true;
            }
        }
        return width;
    }
}
