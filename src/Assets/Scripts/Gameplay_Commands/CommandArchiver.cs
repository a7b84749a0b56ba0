/*
 * Keeps a first-in, first-out queue of packed ulong command tokens. PushCommand appends to the
 * back, but folds a new Step or Tick token into the last entry when both are the same kind,
 * summing their counts. For Step tokens the player-units-only flags must also match. TryPopCommand
 * reads from the front and can unpack such a merged entry again, one count at a time. Tokens are
 * only parsed and built through CommandTokenUtil.
 */
using System.Collections.Generic;

public class CommandArchiver
{
	private List<ulong> m_commands;

	public CommandArchiver()
	{
		m_commands = new List<ulong>();
	}

	/// <summary>
	/// The getter returns the live list, not a copy, so a caller's edits change what later pushes
	/// merge with and what pops return. The setter swaps in the caller's list.
	/// </summary>
	public List<ulong> Commands { get { return m_commands; } set { m_commands = value; } }

	public void PushCommand(ulong commandToken)
	{
		bool pushCommand = true;
		// Example: pushing Step(2, false) and then Step(3, false) leaves a single Step(5, false)
		// at the end. Step(2, true) followed by Step(3, false) stays as two entries, as does a
		// Step followed by a Tick.
		if (m_commands.Count > 0)
		{
			ulong lastCommandToken = m_commands[m_commands.Count - 1];
			CommandToken newCommandToken;
			CommandToken lastCommandToken2;
			if (CommandTokenUtil.TryParseCommandToken(lastCommandToken, out lastCommandToken2) &&
			    CommandTokenUtil.TryParseCommandToken(commandToken, out newCommandToken) &&
			    lastCommandToken2 == newCommandToken)
			{
				if (newCommandToken == CommandToken.Step)
				{
					uint lastStepToken;
					uint newStepToken;
					bool lastSteppedPlayerUnitsOnly;
					bool newSteppedPlayerUnitsOnly;
					if (CommandTokenUtil.TryParseStepToken(lastCommandToken, out lastStepToken, out lastSteppedPlayerUnitsOnly) &&
					    CommandTokenUtil.TryParseStepToken(commandToken, out newStepToken, out newSteppedPlayerUnitsOnly) &&
					    lastSteppedPlayerUnitsOnly == newSteppedPlayerUnitsOnly)
					{
						ulong mergedCommandToken = CommandTokenUtil.CreateStepToken(lastStepToken + newStepToken, lastSteppedPlayerUnitsOnly);
						m_commands[m_commands.Count - 1] = mergedCommandToken;
						pushCommand = false;
					}
				}
				else
				{
					uint lastTickToken;
					uint newTickToken;
					if (newCommandToken == CommandToken.Tick &&
					    CommandTokenUtil.TryParseTickToken(lastCommandToken, out lastTickToken) &&
					    CommandTokenUtil.TryParseTickToken(commandToken, out newTickToken))
					{
						ulong mergedCommandToken = CommandTokenUtil.CreateTickToken(lastTickToken + newTickToken);
						m_commands[m_commands.Count - 1] = mergedCommandToken;
						pushCommand = false;
					}
				}
			}
		}

		if (pushCommand)
		{
			m_commands.Add(commandToken);
		}
	}

	public bool TryPopCommand(bool expandPackedCommands, out ulong commandToken)
	{
		commandToken = 0;

		if (m_commands.Count <= 0)
		{
			return false;
		}

		ulong cmdToken = m_commands[0];
		CommandToken cmdType;
		if (!CommandTokenUtil.TryParseCommandToken(cmdToken, out cmdType))
		{
			return false;
		}

		commandToken = cmdToken;

		if (expandPackedCommands)
		{
			if (cmdType == CommandToken.Step)
			{
				uint stepToken;
				bool steppedPlayerUnitsOnly;
				if (CommandTokenUtil.TryParseStepToken(cmdToken, out stepToken, out steppedPlayerUnitsOnly))
				{
					// With expansion on, a merged Step(3) at the front yields Step(1) and becomes
					// Step(2). The third pop sees a count of 1, falls through, and removes the
					// entry, returning it unchanged.
					if (stepToken > 1)
					{
						commandToken = CommandTokenUtil.CreateStepToken(1, steppedPlayerUnitsOnly);
						m_commands[0] = CommandTokenUtil.CreateStepToken(stepToken - 1, steppedPlayerUnitsOnly);
						return true;
					}
				}
				else
				{
					return false;
				}
			}
			else if (cmdType == CommandToken.Tick)
			{
				uint tickToken;
				if (CommandTokenUtil.TryParseTickToken(cmdToken, out tickToken))
				{
					if (tickToken > 1)
					{
						commandToken = CommandTokenUtil.CreateTickToken(1);
						m_commands[0] = CommandTokenUtil.CreateTickToken(tickToken - 1);
						return true;
					}
				}
				else
				{
					return false;
				}
			}
		}

		m_commands.RemoveAt(0);

		return true;
	}
}
