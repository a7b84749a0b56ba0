/// <summary>
/// Splits the text of a Kragle module file into words, quoted strings and the symbols @ : = [ ] ,
/// </summary>
public class KragleTokenizer
{
	/// <summary>
	/// Each of these characters is a one-character token by itself and also ends a word.
	/// </summary>
	private const string Symbols = "@:=[],";

	private string m_text;
	private int m_position;
	/// <summary>
	/// Starts at 1 and counts every newline consumed, including newlines inside quoted strings.
	/// </summary>
	private int m_currentLine;

	public KragleTokenizer(string rawText)
	{
		m_text = rawText;
		m_position = 0;
		m_currentLine = 1;
	}

	public int CurrentLine
	{
		get { return m_currentLine; }
	}

	// Returns null at the end of the text
	public string NextToken()
	{
		SkipWhitespaceAndComments();

		if (m_position >= m_text.Length)
		{
			return null;
		}

		char c = m_text[m_position];

		if (Symbols.IndexOf(c) >= 0)
		{
			m_position++;
			return c.ToString();
		}

		if (c == '"')
		{
			// The quotes are dropped and there is no escape character: the string runs to the next
			// quote, or to the end of the text if it is never closed.
			int start = ++m_position;
			while (m_position < m_text.Length && m_text[m_position] != '"')
			{
				if (m_text[m_position] == '\n')
				{
					m_currentLine++;
				}
				m_position++;
			}
			string quoted = m_text.Substring(start, m_position - start);
			m_position++;
			return quoted;
		}

		int wordStart = m_position;
		// A word ends at whitespace, a symbol or a quote, so a=b yields a, =, b.
		while (m_position < m_text.Length && !char.IsWhiteSpace(m_text[m_position]) && Symbols.IndexOf(m_text[m_position]) < 0 && m_text[m_position] != '"')
		{
			m_position++;
		}
		return m_text.Substring(wordStart, m_position - wordStart);
	}

	private void SkipWhitespaceAndComments()
	{
		while (m_position < m_text.Length)
		{
			char c = m_text[m_position];
			if (c == '\n')
			{
				m_currentLine++;
				m_position++;
			}
			else if (char.IsWhiteSpace(c))
			{
				m_position++;
			}
			else if (c == '/' && m_position + 1 < m_text.Length && m_text[m_position + 1] == '/')
			{
				while (m_position < m_text.Length && m_text[m_position] != '\n')
				{
					m_position++;
				}
			}
			else
			{
				break;
			}
		}
	}
}
