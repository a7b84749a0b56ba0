/*
 * Turns a single token into an executable according to its tag bits. Statement-tagged tokens
 * become stack-control executables. Tokens carrying the 0x40000u bit become constants or
 * variables, depending on further bits. Anything else is reported as an error.
 */
using System;
using UnityEngine;

/// <summary>
/// Represents an unparsed chunk of notation.
/// </summary>
public class KragleEntityToken : KragleEntityBase
{
	///////////////////////////////////////////////////////////////////
	// Member data

	// chunk of notation that the AST tokenizer chunked off of the source
	private string m_token;


	///////////////////////////////////////////////////////////////////
	// Methods

	public KragleEntityToken(string token) : base()
	{
		m_token = token;
	}

	public string Token
	{
		get { return m_token; }
		set { m_token = value; }
	}


	public override KragleExecutableBase GenerateExecutable(KragleKodeError errorLog)
	{
		// The statement check comes first, so a statement-tagged token is never read as a literal,
		// even if it also carries literal bits.
		if((m_tags & KragleKodeTags.ENTITY_STATEMENT) != 0x0) {
			if(m_token == "return") {
				return new KragleExecutableStackControl(KragleExecutableBase.StackTask.Return);
			} else if(m_token == "break") {
				return new KragleExecutableStackControl(KragleExecutableBase.StackTask.Break);
			} else if(m_token == "continue") {
				return new KragleExecutableStackControl(KragleExecutableBase.StackTask.Continue);
			} else {
				errorLog.ReportError("What other statement word is there? token="+m_token+" tags="+m_tags.ToString("X"));
				return null;
			}
		} else if((m_tags & 0x40000u) != 0x0) {
			// The bits are tested in a fixed order, so a token with several literal bits takes the
			// first branch that matches.
			if((m_tags & 0x80u) != 0x0) {
				return new KragleExecutableConst(m_token);
			} else if((m_tags & 0x4u) != 0x0) {
				int res;
				// int.TryParse fails on text such as "3.5" or on a value past the int range such
				// as "3000000000", and either case is reported as an error.
				if(int.TryParse(m_token, out res)) {
					return new KragleExecutableConst((System.Object)res);
				} else {
					errorLog.ReportError("Could not parse int "+m_token);
					return null;
				}
			} else if((m_tags & 0x100u) != 0x0) {
				float res;
				// The invariant culture makes "3.5" parse as 3.5 whatever the device's locale is.
				if(float.TryParse(m_token, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out res)) {
					return new KragleExecutableConst((System.Object)(Fx)res);
				} else {
					errorLog.ReportError("Could not parse float "+m_token);
					return null;
				}
			} else if((m_tags & 0x2u) != 0x0) {
				if(m_token == "true") {
					return new KragleExecutableConst((System.Object)true);
				} else if(m_token == "false") {
					return new KragleExecutableConst((System.Object)false);
				} else {
					// Under the 0x2u bit, only "true" and "false" become constants; every other
					// word is treated as a variable name.
					return new KragleExecutableVariable(m_token);
				}
			} else {
				errorLog.ReportError("What other kind of literal is there? token="+m_token+" tags="+m_tags.ToString("X"));
				return null;
			}
		} else {
			errorLog.ReportError("Unhandled token: "+m_token+" tags="+m_tags.ToString("X"));
			return null;
		}
	}


	public override string DebugPrint(int indentLevel)
	{
		return CreateIndent(indentLevel) + "Token '" + m_token + "' tags="+m_tags.ToString("X");
	}
}
